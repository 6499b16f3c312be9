/*
 * Implements a SharePoint list column that shows a KPI indicator and is stored as a text field.
 * All of its settings live as named field properties managed by a lazily built CommonFieldHelper,
 * and typed accessors convert them to and from invariant-culture strings. Display calls turn the
 * stored value, either an item id or raw text, into a KPIValue through a disposable KPIRenderer,
 * or emit client script that computes the KPI in the browser. For the CurrentItem indicator type
 * the column is paired with a hidden calculated field that holds the formula; it is created in
 * OnAdded, found again through its ParentKPI attribute, and removed in OnDeleting. Update and
 * Invalidate clear the values stored on items so that they are computed again.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using CysaRix.SharePoint.Common;
using System.Resources;
using System.Security.Permissions;
using System.Globalization;
using Microsoft.SharePoint.Utilities;
using CysaRix.License;
using CysaRix.SiteColumns.Resources.RunTime;

namespace CysaRix.SiteColumns
{
    /// <summary>
    /// A KPI field that shows KPI information
    /// </summary>
#pragma warning disable 3003
    [CLSCompliant(false)]
#pragma warning restore 3003		
    public class KPIField : SPFieldText, IKPIListViewData, IKPIDisplayRuleData, IKPIListValueCalculationData, ICommonColumn
    {
        #region Common Constants

        /// <summary>
        /// Identifier passed to ProductInfo.GetProductInfo to look up the license record for this
        /// column.
        /// </summary>
        public static Guid KPIGuid = new Guid("1586b503-5cd2-4209-ba07-8f2429973f93");
        /// <summary>
        /// Of these defaults, only DEFAULT_ShowDescription is read by a getter in this class; the
        /// enum getters below fall back to their own integer literals when nothing is stored.
        /// </summary>
        internal const KPIShowValue DEFAULT_KPIShowValue = KPIShowValue.IconOnly;
        internal const KPIBetterValue DEFAULT_KPIBetterValue = KPIBetterValue.Higher;
        internal const KPICalculationType DEFAULT_KPICalculationType = KPICalculationType.NumberOfItemsInView;
        internal const KPICalculationValueType DEFAULT_KPICalculationValueType = KPICalculationValueType.Sum;
        internal const KPIAggregationFunction DEFAULT_AggregationFunctionType = KPIAggregationFunction.FirstItem;
        internal const KPIStatusIcon DEFAULT_KPIStatusIcon = KPIStatusIcon.Marks;
        internal const KPIIndicatorType DEFAULT_KPIIndicatorType = KPIIndicatorType.CurrentItem;
        internal const KPIUpdateRules DEFAULT_KPIUpdateRules = KPIUpdateRules.RecaclulateForEveryViewer;
        internal const bool DEFAULT_ShowDescription = true;

        /// <summary>
        /// Keys under which settings are kept through Helper; each one except PROPERTY_ParentKPI is
        /// registered in the Helper getter, while ParentKPI is written as an attribute on the
        /// hidden calculated field.
        /// </summary>
        internal const string PROPERTY_GoalValue = "GoalValue";
        internal const string PROPERTY_WarningValue = "WarningValue";
        internal const string PROPERTY_GoalColumn = "GoalColumn";
        internal const string PROPERTY_WarningColumn = "WarningColumn";
        internal const string PROPERTY_WebId = "WebId";
        internal const string PROPERTY_ListId = "ListId";
        internal const string PROPERTY_ViewId = "ViewId";
        internal const string PROPERTY_ViewUrl = "ViewUrl";
        internal const string PROPERTY_BetterValue = "BetterValue";
        internal const string PROPERTY_CalculationType = "CalculationType";
        internal const string PROPERTY_CalculationValue = "CalculationValue";
        internal const string PROPERTY_CalculationField = "CalculationField";
        internal const string PROPERTY_CalculationViewId = "CalculationViewId";
        internal const string PROPERTY_CalculationViewUrl = "CalculationViewUrl";
        internal const string PROPERTY_AggregationFunctionType = "AggregationFunctionType";
        internal const string PROPERTY_AggregationFunctionFieldId = "AggregationFunctionFieldId";
        internal const string PROPERTY_ShowValue = "ShowValue";
        internal const string PROPERTY_GoalText = "GoalText";
        internal const string PROPERTY_ValueText = "ValueText";
        internal const string PROPERTY_StatusIcon = "StatusIcon";
        internal const string PROPERTY_DetailsLink = "DetailsLink";
        internal const string PROPERTY_IndicatorType = "IndicatorType";
        internal const string PROPERTY_Formula = "Formula";
        internal const string PROPERTY_FormulaField = "FormulaField";
        internal const string PROPERTY_UpdateRules = "UpdateRules";
        internal const string PROPERTY_ShowDescription = "ShowDescription";
        internal const string PROPERTY_ParentKPI = "ParentKPI";

        /// <summary>
        /// Appended to the KPI column's Title to name the hidden calculated field, so a column
        /// titled Sales asks for a field named Sales_KPIInternal; SharePoint returns the internal
        /// name it actually used.
        /// </summary>
        private const string KPI_CalculatedFieldsuffix = "_KPIInternal";

        #endregion

        #region Common Properties

        /// <summary>
        /// Built on first use by the Helper getter, never assigned anywhere else.
        /// </summary>
        private CommonFieldHelper _helper = null;
        /// <summary>
        /// Gets internal helper instance that could be used to assist in field internal properties managment
        /// </summary>
        public CommonFieldHelper Helper
        {
            get
            {
                // All properties are registered the first time Helper is read, and every accessor
                // and Init go through Helper, so the registration is done before any value is read
                // or written.
                if (null == _helper)
                {
                    _helper = new CommonFieldHelper(this);
                    _helper.RegisterFieldProperty(PROPERTY_GoalValue);
                    _helper.RegisterFieldProperty(PROPERTY_WarningValue);
                    _helper.RegisterFieldProperty(PROPERTY_GoalColumn);
                    _helper.RegisterFieldProperty(PROPERTY_WarningColumn);
                    _helper.RegisterFieldProperty(PROPERTY_WebId);
                    // ListId, ShowValue, IndicatorType and UpdateRules use the overload with a
                    // true flag; the rest use the single-argument form.
                    _helper.RegisterFieldProperty(PROPERTY_ListId, true);
                    _helper.RegisterFieldProperty(PROPERTY_ViewId);
                    _helper.RegisterFieldProperty(PROPERTY_CalculationField);
                    _helper.RegisterFieldProperty(PROPERTY_CalculationViewId);
                    _helper.RegisterFieldProperty(PROPERTY_BetterValue);
                    _helper.RegisterFieldProperty(PROPERTY_CalculationValue);
                    _helper.RegisterFieldProperty(PROPERTY_CalculationType);
                    _helper.RegisterFieldProperty(PROPERTY_AggregationFunctionType);
                    _helper.RegisterFieldProperty(PROPERTY_AggregationFunctionFieldId);
                    _helper.RegisterFieldProperty(PROPERTY_ShowValue, true);
                    _helper.RegisterFieldProperty(PROPERTY_GoalText);
                    _helper.RegisterFieldProperty(PROPERTY_ValueText);
                    _helper.RegisterFieldProperty(PROPERTY_StatusIcon);
                    _helper.RegisterFieldProperty(PROPERTY_DetailsLink);
                    _helper.RegisterFieldProperty(PROPERTY_IndicatorType, true);
                    _helper.RegisterFieldProperty(PROPERTY_Formula);
                    _helper.RegisterFieldProperty(PROPERTY_FormulaField);
                    _helper.RegisterFieldProperty(PROPERTY_UpdateRules, true);
                    _helper.RegisterFieldProperty(PROPERTY_ShowDescription);
                    _helper.RegisterFieldProperty(PROPERTY_ViewUrl);
                    _helper.RegisterFieldProperty(PROPERTY_CalculationViewUrl);
                }
                return _helper;
            }
        }

        /// <summary>
        /// Set once GetFieldValue has emitted the script include and column registration, so that
        /// later values rendered through this same field instance carry only their own markup.
        /// </summary>
        bool _isRenderedInitScript = false;
        /// <summary>
        /// Holds the license info after the first read of ProductInfo.
        /// </summary>
        private ProductInfo _productInfo = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="KPIField"/> class.
        /// </summary>
        /// <param name="fields">The fields.</param>
        /// <param name="fieldName">Name of the field.</param>
        public KPIField(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
            // Both constructors run Init, so form visibility matches the stored IndicatorType as
            // soon as the field object exists.
            Init();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="KPIField"/> class.
        /// </summary>
        /// <param name="fields">The fields.</param>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="displayName">The display name.</param>
        public KPIField(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
            Init();
        }

        /// <summary>
        /// Gets or sets the web id.
        /// </summary>
        /// <value>The web id.</value>
        public string WebId
        {
            get
            {
                // The stored value is cast to string, so it must be a string or null.
                return (string)Helper.GetPropertyValue(PROPERTY_WebId);
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_WebId, value);
            }
        }
        
        /// <summary>
        /// Gets or sets the list id.
        /// </summary>
        /// <value>The list id.</value>
        public string ListId
        {
            get
            {
                return (string)Helper.GetPropertyValue(PROPERTY_ListId);
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_ListId, value);
            }
        }
        
        /// <summary>
        /// Gets or sets the view id.
        /// </summary>
        /// <value>The view id.</value>
        public string ViewId
        {
            get
            {
                return (string)Helper.GetPropertyValue(PROPERTY_ViewId);
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_ViewId, value);
            }
        }
        /// <summary>
        /// Gets or sets the calculation field id, from the specified view. Used when CalculationValueType is set to LookupText and CalculationType is set to  GetValueFromField
        /// </summary>
        /// <value>The calculation field id.</value>
        public string CalculationFieldId
        {
            get
            {
                return (string)Helper.GetPropertyValue(PROPERTY_CalculationField);
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_CalculationField, value);
            }
        }
        /// <summary>
        /// Gets or sets the calculation view id.
        /// </summary>
        /// <value>The calculation view id.</value>
        public string CalculationViewId
        {
            get
            {
                return (string)Helper.GetPropertyValue(PROPERTY_CalculationViewId);
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_CalculationViewId, value);
            }
        }

        /// <summary>
        /// Gets or sets the goal value string.
        /// </summary>
        /// <value>The goal value string.</value>
        internal string GoalValueString
        {
            get
            {
                return (string)Helper.GetPropertyValue(PROPERTY_GoalValue);
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_GoalValue, value);
            }
        }
        /// <summary>
        /// Gets or sets the warning value string.
        /// </summary>
        /// <value>The warning value string.</value>
        internal string WarningValueString
        {
            get
            {
                return (string)Helper.GetPropertyValue(PROPERTY_WarningValue);
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_WarningValue, value);
            }
        }
        /// <summary>
        /// Gets or sets the goal value.
        /// </summary>
        /// <value>The goal value.</value>
        public double GoalValue
        {
            get
            {
                // An empty or unset string becomes NaN here, and the setter stores NaN as an empty
                // string, so an unset goal reads back as NaN.
                return ConvertStringToDouble(GoalValueString);
            }
            set
            {
                // Going through ConvertDoubleToString keeps the stored text in the client text
                // form that ConvertStringToDouble reads back.
                string text = ConvertDoubleToString(value);
                GoalValueString = text;
            }

        }
        /// <summary>
        /// Gets or sets the warning value.
        /// </summary>
        /// <value>The warning value.</value>
        public double WarningValue
        {
            get
            {
                return ConvertStringToDouble(WarningValueString);
            }
            set
            {
                string text = ConvertDoubleToString(value);
                WarningValueString = text;
            }
        }
        /// <summary>
        /// Gets or sets the goal column.
        /// </summary>
        /// <value>The goal column.</value>
        public string GoalColumn
        {
            get
            {
                return (string)Helper.GetPropertyValue(PROPERTY_GoalColumn);
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_GoalColumn, value);
            }
        }

        /// <summary>
        /// Gets or sets the warning column.
        /// </summary>
        /// <value>The warning column.</value>
        public string WarningColumn
        {
            get
            {
                return (string)Helper.GetPropertyValue(PROPERTY_WarningColumn);
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_WarningColumn, value);
            }
        }

        /// <summary>
        /// Gets or sets the better value.
        /// </summary>
        /// <value>The better value.</value>
        public KPIBetterValue BetterValue
        {
            get
            {
                // Enum settings are stored as invariant integer strings; a missing or unparsable
                // value falls back to 0, so stored "1" returns enum value 1 and stored "x" returns
                // 0.
                return (KPIBetterValue)GetIntegerPropertyValue(PROPERTY_BetterValue, 0);
            }
            set
            {
                SetIntegerPropertyValue(PROPERTY_BetterValue, (int)value);
            }
        }

        /// <summary>
        /// Gets or sets the type of the calculation value.
        /// </summary>
        /// <value>The type of the calculation value.</value>
        public KPICalculationValueType CalculationValueType
        {
            get
            {
                return (KPICalculationValueType)GetIntegerPropertyValue(PROPERTY_CalculationValue, 0);
            }
            set
            {
                SetIntegerPropertyValue(PROPERTY_CalculationValue, (int)value);
            }
        }

        /// <summary>
        /// Gets or sets the show value.
        /// </summary>
        /// <value>The show value.</value>
        public KPIShowValue ShowValue
        {
            get
            {
                return (KPIShowValue)GetIntegerPropertyValue(PROPERTY_ShowValue, 0);
            }
            set
            {
                SetIntegerPropertyValue(PROPERTY_ShowValue, (int)value);
            }
        }

        /// <summary>
        /// Gets or sets the type of the calculation.
        /// </summary>
        /// <value>The type of the calculation.</value>
        public KPICalculationType CalculationType
        {
            get
            {
                return (KPICalculationType)GetIntegerPropertyValue(PROPERTY_CalculationType, 0);
            }
            set
            {
                SetIntegerPropertyValue(PROPERTY_CalculationType, (int)value);
            }
        }

        /// <summary>
        /// Gets or sets the type of the aggregation function.
        /// </summary>
        /// <value>The type of the aggregation function.</value>
        public KPIAggregationFunction AggregationFunctionType
        {
            get
            {
                return (KPIAggregationFunction)GetIntegerPropertyValue(PROPERTY_AggregationFunctionType, 0);
            }
            set
            {
                SetIntegerPropertyValue(PROPERTY_AggregationFunctionType, (int)value);
            }
        }

        /// <summary>
        /// Gets or sets the aggregation function field id.
        /// </summary>
        /// <value>The aggregation function field id.</value>
        public string AggregationFunctionFieldId
        {
            get
            {
                return (string)Helper.GetPropertyValue(PROPERTY_AggregationFunctionFieldId);
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_AggregationFunctionFieldId, value);
            }
        }


        /// <summary>
        /// Gets or sets the status icon.
        /// </summary>
        /// <value>The status icon.</value>
        public KPIStatusIcon StatusIcon
        {
            get
            {
                // Unlike the other enum properties, the fallback when nothing is stored is 5.
                return (KPIStatusIcon)GetIntegerPropertyValue(PROPERTY_StatusIcon, 5);
            }
            set
            {
                SetIntegerPropertyValue(PROPERTY_StatusIcon, (int)value);
            }
        }

        /// <summary>
        /// Gets or sets the goal text.
        /// </summary>
        /// <value>The goal text.</value>
        public string GoalText
        {
            get
            {
                return (string)Helper.GetPropertyValue(PROPERTY_GoalText);
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_GoalText, value);
            }
        }

        /// <summary>
        /// Gets or sets the value text.
        /// </summary>
        /// <value>The value text.</value>
        public string ValueText
        {
            get
            {
                return (string)Helper.GetPropertyValue(PROPERTY_ValueText);
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_ValueText, value);
            }
        }

        /// <summary>
        /// Gets or sets the details link.
        /// </summary>
        /// <value>The details link.</value>
        public string DetailsLink
        {
            get
            {
                return (string)Helper.GetPropertyValue(PROPERTY_DetailsLink);
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_DetailsLink, value);
            }
        }

        /// <summary>
        /// Gets or sets the type of the indicator.
        /// </summary>
        /// <value>The type of the indicator.</value>
        public KPIIndicatorType IndicatorType
        {
            get
            {
                // The fallback when nothing is stored is 1, not 0.
                return (KPIIndicatorType)GetIntegerPropertyValue(PROPERTY_IndicatorType, 1);
            }
            set
            {
                SetIntegerPropertyValue(PROPERTY_IndicatorType, (int)value);
            }
        }

        /// <summary>
        /// Gets or sets the update rules.
        /// </summary>
        /// <value>The update rules.</value>
        public KPIUpdateRules UpdateRules
        {
            get
            {
                return (KPIUpdateRules)GetIntegerPropertyValue(PROPERTY_UpdateRules, 0);
            }
            set
            {
                SetIntegerPropertyValue(PROPERTY_UpdateRules, (int)value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show description].
        /// </summary>
        /// <value><c>true</c> if [show description]; otherwise, <c>false</c>.</value>
        public bool ShowDescription
        {
            get
            {
                // The Helper overload with a default returns DEFAULT_ShowDescription (true) when
                // the property is unset; the result is cast straight to bool.
                return (bool)Helper.GetPropertyValue(PROPERTY_ShowDescription, DEFAULT_ShowDescription);
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_ShowDescription, value);
            }
        }

        /// <summary>
        /// Gets or sets the formula.
        /// </summary>
        /// <value>The formula.</value>
        internal string Formula
        {
            get
            {
                // When a linked calculated field exists, its live formula wins over the stored
                // text, because SharePoint may have normalised it on save.
                SPFieldCalculated fieldCalculated = GetRelatedCalculatedField();
                if (null != fieldCalculated)
                    return fieldCalculated.Formula;

                // Without a linked field, the formula is rebuilt from the stored property with its
                // column reference renamed.
                return GetFormulaInternal();
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_Formula, value);
            }
        }

        /// <summary>
        /// Rewrites one bracketed column reference in the stored formula to the current title of
        /// the field that FormulaField points to.
        /// </summary>
        string GetFormulaInternal()
        {
            string formula = (string)Helper.GetPropertyValue(PROPERTY_Formula);

            string fFormula = FormulaField;
            // FormulaField holds "<field id>|<name>"; only the first bar splits it, and a null,
            // empty or bar-less value leaves the formula as stored.
            int n = (string.IsNullOrEmpty(fFormula)) ? -1 : fFormula.IndexOf("|");
            if (-1 != n)
            {
                // With the formula "=[Amount]*2" and FormulaField "<id>|Amount", where that id's
                // field is now titled "Net Amount", the result is "=[Net Amount]*2".
                string formulaField = fFormula.Substring(n + 1);
                // Starts as Guid.Empty and is replaced only when the text before the bar parses as
                // a Guid inside the wrapped call.
                Guid formulaFieldId = Guid.Empty;
                TryCatch.RunWithoutException(delegate
                {
                    formulaFieldId = new Guid(fFormula.Substring(0, n));
                });
                // The replacement needs a name after the bar and a parent list to look the field
                // up in; if either is missing, the stored formula is returned unchanged.
                if (!string.IsNullOrEmpty(formulaField) && null != this.ParentList)
                {
                    SPField formulaSPField = Utility.GetFieldById(this.ParentList.Fields, formulaFieldId);
                    if (null != formulaSPField)
                    {
                        formula = formula.Replace("[" + formulaField + "]", "[" + formulaSPField.Title + "]");
                    }
                }
            }
            return formula;
        }

        /// <summary>
        /// Gets or sets the formula field.
        /// </summary>
        /// <value>The formula field.</value>
        internal string FormulaField
        {
            get
            {
                return (string)Helper.GetPropertyValue(PROPERTY_FormulaField);
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_FormulaField, value);
            }
        }

        /// <summary>
        /// Gets product info
        /// </summary>
        /// <value>Product info</value>
        internal ProductInfo ProductInfo
        {
            get
            {
                // Fetched once per field instance and reused by later reads.
                if (null == _productInfo)
                    _productInfo = GetProductInfo();
                return _productInfo;
            }
        }

        #endregion

        #region Common Methods

        /// <summary>
        /// Fetches the view Data
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="view">The view.</param>
        public void GetListAndView(SPWeb web, bool throwException, out SPList list, out SPView view)
        {
            // A new KPIListValueCalculationImpl is built for each call and keeps no state between
            // calls; the list and view come back through the out parameters.
            KPIListValueCalculationImpl calculation = new KPIListValueCalculationImpl(this);
            calculation.GetListAndView(web, throwException, out list, out view);
        }

        public SPView GetCalcualtionView(SPList list, bool throwException)
        {
            KPIListValueCalculationImpl calculation = new KPIListValueCalculationImpl(this);
            return calculation.GetCalcualtionView(list, throwException);
        }

        /// <summary>
        /// Gets the license.
        /// </summary>
        /// <value>The license.</value>
        public static ProductInfo GetProductInfo()
        {
            // Each resource string supplies the message shown for one license state.
            return ProductInfo.GetProductInfo(
                KPIGuid,
                CysaRix_KPI.license_LicenseCenter_notfound,
                CysaRix_KPI.license_LicenseCenter_notdeployed,
                CysaRix_KPI.license_NotFound,
                CysaRix_KPI.license_NotFound_init,
                CysaRix_KPI.license_Trial,
                CysaRix_KPI.license_Expired,
                CysaRix_KPI.license_Trial_short);
        }

        #endregion

        #region SP2007 -2010 Methods
        /// <summary>
        /// Returns a field editing control that can be used to display, edit, and validate the field value.
        /// </summary>
        /// <value></value>
        ///	<remarks>Implements pattern that caches control reference</remarks>
        /// <returns>A field editing control that is derived from the <see cref="T:Microsoft.SharePoint.WebControls.BaseFieldControl"></see> class.</returns>
        /// <SharePoint>Because <see cref="P:Microsoft.SharePoint.SPField.FieldRenderingControl"></see> is not static in SharePoint Foundation 2010, you can associate a rendering control instance with a field through this property. Additional references to this property within the object context will return the same control instance.</SharePoint>
        public override BaseFieldControl FieldRenderingControl
        {
            get
            {
                // Each read builds a new KPIFieldControl tied to this column through its internal
                // name.
                BaseFieldControl ctrl = new KPIFieldControl();
                ctrl.FieldName = this.InternalName;
                return ctrl;
            }
        }


        /// <summary>
        /// When overridden in a derived class, updates the properties of the current field.
        /// </summary>
        ///	<remarks>Overriden to add common field helper</remarks>
        public override void Update()
        {
            // before update
            Helper.BeforeUpdate();
            
            // Helper.BeforeUpdate and Helper.AfterUpdate bracket the base save, so this order must
            // be kept when adding steps.
            base.Update();

            // after update
            Helper.AfterUpdate();


            // After saving, every indicator type except UserDefined has its per-item stored values
            // cleared so they are computed again with the new settings.
            if (null != this.ParentList && this.IndicatorType != KPIIndicatorType.UserDefined)
            {
                SPWeb web = this.ParentList.ParentWeb;
                // Invalidate runs one SystemUpdate per list item, so the time it takes grows with
                // the list size.
                Invalidate(web);
            }

        }


        /// <summary>
        /// When overridden in a derived class, sets the properties of the field after updating.
        /// </summary>
        ///	<remarks>Overriden to add common field helper</remarks>
        public override void OnUpdated()
        {
            // The base notification runs before the helper reacts to the update.
            base.OnUpdated();
            Helper.OnUpdated();
        }

        /// <summary>
        /// When overridden in a derived class, performs custom behavior when a new field is added to a list.
        /// </summary>
        ///	<remarks>Overriden to add common field helper</remarks>
        public override void OnAdded(SPAddFieldOptions op)
        {
            // The base handler runs first so that ParentList and the field's internal name are in
            // place before the calculated field is created.
            base.OnAdded(op);
            TryCatch.Run(delegate
            {
                //we need add additional calculation  field
                SPList list = this.ParentList;
                if (null != list && this.IndicatorType == KPIIndicatorType.CurrentItem)
                {
                    // If the hidden calculated field can't be created, the KPI column just added
                    // is deleted and the error is thrown again, so the list never keeps a
                    // CurrentItem KPI without its formula field.
                    TryCatch.Run(AddInternalCalculatedField, delegate(Exception ex)
                    {
                        list.Fields.Delete(this.InternalName);
                        TryCatch.ThrowException(ex);
                    });
                }
                // Reached only after the CurrentItem branch succeeded or was skipped.
                Helper.AfterFieldAdded();
            });
        }
        public void InvalidateValue(SPListItem item)
        {
            // Passing a null KPIValue clears the item's stored KPI, but only in the cases where
            // SetItemValue writes at all.
            SetItemValue(null, item, this, item.Web);
        }

        /// <summary>
        /// Invalidates the KPI 
        /// </summary>
        internal void Invalidate(SPWeb web)
        {
            // Without a parent list, for example on a site column, nothing is cleared.
            SPList list = this.ParentList;
            if (null != list)
            {
                SPQuery q = new SPQuery();
                // Only this column is requested in the view fields, because the loop only writes
                // this field.
                q.ViewFields = string.Format(@"
<FieldRef Name='{0}'/>", InternalName);
                
                SPListItemCollection items = list.GetItems(q);
                for (int i = 0; i < items.Count; i++)
                {
                    SPListItem item = items[i];
                    // Writing null removes the stored KPI so the next render computes it again;
                    // SystemUpdate(false) saves without changing Modified or Editor and without a
                    // new version.
                    item[this.Id] = null;
                    item.SystemUpdate(false);
                }
            }
        }

        /// <summary>
        /// KPI value to update
        /// </summary>
        public void UpdateValue(SPListItem item)
        {
            // A null item is rejected before a renderer is opened.
            if (null == item)
                throw new ArgumentNullException("item");

            using (KPIRenderer renderer = OpenRenderer())
            {
                // The renderer computes the KPI for the item's ID and is disposed by the using
                // block before the value is written back.
                KPIValue value = renderer.GetItemKPIValue(new KPIValue(item.ID));
                SetItemValue(value, item, this, item.Web);
            }
        }

        /// <summary>
        /// When overridden in a derived class, performs custom behavior when a list item is deleting.
        /// </summary>
        public override void OnDeleting()
        {
            // The linked calculated field is removed before the base deletion runs, while
            // ParentList can still be used to find it.
            TryCatch.Run(delegate
            {
                DeleteInternalCalculatedField();
            });
            base.OnDeleting();
        }


        /// <summary>
        /// Returns the field value in the proper format to put into the Web page.
        /// </summary>
        /// <param name="value">The value to return in the proper format to put into the Web page.</param>
        /// <remarks>This method is called by the field class in server object model and should be used to return the field value as a string in the correct format for non-HTML and non-text field. The format returned by these implementations depends on the type of field, its <see cref="P:Microsoft.SharePoint.SPField.Type"></see> property value. <see cref="P:Microsoft.SharePoint.SPFieldType.Text"></see> and <see cref="P:Microsoft.SharePoint.SPFieldType.Note"></see> fields use the normal SharePoint Foundation encoding functionality on the field value; for all other types of fields, this method performs no encoding.This method does not rely on <see cref="M:Microsoft.SharePoint.WebControls.BaseFieldControl.Value"></see> to get the value. Instead, for these field types, it gets the value by performing additional functions on the <paramref name="Value"></paramref> parameter, such as formatting and encoding, as needed.This method has a default base implementation: <see cref="M:Microsoft.SharePoint.SPField.GetFieldValueAsHtml"></see> calls it to get the field value for inclusion in the HTML output for a field. You can override this methods to provide custom formatting for the value provided by <see cref="P:Microsoft.SharePoint.WebControls.BaseFieldControl.Value"></see>.</remarks>
        public override object GetFieldValue(string value)
        {
            // Stays null for a null or empty input, which SharePoint treats as no value.
            object result = null;
            TryCatch.Run(delegate
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // The raw value arrives HTML-encoded; after decoding, the ITEMID element is
                    // read from the markup.
                    string decodedVal = SPHttpUtility.HtmlDecode(value);
                    string sItemId = FieldUtility.GetValueFromCAMLHTML(decodedVal, "ITEMID");
                    int itemID = -1;
                    // Only a positive integer ITEMID enters this branch; "0", a negative number or
                    // text falls through to GetKPIValue.
                    if (!string.IsNullOrEmpty(sItemId) &&
                        int.TryParse(sItemId, NumberStyles.Integer, CultureInfo.InvariantCulture, out itemID) &&
                        0 < itemID)
                    {

                        TryCatch.Run(delegate()
                        {
                            // For CurrentItem the KPI HTML is rendered on the server for this one
                            // item.
                            if (IndicatorType == KPIIndicatorType.CurrentItem)
                                using (KPIRenderer renderer = OpenRenderer())
                                {
                                    KPIValue kpiValue = renderer.GetItemKPIValue(new KPIValue(itemID));
                                    result = kpiValue.HTML;
                                }
                            else
                            {
                                // For every other indicator type the decoded markup is returned as
                                // is, and the KPI is worked out in the browser from the registered
                                // settings.
                                string resBody = "";
                                if (false == this._isRenderedInitScript)
                                {
                                    // perItem tells the client script whether each row has its own
                                    // KPI: true for UserDefined and DynamicList, and for ListValue
                                    // only when both goal and warning columns are set.
                                    bool perItem = IndicatorType == KPIIndicatorType.CurrentItem ||
                                        IndicatorType == KPIIndicatorType.UserDefined ||
                                        IndicatorType == KPIIndicatorType.DynamicList ||
                                        (IndicatorType == KPIIndicatorType.ListValue && !string.IsNullOrEmpty(GoalColumn) && !string.IsNullOrEmpty(WarningColumn));
                                    // Doubled braces are literal braces for string.Format; the
                                    // list id is written in "B" form, braced and upper-cased, and
                                    // each column pushes its own settings object into
                                    // window.KPI_Columns_Settings.
                                    resBody = string.Format(@"
<script type=""text/javascript"" src=""/_layouts/CysaRix.SiteColumns/kpi.js?v=1.5""></script>
<script type=""text/javascript"">
    if( null == window[""KPI_Columns_Settings""] ) window[""KPI_Columns_Settings""] = [];
    if( null == window[""KPI_Items_Settings""] ) window[""KPI_Items_Settings""] = [];
    var kpi = {{ ListId:""{1}"",DefaultViewUrl:""{2}"",FieldName:""{3}"",SiteUrl:""{4}"",IndicatorType:""{5}"",UpdateRules:""{6}"", KPIPerEachListItem :""{7}""}};
    if( window[""KPI_Columns_Settings""] )
    {{
        window[""KPI_Columns_Settings""].push(kpi);
    }}</script>", Environment.NewLine, base.ParentList.ID.ToString("B").ToUpperInvariant(), base.ParentList.DefaultViewUrl, base.InternalName, base.ParentList.ParentWeb.Url, (int)IndicatorType, (int)UpdateRules, perItem ? "TRUE" : "FALSE");
                                    // Later values rendered through this instance get only their
                                    // own markup, so the script tag and the column settings are
                                    // emitted once.
                                    _isRenderedInitScript = true;
                                }
                                resBody += decodedVal;
                                result = resBody;
                            }

                        }, delegate(Exception ex)
                        {
                            // A KPIException shows its message in the cell; any other failure
                            // shows the fixed text *ERROR*.
                            if (ex is KPIException)
                                result = ex.Message;
                            else
                                result = "*ERROR*";
                        });
                        // Returning here stops the GetKPIValue fallback below from overwriting the
                        // result for items found by ITEMID.
                        return;
                    }

                    // Values without a usable ITEMID are returned as a KPIValue object, not as a
                    // string.
                    result = GetKPIValue(value);
                }
            });
            return result;
        }

        /// <summary>
        /// Returns the string value of the field value.
        /// </summary>
        /// <param name="value">The value to be converted.</param>
        /// <returns>The string value of the referenced field value.</returns>
        /// <remarks>This method should formulate the Web page markup for the value.For fields that are either a <see cref="P:Microsoft.SharePoint.SPFieldType.Text"></see> or a <see cref="P:Microsoft.SharePoint.SPFieldType.Note"></see> type, this method encodes the output.This method has a default base implementation. This method returns only the value. It does not give the value a label or otherwise format it for display. This method is called by the field class in the server object model and generates the display output directly for fields in list view, including fields rendered in SharePoint Datasheets. For fields rendered in a standard form that uses a field editing control, this method might not be called.For custom controls, this method might be called in standard forms into which the control has been inserted to include additional fields.</remarks>
        public override string GetFieldValueAsHtml(object value)
        {
            string result = "";
            TryCatch.Run(delegate
            {
                // GetKPIValue returns null for a null value, so the result stays empty.
                KPIValue val = GetKPIValue(value);
                if (null != val)
                {
                    // The HTML is taken before the error check so that it is already in place when
                    // ThrowExceptionIfError raises.
                    result = val.HTML;
                    val.ThrowExceptionIfError();
                }
            }, delegate(Exception e)
            {
                // Only a KPIException changes the result, replacing it with the exception message.
                if (e is KPIException)
                    result = e.Message;
            });
            return result;
        }

        /// <summary>
        /// Returns the field value of the content type field as a string.
        /// </summary>
        /// <param name="value">The field value to get as a text.</param>
        /// <returns>
        /// The field value as a string.
        /// </returns>
        /// <remarks>This method returns the <paramref name="Value"></paramref> as a string. It does not give the <paramref name="Value"></paramref> a label or format it for display.This method is called by the global search system to add this field to the search index. It is not called by the typical page. When you override this method, you might want to return field values for any child fields. This is the opposite of the <see cref="M:Microsoft.SharePoint.SPField.GetValidatedString"></see> method. For example, this default method returns the value of an <see cref="T:Microsoft.SharePoint.SPFieldLookupValue"></see> object, but the <see cref="M:Microsoft.SharePoint.SPField.GetValidatedString"></see> method returns that value as a field lookup value.This method has a default base implementation.</remarks>
        public override string GetFieldValueAsText(object value)
        {
            string result = "";
            // While a site or list is being saved as a template, an empty string is returned and
            // no KPI is computed.
            if (!CommonFieldHelper.InSavedToTemplateState)
            {
                TryCatch.Run(delegate
                {
                    KPIValue val = GetKPIValue(value);
                    if (null != val)
                    {
                        using (KPIRenderer renderer = OpenRenderer())
                        {
                            // The renderer turns the KPIValue into plain text for indexing, and an
                            // error flagged on the value is then raised so the handler can return
                            // its message.
                            result = renderer.BuildKPIColumnText(val);
                            val.ThrowExceptionIfError();
                        }
                    }
                }, delegate(Exception ex)
                {
                    if (ex is KPIException)
                        result = ex.Message;
                });
            }
            return result;
        }

        /// <summary>
        /// Gets the KPI value.
        /// </summary>
        /// <param name="value">The value.</param>
        internal KPIValue GetKPIValue(object value)
        {
            KPIValue result = null;
            // A null value gives a null result, which the callers check for.
            if (null != value)
            {
                string s = value.ToString();
                int kpiItemId = -1;
                // A value that parses as an integer is treated as an item id, for example "12"
                // gives KPIValue(12); any other text is kept as the KPI value itself.
                if (int.TryParse(s, out kpiItemId))
                    result = new KPIValue(kpiItemId);
                else
                    result = new KPIValue(s);

                // The renderer is consulted only for an id of zero or more; for text, the
                // KPIItemId set by the string constructor decides.
                if (0 <= result.KPIItemId)
                {
                    try
                    {
                        // If GetItemKPIValue throws, the assignment never happens, so the catch
                        // below marks the original unrendered value.
                        using (KPIRenderer renderer = OpenRenderer())
                            result = renderer.GetItemKPIValue(result);
                    }
                    catch (KPIException ex)
                    {
                        // A KPIException becomes error flags on the value instead of propagating;
                        // other exceptions still propagate to the caller.
                        result.IsError = true;
                        result.ErrorMessage = ex.Message;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Caches the items value.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="kpiField">The KPI field.</param>
        /// <param name="kpiValue">The KPI value.</param>
        internal static void CacheItemsValue(SPList list, KPIField kpiField, KPIValue kpiValue)
        {
            // Does nothing when either the list or the field is null.
            if (null != list && null != kpiField)
            {
                SPQuery q = new SPQuery();
                // ID is requested together with the KPI column so that each returned item can be
                // written back.
                q.ViewFields = string.Format(@"
<FieldRef Name='ID'/>
<FieldRef Name='{0}'/>", kpiField.InternalName);
                SPListItemCollection items = list.GetItems(q);
                for (int i = 0; i < items.Count; i++)
                {
                    // The same KPIValue instance is written to every item in the list.
                    KPIField.SetItemValue(kpiValue, items[i], kpiField, list.ParentWeb);
                }
            }
        }

        /// <summary>
        /// Sets the item value.
        /// </summary>
        /// <param name="kpiValue">The KPI value, or null to reset kpi field value and update the item</param>
        /// <param name="item">The item.</param>
        /// <param name="kpiField">The KPI field.</param>
        /// <param name="web">The web.</param>
        internal static void SetItemValue(KPIValue kpiValue, SPListItem item, KPIField kpiField, SPWeb web)
        {
            // Writes only outside SharePoint 2010, or on 2010 when the indicator type is
            // CurrentItem; in every other case the call changes nothing.
            if (
               !Utility.IsSharePoint2010 //due to security settings SP2010, we need set kpi value to all items - it need due to KPIDataViewWebPart (client)
               || kpiField.IndicatorType == KPIIndicatorType.CurrentItem //the same for current item indicator type, the "FieldValue"
               )
            {
                // A null kpiValue clears the column for the item.
                item[kpiField.Id] = kpiValue;

                // The current AllowUnsafeUpdates setting is saved so the finally block can restore
                // it whether or not the save succeeds.
                bool bUpdateWeb = null != web && web.AllowUnsafeUpdates;
                try
                {
                    if (null != web)
                        web.AllowUnsafeUpdates = true;

                    item.SystemUpdate(false);
                }
                catch
                {
                }
                finally
                {
                    // Restoring the saved flag keeps the web's setting as the caller left it.
                    if (null != web)
                        web.AllowUnsafeUpdates = bUpdateWeb;
                }
            }
        }

        #endregion

        /// <summary>
        /// The calculation code gets the field itself through the interface.
        /// </summary>
        KPIField IKPIListValueCalculationData.Field
        {
            get { return this; }
        }


        /// <summary>
        /// The display rule interface works with the goal as stored text, not the parsed double
        /// that the public GoalValue returns.
        /// </summary>
        string IKPIDisplayRuleData.GoalValue
        {
            get
            {
                return GoalValueString;
            }
            set
            {
                GoalValueString = value;
            }
        }

        /// <summary>
        /// Likewise passes the warning threshold through as raw stored text.
        /// </summary>
        string IKPIDisplayRuleData.WarningValue
        {
            get
            {
                return WarningValueString;
            }
            set
            {
                WarningValueString = value;
            }
        }

        /// <summary>
        /// Opens the renderer instance.
        /// </summary>
        internal KPIRenderer OpenRenderer()
        {
            // Each call returns a new renderer that the caller owns; every caller in this class
            // disposes it with using.
            return new KPIRenderer(this);
        }

        void Init()
        {
            // The helper is initialised before IndicatorType is read, since that read goes through
            // it.
            Helper.Init();

            // Only UserDefined KPIs can be entered on the new form, while both CurrentItem and
            // UserDefined show on the edit form.
            this.ShowInNewForm = (IndicatorType == KPIIndicatorType.UserDefined);
            this.ShowInEditForm = (IndicatorType == KPIIndicatorType.CurrentItem || IndicatorType == KPIIndicatorType.UserDefined);
        }

        private int GetIntegerPropertyValue(string propertyName, int defValue)
        {
            // A null stored value becomes an empty string, which gives defValue.
            object val = Helper.GetPropertyValue(propertyName);
            string sVal = ((null == val) ? "" : val.ToString());
            int result = ConvertStringToInteger(sVal, defValue);
            return result;
        }

        internal static int ConvertStringToInteger(string value, int defValue)
        {
            int result = defValue;
            int v;
            // NumberStyles.Number accepts thousands separators and a decimal point, so under the
            // invariant culture "1,000" gives 1000 and "5.0" gives 5, while "5.5" fails and
            // returns defValue.
            if (!string.IsNullOrEmpty(value) && int.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out v))
                result = v;
            return result;
        }

        internal static string ConvertIntegerToString(int value)
        {
            // The invariant culture makes the stored text the same on every server locale, which
            // the invariant parse above relies on.
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private void SetIntegerPropertyValue(string propertyName, int value)
        {
            Helper.SetPropertyValue(propertyName, ConvertIntegerToString(value));
        }

        internal SPFieldCalculated GetRelatedCalculatedField()
        {
            // Looks the field up by this column's internal name in its own parent list.
            return GetRelatedCalculatedField(this.InternalName, this.ParentList);
        }

        internal static SPFieldCalculated GetRelatedCalculatedField(string kpiFieldName, SPList list)
        {
            SPFieldCalculated kpiField = null;
            // A null list, such as a site-level column, gives null.
            if (null != list)
            {
                SPFieldCollection fields = list.Fields;
                for (int i = 0; i < fields.Count; i++)
                {
                    SPField f = fields[i];
                    SPFieldCalculated fc = f as SPFieldCalculated;
                    if (null != fc)
                    {
                        // The link is the ParentKPI attribute, not the field's name, so renaming
                        // either field keeps them paired.
                        string parentKPI = CommonFieldHelper.GetFieldAttributeValue(f, PROPERTY_ParentKPI);
                        // The comparison is exact and case-sensitive, and the first matching
                        // calculated field is the one returned.
                        if (!string.IsNullOrEmpty(parentKPI) && parentKPI.Equals(kpiFieldName))
                        {
                            kpiField = fc;
                            break;
                        }
                    }
                }
            }
            return kpiField;
        }

        internal void UpdateCalculatedFieldFormula()
        {
            //Update formula of linked Calculated Field
            KPIFormulaException kpiFormulaException = null;
            // With no linked field there is nothing to update and no exception is thrown.
            SPFieldCalculated fieldCalculated = GetRelatedCalculatedField();
            if (null != fieldCalculated)
            {
                // GetFormulaInternal is used instead of the Formula property, so the stored text
                // with the current column title is pushed to the field.
                fieldCalculated.Formula = this.GetFormulaInternal();
                // A failed save is captured as a KPIFormulaException and thrown only after the
                // property below is written.
                TryCatch.Run(delegate
                {
                    fieldCalculated.Update();
                }, delegate(Exception e)
                {
                    kpiFormulaException = new KPIFormulaException(e.Message, e);
                });

                // The stored Formula property is set from the field's formula, in the same form
                // the Formula getter will read back, even when the save failed.
                Helper.SetPropertyValue(PROPERTY_Formula, fieldCalculated.Formula);
            }
            if (null != kpiFormulaException)
                throw kpiFormulaException;
        }

        internal void AddInternalCalculatedField()
        {
            SPList list = this.ParentList;
            if (null != list)
            {
                // An existing linked field is reused, so a second call never adds a duplicate.
                SPFieldCalculated kpiField = GetRelatedCalculatedField();
                if (null == kpiField)
                {
                    // The title-based name can differ from the internal name SharePoint assigns,
                    // so the field is looked up again by the returned name.
                    string fieldName = list.Fields.Add(Title + KPI_CalculatedFieldsuffix, SPFieldType.Calculated, false);
                    kpiField = Utility.GetFieldByInternalName(list.Fields, fieldName) as SPFieldCalculated;
                    // The output type is Number, and the field is hidden so users don't see it
                    // among the list columns.
                    kpiField.OutputType = SPFieldType.Number;
                    kpiField.Hidden = true;
                    // Writing the ParentKPI link before Update lets GetRelatedCalculatedField find
                    // the field in every later call.
                    CommonFieldHelper.SetFieldAttributeValue(kpiField, PROPERTY_ParentKPI, InternalName);
                    kpiField.Update();
                }
                // If the formula fails to apply, the calculated field is deleted again and the
                // error rethrown, so no field with a broken formula is left behind.
                TryCatch.Run(UpdateCalculatedFieldFormula, delegate(Exception e)
                {
                    //roll back: delete cf
                    DeleteInternalCalculatedField();
                    TryCatch.ThrowException(e);
                });
            }
        }

        internal void DeleteInternalCalculatedField()
        {
            SPFieldCalculated fieldCalculated = GetRelatedCalculatedField();
            if (null != fieldCalculated)
            {
                // SharePoint won't delete a hidden column, so the field is made visible first,
                // with its formula replaced by the constant =1 in the same save.
                if (fieldCalculated.Hidden)
                {
                    fieldCalculated.Hidden = false;
                    fieldCalculated.Formula = "=1";
                    fieldCalculated.Update();
                }
                fieldCalculated.Delete();
            }
        }

        internal static string ConvertDoubleToString(double value)
        {
            string result = "";
            // NaN is stored as an empty string, which ConvertStringToDouble turns back into NaN.
            if (!Double.IsNaN(value))
            {
                result = ConvertUtility.ConvertDoubleToClientText(value);
            }

            return result;
        }

        internal static double ConvertStringToDouble(string text)
        {
            // A null or empty string yields NaN, which is how an unset goal or warning value shows
            // up.
            double result = Double.NaN;
            if (!string.IsNullOrEmpty(text))
            {
                result = ConvertUtility.ConvertClientTextToDouble(text);
            }
            return result;
        }
    }
}
