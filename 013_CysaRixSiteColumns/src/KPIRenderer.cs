/*
 * Works out a key performance indicator for a SharePoint list column and renders it as a status
 * icon image, optional goal and value text, and a link to the details. A caller passes a KPIValue
 * to GetItemKPIValue or BuildKPIColumnText; both call Initialize, which picks the indicator
 * settings, loads the list item when one is needed, opens the web that holds the source data and
 * computes the value, goal and warning. GetKPIColumnHTML and GetKPIColumnText then format those
 * numbers from the shared fields. The instance keeps the web and site it opened across calls, so
 * it must be disposed when rendering is done.
 */
using System;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using System.Globalization;
using Microsoft.SharePoint.Security;
using CysaRix.SharePoint.Common;
namespace CysaRix.SiteColumns
{
    /// <summary>
    /// Holds per-render state in fields that Initialize fills and the formatting methods read, so a
    /// call to Initialize must come before any formatting.
    /// </summary>
    internal class KPIRenderer: IDisposable
    {
        private KPIField _kpiField;
        private string _detailsLink = "";
        /// <summary>
        /// NaN means no value yet; ConvertDoubleToClientString shows NaN as the no-value text.
        /// </summary>
        private double _value = double.NaN;
        /// <summary>
        /// Cleared when the source web cannot be reached, lacks read permission or the item is a
        /// folder; while false, both formatting methods return an empty string.
        /// </summary>
        private bool _supportCalculateKPI = true;
        private double _goalValue = double.NaN;
        private double _warningValue = double.NaN;
        /// <summary>
        /// Selects the percentage display format; ConvertDoubleToClientString can overwrite it from
        /// the calculation field's own format.
        /// </summary>
        private bool _percentage = false;
        /// <summary>
        /// Set only by the two calculation types that read a column; when set, its field type
        /// drives number formatting.
        /// </summary>
        private SPField _fieldCalculation = null;
        private SPWeb _web = null;
        /// <summary>
        /// True only when the web was opened by GUID, so Dispose closes only webs this class opened
        /// and leaves the list's own parent web open.
        /// </summary>
        private bool _needWebDispose = false;
        /// <summary>
        /// Opened only for dynamic-list indicators and always closed in Dispose.
        /// </summary>
        private SPSite _site = null;
        private SPList _list = null;
        /// <summary>
        /// Either the field itself or settings read from a user-defined value's XML; all later
        /// steps read indicator settings through this reference.
        /// </summary>
        private IKPIListViewData _listViewData = null;
        /// <summary>
        /// Null unless the indicator reads data or goal and warning columns from one list item.
        /// </summary>
        private SPListItem _currentItem = null;

        /// <summary>
        /// Renders against the field's own parent list.
        /// </summary>
        public KPIRenderer(KPIField kpiField): this(kpiField, kpiField.ParentList)
        {
        }

        public KPIRenderer(KPIField kpiField, SPList list)
        {
            _kpiField = kpiField;
            _list = list;
        }

        public KPIField KPIField
        {
            get
            {
                return _kpiField;
            }
        }

        /// <summary>
        /// Three cases decide the result. A user-defined indicator with neither HTML nor XML is
        /// read again from its list item, falling back to KPIValue.Empty; one with HTML but no XML
        /// becomes KPIValue.Empty; every other case is computed and rendered fresh.
        /// </summary>
        public KPIValue GetItemKPIValue(KPIValue kpiValue)
        {
            KPIValue value = null;
            if (string.IsNullOrEmpty(kpiValue.HTML) && string.IsNullOrEmpty(kpiValue.XML) && this.KPIField.IndicatorType == KPIIndicatorType.UserDefined)
            {
                // Loads only this field for the item, and reads the stored KPIValue from it.
                var listItem = CysaRix.SharePoint.Common.Utility.GetListItemById(this._list, kpiValue.KPIItemId, new SPField[] { this.KPIField });
                value =  listItem[this.KPIField.Id] as KPIValue;
                if (value == null)
                {
                    value = KPIValue.Empty;
                }
            }
            else if (string.IsNullOrEmpty(kpiValue.XML) && this.KPIField.IndicatorType == KPIIndicatorType.UserDefined)
            {
                value = KPIValue.Empty;
            }
            else
            {
                Initialize(kpiValue);
                string html = GetKPIColumnHTML();
                if (string.IsNullOrEmpty(html))
                {
                    // An empty render is replaced by one space, so the returned value always
                    // carries non-empty HTML.
                    html = " ";
                }
                value = new KPIValue(this._value, html, kpiValue.KPIItemId);
                if (this.KPIField.IndicatorType== KPIIndicatorType.UserDefined)
                {
                    // User-defined settings live in the XML, so it is copied over for later
                    // renders to deserialize again.
                    value.XML = kpiValue.XML;
                }
            }
            return value;
        }

        /// <summary>
        /// Returns the plain-text form; a user-defined indicator with no XML has no settings to
        /// compute from and yields an empty string.
        /// </summary>
        public string BuildKPIColumnText(KPIValue kpiValue)
        {
            string result = "";
            if (this.KPIField.IndicatorType!= KPIIndicatorType.UserDefined || !string.IsNullOrEmpty(kpiValue.XML))
            {
                Initialize(kpiValue);
                result = GetKPIColumnText();
            }
            return result;
        }

        /// <summary>
        /// The numeric values index KPIValueImageFormats, so the order OK, Warning, Problem must
        /// match the green, yellow and red image suffixes.
        /// </summary>
        public enum KPIValueType
        {
            OK = 0,
            Warning = 1,
            Problem = 2,
        }

        /// <summary>
        /// Indexed by KPIValueType.
        /// </summary>
        private static readonly string[] KPIValueImageFormats = new string[] { "{0}_g.png", "{0}_y.png", "{0}_r.png" };
        /// <summary>
        /// Indexed by the integer value of KPIStatusIcon, so its order must match that enum.
        /// </summary>
        private static readonly string[] KPI_KPIStatusIcon_Name = new string[] { "flag", "trafficlight", "dot", "dotflag", "shape", "mark", "ball", "cloud", "sun" };

        /// <summary>
        /// Builds the layouts image path from the state and icon indexes; for example Warning with
        /// (int)statusIcon 1 gives "{0}_y.png" with "trafficlight", which is trafficlight_y.png
        /// under the KPI images folder. An index past either array throws IndexOutOfRangeException.
        /// </summary>
        public static string GetKPIImageUrl(KPIValueType kpiValue, KPIStatusIcon statusIcon)
        {
            string imageUrlFormat = KPIValueImageFormats[(int)kpiValue];
            string name = KPI_KPIStatusIcon_Name[(int)statusIcon];
            string str2 = string.Format(imageUrlFormat, name);
            return ("/_layouts/images/CysaRix.SiteColumns/KPI/" + str2);
        }

        /// <summary>
        /// Releases only what this instance opened; a web taken from the list's parent is dropped
        /// but not closed.
        /// </summary>
        public void Dispose()
        {
            if (this._web != null)
            {
                if (this._needWebDispose)
                {
                    this._web.Close();
                }
                this._web = null;
            }
            if (this._site != null)
            {
                this._site.Close();
                this._site = null;
            }
        }

        /// <summary>
        /// The order matters: settings come first because SetCurrentItemIfNeeded reads goal and
        /// warning columns from them, and the item is loaded before the web because dynamic-list
        /// indicators read the web location from that item.
        /// </summary>
        private void Initialize(KPIValue kpiValue)
        {
            if (this.KPIField.IndicatorType== KPIIndicatorType.UserDefined)
            {
                _listViewData = KPIListViewData.Deserialize(this.KPIField, kpiValue);
            }
            else
            {
                this._listViewData = this.KPIField;
            }
            this.SetCurrentItemIfNeeded(kpiValue);
            this.EnsureOpenSourceWeb();

            // The web step may have cleared support, in which case nothing is calculated and the
            // goal and warning keep their previous values.
            if (!this._supportCalculateKPI)
            {
                return;
            }
            _detailsLink = this.KPIField.DetailsLink;

            if (this.KPIField.IndicatorType== KPIIndicatorType.CurrentItem)
            {
                SPList list = this._list;
                var field = CysaRix.SharePoint.Common.Utility.GetFieldByInternalName(list.Fields, "ID");
                // A current-item indicator reads its number from the calculated field tied to this
                // column; a missing or non-numeric value counts as 0.
                SPField fieldCalculation = KPIField.GetRelatedCalculatedField(this.KPIField.InternalName, this._list);
                double? fieldValueDouble = GetFieldValueDouble(this._currentItem, fieldCalculation);
                _value = (fieldValueDouble != null) ? ((double)fieldValueDouble) : 0.0;
                if (string.IsNullOrEmpty(_detailsLink))
                {
                    // With no configured link, the item's display form is used.
                    _detailsLink = CysaRix.SharePoint.Common.Utility.Url.GetItemFormFullUrl(this._currentItem, PAGETYPE.PAGE_DISPLAYFORM);
                }
                _percentage = this.HasGoalPercentageFormat(this.KPIField);
                // Folders get no KPI: the flag is cleared after the value is read, so formatting
                // later returns empty text.
                _supportCalculateKPI = this._currentItem.Folder == null;
            }
            else
            {
                SPView view;
                SPList list2;
                // Resolves the source list and view in the web opened by EnsureOpenSourceWeb; the
                // view may be null, meaning the whole list.
                _listViewData.GetListAndView(this._web, true, out list2, out view);
                switch (_listViewData.CalculationType)
                {
                    case KPICalculationType.NumberOfItemsInView:
                        _value = CalculateNumberOfItemsInView(list2, view);
                        break;
                    case KPICalculationType.PercentageOfItemsInView:
                        // The second view selects the subset whose share of the main view is the
                        // KPI, so the result is a fraction and is shown as a percentage.
                        SPView subView = _listViewData.GetCalcualtionView(list2, true);
                        _value = CalculatePercentageOfItemsInView(list2, view, subView);
                        this._percentage = true;
                        break;
                    case KPICalculationType.CalculationUsingAllItems:
                        // The calculation column must exist in the source list; otherwise a
                        // KPIException names the column and list.
                        SPField calcField = CysaRix.SharePoint.Common.Utility.GetFieldByName(list2.Fields, _listViewData.CalculationFieldId);
                        if (calcField == null)
                        {
                            throw new KPIException(string.Format(Resources.RunTime.CysaRix_KPI.CalculationFieldIsNotFounded_Error_Text_Format, this._listViewData.CalculationFieldId, list2.Title));
                        }
                        _value = CalculateCalculationUsingAllItems(list2, view, _listViewData.CalculationValueType, calcField);
                        this._fieldCalculation = calcField;
                        break;
                    case KPICalculationType.ItemColumnValue:
                        SPField valueField = CysaRix.SharePoint.Common.Utility.GetFieldByName(list2.Fields, _listViewData.AggregationFunctionFieldId);
                        if (valueField == null)
                        {
                            throw new KPIException(string.Format(Resources.RunTime.CysaRix_KPI.CalculationFieldIsNotFounded_Error_Text_Format, _listViewData.AggregationFunctionFieldId, list2.Title));
                        }
                        // Only the first or last item's value is used; see
                        // CalculateAggregationFunction.
                        _value = CalculateAggregationFunction(list2, view, _listViewData.AggregationFunctionType, valueField);
                        this._fieldCalculation = valueField;
                        break;
                }
                if (string.IsNullOrEmpty(_detailsLink))
                {
                    // Falls back to the view's page, or to the list's default view when no view is
                    // set.
                    _detailsLink = (view==null)?list2.DefaultViewUrl:view.ServerRelativeUrl;
                }
            }
            // Goal and warning are read after the value in every branch; each is a fixed number
            // when given, otherwise a column on the current item, otherwise NaN.
            this._goalValue = this.GetGoalOrWarningValue(this._currentItem, _listViewData.GoalValue, _listViewData.GoalColumn);
            this._warningValue = this.GetGoalOrWarningValue(this._currentItem, _listViewData.WarningValue, _listViewData.WarningColumn);

        }

        /// <summary>
        /// Dynamic-list and current-item indicators always need the item. Other kinds need it only
        /// when an item id is known and the goal or warning comes from a column rather than a fixed
        /// value. A needed item that cannot be found throws a KPIException with its id.
        /// </summary>
        private void SetCurrentItemIfNeeded(KPIValue kpiValue)
        {
            int id = kpiValue.KPIItemId;
            bool isNeedItem = false;
            if ((this.KPIField.IndicatorType == KPIIndicatorType.DynamicList)
                || (this.KPIField.IndicatorType == KPIIndicatorType.CurrentItem))
            {
                isNeedItem = true;
            }
            else if ((null != _list) && (0 < id))
            {
                bool notHasFixedGoalValue = string.IsNullOrEmpty(this._listViewData.GoalValue) && !string.IsNullOrEmpty(this._listViewData.GoalColumn);
                bool notHasFixedWarningValue = string.IsNullOrEmpty(this._listViewData.WarningValue) && !string.IsNullOrEmpty(this._listViewData.WarningColumn);
                isNeedItem = (notHasFixedGoalValue || notHasFixedWarningValue);
            }
            if (isNeedItem)
            {
                _currentItem = CysaRix.SharePoint.Common.Utility.GetListItemById(_list, id);
                if (_currentItem == null)
                {
                    throw new KPIException(string.Format(Resources.RunTime.CysaRix_KPI.ItemIsNotFounded_Error_Text_Format, id));
                }
            }
            else
            {
                _currentItem = null;
            }
        }

        /// <summary>
        /// Opens the web only when none is cached, so the web chosen on the first call is reused by
        /// later calls until Dispose.
        /// </summary>
        internal SPWeb EnsureOpenSourceWeb()
        {
            if (this._web == null)
            {

                switch (this.KPIField.IndicatorType)
                {
                    case KPIIndicatorType.CurrentItem:
                        this._web = this._list.ParentWeb;
                        break;
                    case KPIIndicatorType.DynamicList:
                        SPField webLocationDetailsField = null;
                        string webLocationDetails = _listViewData.WebId;
                        if (!string.IsNullOrEmpty(webLocationDetails))
                        {
                            // The configured column is looked up by internal name first, then by
                            // display name.
                            webLocationDetailsField = CysaRix.SharePoint.Common.Utility.GetFieldByInternalName(this._list.Fields, webLocationDetails);
                            if (webLocationDetailsField == null)
                            {
                                webLocationDetailsField = CysaRix.SharePoint.Common.Utility.GetFieldByDisplayName(this._list.Fields, webLocationDetails);
                            }

                        }
                        // A missing column, including when no column name is configured, throws a
                        // KPIException naming the column and list.
                        if (webLocationDetailsField == null)
                        {
                            throw new KPIException(string.Format(Resources.RunTime.CysaRix_KPI.Error_TryingToGetListColumn, webLocationDetails, this._list.Title));
                        }

                        var webLocationDetailsValue = this._currentItem[webLocationDetailsField.Id];
                        // An item with an empty web location gets no KPI instead of an error.
                        if (webLocationDetailsValue == null || string.IsNullOrEmpty(webLocationDetailsValue.ToString()))
                        {
                            this._supportCalculateKPI = false;
                            break;
                        }


                        string fullUrl = "";
                        string url = "";
                        // Text columns give the URL directly and URL columns give their Url part;
                        // any other column type leaves the URL empty, which disables the KPI
                        // below.
                        switch (webLocationDetailsField.Type)
                        {
                            case SPFieldType.Text:
                                url = ((string)webLocationDetailsValue).Trim();
                                break;
                            case SPFieldType.URL:

                                SPFieldUrlValue urlValue = null;
                                if (webLocationDetailsValue is SPFieldUrlValue)
                                {
                                    urlValue = (SPFieldUrlValue)webLocationDetailsValue;
                                }
                                else
                                {
                                    urlValue = new SPFieldUrlValue(webLocationDetailsValue.ToString());
                                }

                                url = urlValue.Url;
                                break;
                        }

                        if (string.IsNullOrEmpty(url))
                        {
                            this._supportCalculateKPI = false;
                            break;
                        }

                        // Absolute URLs are used as they are. A relative URL starting with "/" is
                        // made absolute against the site, and any other relative URL is appended
                        // to the current web's URL, or the list's parent web when there is no
                        // SharePoint context.
                        if (!SPUrlUtility.IsUrlRelative(url))
                        {
                            fullUrl = url;
                        }
                        else
                        {
                            SPContext ctx = SPContext.Current;

                            SPWeb _web = ctx != null ? SPContext.Current.Web : this._list.ParentWeb;
                            if (url.StartsWith("/"))
                            {
                                fullUrl = _web.Site.MakeFullUrl(url);
                            }
                            else
                            {
                                fullUrl = SPUrlUtility.CombineUrl(_web.Url, url);
                            }

                        }
                        // Parsing checks the URL form before SharePoint opens it; a malformed URL
                        // throws here.
                        Uri urlObject = new Uri(fullUrl);
                        // Access denied while opening the web, or a missing ViewListItems
                        // permission, turns the KPI off; any other failure becomes a KPIException
                        // that names the URL.
                        CysaRix.SharePoint.Common.TryCatch.Run(delegate()
                        {
                            SecurityUtility.RunWithoutAccessDenied(delegate()
                            {
                                this._site = new SPSite(fullUrl);
                                this._web = this._site.OpenWeb();
                                this._supportCalculateKPI = this._web.DoesUserHavePermissions(SPBasePermissions.ViewListItems);
                            }, delegate(UnauthorizedAccessException e)
                            {
                                this._supportCalculateKPI = false;
                            });
                        }, delegate(Exception ex)
                        {
                            throw new KPIException(string.Format(Resources.RunTime.CysaRix_KPI.Error_InvalidWebURL, fullUrl));

                        });
                        break;
                    case KPIIndicatorType.FixedList:
                    case KPIIndicatorType.UserDefined:
                        // With no stored web id the list's parent web is used and is not disposed,
                        // because this class did not open it.
                        if (string.IsNullOrEmpty(this._listViewData.WebId))
                        {
                            if (this._list != null)
                            {
                                this._web = this._list.ParentWeb;
                            }
                        }
                        else
                        {
                            // The id must parse as a GUID, otherwise Guid throws FormatException;
                            // the web is opened from the request's site when there is an HTTP
                            // context, else from the list's site.
                            Guid webGuid = new Guid(this._listViewData.WebId);
                            var ctx = HttpContext.Current;
                            var siteCtx = ctx != null ? SPControl.GetContextSite(ctx) : this._list.ParentWeb.Site;
                            this._web = siteCtx.OpenWeb(webGuid);
                            this._needWebDispose = true;
                        }
                        break;
                }

            }
            return this._web;
        }

        /// <summary>
        /// Picks the state by testing the goal first, then the warning, honouring whether higher or
        /// lower is better. For example with Higher, goal 80, warning 60 and value 70, the goal
        /// test fails and the warning test passes, giving Warning. Because every comparison with
        /// NaN is false, a missing goal falls through to the warning test, and missing goal and
        /// warning both give Problem.
        /// </summary>
        private string GetKPIColumnHTML()
        {
            string kpiColumnHTML = "";

            if (this._supportCalculateKPI)
            {
                double kpiValue = this._value;
                KPIBetterValue betterValue = this._listViewData.BetterValue;
                string columnText = GetKPIColumnText();
                KPIValueType valueType = KPIValueType.Problem;

                
                if ((kpiValue == this._goalValue)
                    || ((betterValue == KPIBetterValue.Higher) && (kpiValue > this._goalValue))
                    || ((betterValue == KPIBetterValue.Lower) && (kpiValue < this._goalValue)))
                {
                    valueType = KPIValueType.OK;
                }
                else if ((kpiValue == this._warningValue)
                    || ((betterValue == KPIBetterValue.Higher) && (kpiValue > this._warningValue))
                    || ((betterValue == KPIBetterValue.Lower) && (kpiValue < this._warningValue)))
                {
                    valueType = KPIValueType.Warning;
                }


                string urlImage = GetKPIImageUrl(valueType, this.KPIField.StatusIcon);
                // The plain text is HTML-encoded once and reused as the image alt text and the
                // link title.
                string encodedColumnText = SPHttpUtility.HtmlEncode(columnText);
                string imgKPI = string.Format("<IMG style='border-width:0px;' src='{0}' alt='{1}' align='absmiddle' />", SPHttpUtility.HtmlEncode(urlImage), encodedColumnText);

                // Both label strings start with a space so they sit apart from the image.
                string goal = SPHttpUtility.HtmlEncode(string.Format(" {0} {1}", this.KPIField.GoalText, ConvertDoubleToClientString(this._goalValue)));
                string goalValue = SPHttpUtility.HtmlEncode(string.Format(" {0} {1}", this.KPIField.ValueText, ConvertDoubleToClientString(kpiValue)));
                // Any ShowValue outside these four cases leaves the HTML empty, and only the link
                // wrapper can then be added.
                switch (this.KPIField.ShowValue)
                {
                    case KPIShowValue.IconOnly:
                        kpiColumnHTML = imgKPI;
                        break;
                    case KPIShowValue.GoalAndColumnValues:
                        kpiColumnHTML = string.Format("{0}{1}{2}", imgKPI, goal, goalValue);
                        break;
                    case KPIShowValue.ColumnValue:
                        kpiColumnHTML = string.Format("{0}{1}", imgKPI, goalValue);
                        break;
                    case KPIShowValue.GoalValue:
                        kpiColumnHTML = string.Format("{0}{1}", imgKPI, goal);
                        break;
                }
                if (!string.IsNullOrEmpty(this._detailsLink))
                {
                    // The whole block is wrapped in a link to the details page, with the link URL
                    // attribute-encoded.
                    kpiColumnHTML = string.Format("<a href='{0}' title='{1}'>{2}</a>", SPHttpUtility.HtmlUrlAttributeEncode(this._detailsLink), encodedColumnText, kpiColumnHTML);
                }
            }
            return kpiColumnHTML;
        }

        /// <summary>
        /// IconOnly gives the bare number, ColumnValue the value label and number with a leading
        /// space, and both goal modes the same full text; for example labels "Goal" and "Value"
        /// with goal 80 and value 70 give "Goal 80 Value 70".
        /// </summary>
        private string GetKPIColumnText()
        {
            string result = "";
            if (this._supportCalculateKPI)
            {
                string columnValueText = this.ConvertDoubleToClientString(this._value);
                switch (KPIField.ShowValue)
                {
                    case KPIShowValue.IconOnly:
                        result = columnValueText;
                        break;
                    case KPIShowValue.ColumnValue:
                        result = string.Format(" {0} {1}", this.KPIField.ValueText, columnValueText);
                        break;
                    case KPIShowValue.GoalValue:
                    case KPIShowValue.GoalAndColumnValues:
                        result = string.Format("{0} {1} {2} {3}", this.KPIField.GoalText, ConvertDoubleToClientString(this._goalValue), this.KPIField.ValueText, columnValueText);
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// A fixed goal string is checked before a goal column; a goal column missing from the list
        /// means no percentage.
        /// </summary>
        private bool HasGoalPercentageFormat(KPIField kpiField)
        {
            bool percentage = false;
            if (!string.IsNullOrEmpty(kpiField.GoalValueString))
            {
                percentage = CysaRix.SharePoint.Common.ConvertUtility.IsInPercentageFormat(kpiField.GoalValueString);
            }
            else if (!string.IsNullOrEmpty(kpiField.GoalColumn))
            {
                SPField goalField = CysaRix.SharePoint.Common.Utility.GetFieldByInternalName(this._list.Fields, kpiField.GoalColumn);
                if (goalField != null)
                {
                    percentage = CysaRix.SharePoint.Common.FieldUtility.HasPercentageFormat(goalField);
                }
            }
            return percentage;
        }

        /// <summary>
        /// Fixed values win over columns; the column is looked up in the item's own list, and a
        /// missing item, column or number gives NaN.
        /// </summary>
        private double GetGoalOrWarningValue(SPListItem item, string fixedValue, string columnName)
        {
            double result = double.NaN;
            if (!string.IsNullOrEmpty(fixedValue))
            {
                result = KPIField.ConvertStringToDouble(fixedValue);
            }
            else if (!string.IsNullOrEmpty(columnName) && item != null)
            {
                SPList list = item.ParentList;
                SPField goalField = CysaRix.SharePoint.Common.Utility.GetFieldByInternalName(list.Fields, columnName);
                double? fieldValueDouble = goalField != null ? GetFieldValueDouble(item, goalField) : null;
                if (fieldValueDouble != null)
                {
                    result = (double)fieldValueDouble;
                }
            }
            return result;
        }

        /// <summary>
        /// Has a side effect: when a calculation field is set, _percentage is reset from that
        /// field's format before formatting.
        /// </summary>
        private string ConvertDoubleToClientString(double value)
        {
            string result = "";
            if (double.IsNaN(value))
            {
                result = Resources.RunTime.CysaRix_KPI.KPI_NoValue;
            }
            else
            {
                bool staticFormat = true;
                if (this._fieldCalculation != null)
                {
                    staticFormat = false;
                    _percentage = CysaRix.SharePoint.Common.FieldUtility.HasPercentageFormat(this._fieldCalculation);
                    switch (this._fieldCalculation.Type)
                    {
                        case SPFieldType.Currency:
                            result = _fieldCalculation.GetFieldValueAsText(value);
                            break;
                        case SPFieldType.Number:

                            SPFieldNumber fieldNumber = (SPFieldNumber)this._fieldCalculation;
                            // For an average over a number column with automatic decimals, the
                            // value is rounded to 2 places, or 4 when shown as a percentage so the
                            // percent form keeps two decimals; for example 2/3 becomes 0.67.
                            if (fieldNumber.DisplayFormat == SPNumberFormatTypes.Automatic && 
                                this._listViewData.CalculationType == KPICalculationType.CalculationUsingAllItems &&
                                this._listViewData.CalculationValueType == KPICalculationValueType.Average)
                            {
                                value = Math.Round(value, fieldNumber.ShowAsPercentage ? 4 : 2);
                            }
                            result = fieldNumber.GetFieldValueAsText(value);

                            break;
                        case SPFieldType.Calculated:
                            // Calculated fields take their raw "type;#value" form, so the number
                            // is written with the invariant culture to keep a dot as the decimal
                            // mark.
                            string valueCalculatedInternal = "FLOAT;#" + Convert.ToString(value, CultureInfo.InvariantCulture);
                            result = this._fieldCalculation.GetFieldValueAsText(valueCalculatedInternal);
                            break;
                        default:
                            try
                            {
                                result = this._fieldCalculation.GetFieldValueAsText(value);
                            }
                            catch
                            {
                                // A field type that cannot format a double falls back to the
                                // static format below.
                                staticFormat = true;
                            }
                            break;
                    }
                }
                if (staticFormat)
                {
                    // As .NET custom numeric formats, "0.##" keeps at most two decimals, so
                    // 3.14159 gives 3.14, and "%" multiplies by 100, so 0.756 gives 75.6%.
                    string format = this._percentage ? "0.##%" : "0.##";
                    result = CysaRix.SharePoint.Common.ConvertUtility.ConvertDoubleToClientText(this._web, value, format);
                }

            }
            return result;
        }

        /// <summary>
        /// With no view, the list's item count is used; otherwise the view's query is run
        /// requesting only the ID column and the returned items are counted, on the view's own
        /// parent list.
        /// </summary>
        private static int GetListViewItemsCount(SPList list, SPView view)
        {
            int result = 0;
            if (view == null)
            {
                result = list.ItemCount;
            }
            else
            {
                SPQuery listQuery = GetViewQuery(view);
                listQuery.ViewFields = "<FieldRef Name='ID'/>";
                result = view.ParentList.GetItems(listQuery).Count;

            }
            return result;
        }

        private static int CalculateNumberOfItemsInView(SPList list, SPView view)
        {
            int result = GetListViewItemsCount(list, view);
            return result;
        }

        private static double CalculatePercentageOfItemsInView(SPList list, SPView view, SPView viewSub)
        {
            int allCount = GetListViewItemsCount(list, view);
            int subCount = GetListViewItemsCount(list, viewSub);
            // An empty main view counts as 100 percent; otherwise the result is the subset's
            // share, for example 3 of 12 items gives 0.25.
            double kpiValue = (allCount == 0) ? 1 : (((double)subCount) / ((double)allCount));
            return kpiValue;
        }

        /// <summary>
        /// Tries three readings in turn: a stored double, the text parsed in the current culture,
        /// and finally a "type;#value" string such as those of calculated fields, whose number part
        /// is parsed in the invariant culture. An error result or anything else unreadable gives
        /// null.
        /// </summary>
        private static double? GetFieldValueDouble(SPListItem item, SPField field)
        {
            double? result = null;
            object value = item[field.Id];
            if (value != null)
            {
                if (value is double)
                {
                    return (double)value;
                }
                double doubleValue;
                if (double.TryParse(value.ToString(), out doubleValue))
                {
                    return doubleValue;
                }
                string strValue = value as string;
                if (!string.IsNullOrEmpty(strValue))
                {
                    double lookupValue;
                    string[] splitValue = strValue.Split(new string[] { ";#" }, StringSplitOptions.None);
                    // Exactly two parts are required, so "float;#12.5" gives 12.5, while an
                    // "error" prefix or a string with more separators gives null.
                    if (splitValue.Length == 2 && splitValue[0] != "error" && double.TryParse(splitValue[1], NumberStyles.Any, CultureInfo.InvariantCulture, out lookupValue))
                    {
                        return lookupValue;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Only FirstItem and LastItem pick an item, in the order the view's query returns them;
        /// any other function, an empty view or a non-numeric value leaves NaN.
        /// </summary>
        private static double CalculateAggregationFunction(SPList list, SPView view, KPIAggregationFunction aggFunc, SPField field)
        {
            double result = double.NaN;
            SPQuery query = GetViewQuery(view);
            query.ViewFields = string.Format("<FieldRef Name='{0}'/>", field.InternalName);
            SPListItemCollection allItemsInView = list.GetItems(query);
            if (0 < allItemsInView.Count)
            {
                SPListItem item = null;
                switch (aggFunc)
                {
                    case KPIAggregationFunction.FirstItem:
                        item = allItemsInView[0];
                        break;
                    case KPIAggregationFunction.LastItem:
                        item = allItemsInView[allItemsInView.Count - 1];
                        break;
                }
                if (item != null)
                {
                    double? value = GetFieldValueDouble(item, field);
                    if (value != null)
                    {
                        result = (double)value;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The first numeric value seeds the result; after that Minimum and Maximum keep the
        /// smaller or larger value, and every other type adds to a running sum. Items without a
        /// number are skipped, and a view with no numbers gives 0. For example values 4, 9 and 2
        /// give 2 for Minimum, 9 for Maximum and 15 for a sum.
        /// </summary>
        private static double CalculateCalculationUsingAllItems(SPList list, SPView view, KPICalculationValueType calculationValue, SPField field)
        {
            SPQuery query = GetViewQuery(view);
            query.ViewFields = string.Format("<FieldRef Name='{0}'/>", field.InternalName);
            SPListItemCollection allItemsInView = list.GetItems(query);
            double kpiValue = 0;

            bool first = true;
            int count = 0;
            for (int i = 0; i < allItemsInView.Count; i++)
            {
                SPListItem item = allItemsInView[i];
                double? v = GetFieldValueDouble(item, field);
                if (v != null)
                {
                    double value = (double)v;
                    if (first)
                    {
                        kpiValue = value;
                        first = false;
                    }
                    else if (calculationValue == KPICalculationValueType.Minimum)
                    {
                        kpiValue = Math.Min(kpiValue, value);
                    }
                    else if (calculationValue == KPICalculationValueType.Maximum)
                    {
                        kpiValue = Math.Max(kpiValue, value);
                    }
                    else
                    {
                        kpiValue += value;
                    }
                    count++;
                }
            }
            if (!first)
            {
                if (calculationValue == KPICalculationValueType.Average)
                {
                    // The divisor counts only the items that gave a number, so values 10 and 20
                    // plus one empty item give 30 / 2 = 15.
                    kpiValue /= count;
                }
            }

            return kpiValue;
        }

        /// <summary>
        /// Without a view, an empty query scoped RecursiveAll covers items inside folders as well.
        /// </summary>
        private static SPQuery GetViewQuery(SPView view)
        {
            SPQuery query = null;
            if (view != null)
            {
                query = CysaRix.SharePoint.Common.Utility.GetViewQuery(view);
            }
            else
            {
                query = new SPQuery();
                query.ViewAttributes = "Scope=\"RecursiveAll\"";
            }
            return query;
        }
    }
}
