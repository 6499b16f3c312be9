namespace CysaRix.SiteColumns
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
	using System.Web.UI;
	using System.Web.UI.WebControls;
    using System.Data;
	using Microsoft.SharePoint;
	using Microsoft.SharePoint.WebControls;
	using Microsoft.SharePoint.Utilities;
	using CysaRix.SharePoint.Common;
    using CysaRix.License;

	[CLSCompliant(false)]
	public class CascadedLookupFieldControl : BaseFieldControl, ICascadedLookup, ICascadedLookupItemsAdding
    {
        private DropDownList m_dropList; 
        private CascadedLookupUpdateContent _panelContent;
        private object m_value;
        private bool m_hasValueSet = false;
        private bool _dataSourceUpdated = false;
        private AddNewButtonImpl _addNewButtonImpl;
        //
        // Indicates whether the CreateChildControls was successfully called or not.
        //
        private bool _childControlsCreated = false;
		#region Constructors
        public CascadedLookupFieldControl()
            : base()
        {
            _addNewButtonImpl = new AddNewButtonImpl(this);
        }
		#endregion

        #region Overriden Methods

        /// <summary>
        /// Cache must be off before base.OnInit runs so the base class never caches the rendered
        /// value; the drop-down depends on the current lookup list.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // Turns the attempt to cache the rendered value.
            // For some reason when we try to cache the CascadedLookupFieldControl it never renders anything,
            // so the rendered content is not stored in the cache.
            // Probably this is due to the fact that for the lookup controls we always need
            // to get latest lookup list from server.
            this.CanCacheRenderedFieldValue = false;

            base.OnInit(e);
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            TryCatch.Run(delegate
            {
                // only in new or edit mode
                if (ControlMode == SPControlMode.New
                    || ControlMode == SPControlMode.Edit)
                {
                    // Controls are built only in New and Edit mode; _childControlsCreated stays
                    // false otherwise, so GetLookupID then returns 0.
                    if (!this.IsFieldValueCached)
                    {
                        // Remove all child controls before recreating new hierarchy.
                        Controls.Clear();

                        // Prepare script manager when not in the design mode.
                        if (!this.DesignMode)
                        {
                            CascadedLookupHelper.EnsureScriptManager(this);
                        }

                        // Steps to create the chilren controls.
                        // <UpdatePanel>
                        //   <ContentTemplateContainer>
                        //     <CascadedLookupUpdateContent>
                        //       <dropList />
                        //     </CascadedLookupUpdateContent>
                        //   </ContentTemplateContainer>
                        // </UpdatePanel>

                        // Add update panel to the rendering hierarchy.
                        UpdatePanel panel = new UpdatePanel();
                        // The panel ID is derived from this control's ID, so sibling cascaded
                        // controls on one form get distinct update panels.
                        panel.ID = this.ID + "_Update";
                        this.Controls.Add(panel);

                        this._panelContent = new CascadedLookupUpdateContent(this, panel);
                        this._panelContent.ID = "_Content";
                        panel.ContentTemplateContainer.Controls.Add(this._panelContent);

                        // Add drop list to the rendering hierarchy.
                        this.m_dropList = new DropDownList();
                        this.m_dropList.ID = "Lookup";
                        this.m_dropList.TabIndex = this.TabIndex;
                        this.m_dropList.DataValueField = "ValueField";
                        this.m_dropList.DataTextField = "TextField";
                        this.m_dropList.ToolTip = SPHttpUtility.NoEncode(this.Field.Title);
                        this._panelContent.Controls.Add(this.m_dropList);

                        // Adding the control for additing new items to the list
                        _addNewButtonImpl.CreateChildControls();

                        this._childControlsCreated = true;
                    }
                }
            }
            );
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            _addNewButtonImpl.OnLoad();
        }

        public override void Focus()
        {
            TryCatch.Run(delegate
            {
                if (!this.InDesign)
                {
                    this.EnsureChildControls();
                    this.m_dropList.Focus();
                }
            });
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            TryCatch.Run(delegate
            {
                if (this.ControlMode == SPControlMode.Edit ||
                    this.ControlMode == SPControlMode.New)
                {
                    // Binds once per request unless forced; later calls from Value or PreRender
                    // reuse the same binding.
                    this.EnsureUpdateDataSource(false);

                    //
                    // DropList fix for the postbacks:
                    //
                    // Since we are recreating the list based on the new parents value,
                    // the drop-list preserve the old selected item, because now list
                    // is recreated and we have just old values which are absolutelly not there.
                    // Therefore we need to do this manually capturing the correct value
                    // and then setUsing the javascript setDropDownListSelectedValue method.
                    //
                    if(this.Page.IsPostBack
                        && !_addNewButtonImpl.IsEventTarget())
                    {
                        String colfilterValue = Page.Request.Form[this.m_dropList.UniqueID];
                        if (!string.IsNullOrEmpty(colfilterValue))
                        {
                            // selected value is defined by the POST value
                            ControlUtility.SetDropDownSelectedValue(m_dropList, colfilterValue);
                        }
                    }

                    // This method should be called after possible post value set, since it adds init
                    // code to set map the value from Page.Form[]
                    ScriptControl.BuildScripts(this, this._panelContent);

                    EditLinkImpl _editLinkImpl = new EditLinkImpl(
                         this,
                         m_dropList,
                         null
                        );
                    _editLinkImpl.OnPreRender();
                }
            });
        }

        /// <summary>
        /// Rendering goes through the licence check; BaseRender is passed as the callback that
        /// draws the real output.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            TryCatch.Run(delegate
            {
                // initialize license staff
                LicenseUtility.Render((Field as CascadedLookupField).ProductInfo, BaseRender, writer, this, false);
            });
        }

        private void BaseRender(HtmlTextWriter writer)
        {
            // To support inline edit on SP2010/Office365 - render appended 'Add a New Item' option
            _addNewButtonImpl.Render(writer, base.Render);
        }

        public override object ItemFieldValue
        {
            get
            {
                object value = base.ItemFieldValue;
                if (this.ControlMode == SPControlMode.New)
                {
                    // On a new form the default is used on first load, or on a postback that did
                    // not post this drop-down, such as when it was not yet rendered.
                    if (!Page.IsPostBack 
                        || ((this.m_dropList != null) 
                            && (Page.Request[this.m_dropList.UniqueID] == null)))
                    {
                        // new default value
                        value = (Field as CascadedLookupField).GetDefaultFieldValueTyped();
                    }
                }
                return value;
            }
            set
            {
                base.ItemFieldValue = value;
            }
        }

        public override object Value
        {
            get
            {
                ProductInfo info = (Field as CascadedLookupField).ProductInfo;
                // With an invalid licence the stored item value is returned unchanged, so saving
                // does not wipe existing data.
                if (info.LicenseState == LicenseState.Invalid)
                {
                    return this.ItemFieldValue;
                }

                int lookupId = 0;

                TryCatch.Run(delegate
                {
                    // Load *m_dropList*
                    this.EnsureChildControls();

                    // Bind data source to *m_dropList*.
                    this.EnsureUpdateDataSource(false);

                    // Try to find the right child lookup value.
                    lookupId = this.GetLookupID();
                });

                // Ids of 0 or below mean "no selection" and become null, which Validate treats as
                // missing for required fields.
                if (0 < lookupId)
                {
                    return lookupId;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.m_hasValueSet = false;
                this.m_value = value;
            }
        }

        /// <summary>
        /// The second base.Validate call repeats the first; the required check relies on Value,
        /// which binds the data source as a side effect.
        /// </summary>
        public override void Validate()
        {
            base.Validate();
            if (this.ControlMode != SPControlMode.Display && this.IsValid)
            {
                base.Validate();
                if (this.Field.Required && this.Value == null)
                {
                    this.IsValid = false;
                    this.ErrorMessage = SPResource.GetString("MissingRequiredField", new object[0]);
                }
            }
        }
        #endregion

        public void EnsureUpdateDataSource(bool force)
        {
            if (!_dataSourceUpdated || force)
            {
                UpdateDataSource();
                _dataSourceUpdated = true;
            }
       }

        #region ICascadedLookup Members

        void ICascadedLookup.RefreshChildCascadedLookups(bool includeSibling)
        {
            this.EnsureChildControls();
            if (_panelContent != null)
            {
                _panelContent.RefreshChildCascadedLookups(includeSibling);
            }
        }

        void ICascadedLookup.RefreshParentCascadedLookup(bool handler)
        {
            this.EnsureChildControls();
            if (_panelContent != null)
            {
                _panelContent.RefreshParentCascadedLookup(handler);
            }
        }

        string ICascadedLookup.ParentLookupFieldName
        {
            get
            {
                return (Field as CascadedLookupField).CascadedLookupParentColumnName;
            }
        }

        #endregion

        #region ICascadedLookupItemsAdding Members

        void ICascadedLookupItemsAdding.OnItemAdded(Microsoft.SharePoint.SPListItem item)
        {
            // Rebound first, so the item just added is among the choices and the later rebind keeps it.
            this.EnsureUpdateDataSource(false);
            string itemId = ConvertUtility.ConvertIntegerToString(item.ID);
            ListItem newItem = this.m_dropList.Items.FindByValue(itemId);
            if (newItem != null)
            {
                this.m_dropList.SelectedIndex = this.m_dropList.Items.IndexOf(newItem);
            }
        }

        string ICascadedLookupItemsAdding.EventTarget
        {
            get
            {
                this.EnsureChildControls();
                return (_panelContent == null) ? "" : _panelContent.UniqueID;
            }
        }

        #endregion
        /// <summary>
        /// Only with exactly one child, both single-value, and the same lookup list does the
        /// deepest cascaded selection stand for this value.
        /// </summary>
        private int GetChildCascadedControlValue()
        {
            int returnValue = 0;

            // Find the one and only child field control.
            List<BaseFieldControl> childFieldControls = CascadedLookupHelper.GetChildCascadedControls(this);
            if (1 == childFieldControls.Count)
            {
                BaseFieldControl control = childFieldControls[0];
                CascadedLookupField fieldSameList = control.Field as CascadedLookupField;
                CascadedLookupField fieldMine = (CascadedLookupField)this.Field;
                if (fieldSameList != null
                    && !fieldMine.AllowMultipleValues
                    && !fieldSameList.AllowMultipleValues
                    // Check whether the field points to the same list.
                    && fieldMine.LookupList.Equals(fieldSameList.LookupList))
                {
                    // Child field is also CascadedLookupField.
                    // Child field is singular.
                    // I am also singular.
                    CascadedLookupFieldControl childFC = control as CascadedLookupFieldControl;
                    if (childFC != null)
                    {
                        // Yes. I am looking for a possible CascadedLookup child.
                        returnValue = childFC.GetLookupID();
                    }
                    else
                    {
                        // The child is the msised leaf.
                        // It is supposed to be a hidden non-EditLink type SPFieldLookupFieldControl.
                        // Soon it will be a mess if I start finding its children,
                        // So I end the search here.
                    }
                }
            }

            return returnValue;
        }

        private int GetLookupID()
        {
            int lookupId = 0;
            if (this._childControlsCreated)
            {
                // 1. Try child cascaded control first.
                int lookupIdFromChild = 0;
                // Skipped during async postbacks, where the child drop-downs are being re-filtered
                // and their posted values may be stale.
                if (this.Page.IsPostBack
                    && !ScriptManager.GetCurrent(this.Page).IsInAsyncPostBack)

                {
                    lookupIdFromChild = GetChildCascadedControlValue();
                }

                if (0 < lookupIdFromChild)
                {
                    lookupId = lookupIdFromChild;
                }
                else
                {
                    // 2. Try child lookup field (not the same as parent) or singular leaf.
                    // Assume the value is lookup id.
                    String lookupIdSZ = m_dropList.SelectedValue;
                    if (!string.IsNullOrEmpty(lookupIdSZ))
                    {
                        int theLookupId = 0;
                        if (int.TryParse(lookupIdSZ, out theLookupId)
                            && 0 < theLookupId)
                        {
                            lookupId = theLookupId;
                        }
                    }
                }
            }

            return lookupId;
        }

        private void SetFieldControlValue(object value)
        {
            TryCatch.Run(delegate
            {
                // Reapplied when the value reference changes or after the Value setter reset
                // m_hasValueSet; equal content under a new reference also reapplies it.
                if (m_value != value
                    || !m_hasValueSet)
                {
                    m_value = value;
                    m_hasValueSet = true;
                    ListItem item = null;

                    if (value != null)
                    {
                        string itemId = "";
                        if (value is string)
                        {
                            TryCatch.Run(delegate
                            {
                                // A string is first tried as "id;#text"; if that parse throws, the
                                // whole string is treated as the id.
                                SPFieldLookupValue sfv = new SPFieldLookupValue((string)value);
                                itemId = sfv.LookupId.ToString();
                            }, delegate
                            {
                                itemId = (string)value;
                            }); 
                        }
                        else if (value is int)
                        {
                            itemId = ConvertUtility.ConvertIntegerToString((int)value);
                        }
                        else if (value is SPFieldLookupValue)
                        {
                            itemId = ConvertUtility.ConvertIntegerToString(((SPFieldLookupValue)value).LookupId);
                        }
                        if (!string.IsNullOrEmpty(itemId))
                        {
                            item = m_dropList.Items.FindByValue(itemId);
                        }
                    }
                    // An unmatched or null value falls back to the first entry, or to no selection
                    // when the list is empty.
                    if (item == null)
                    {
                        // move forward with very first item in the list ..
                        m_dropList.SelectedIndex = (0 < m_dropList.Items.Count) ? 0 : -1;
                    }
                    else
                    {
                        m_dropList.SelectedIndex = m_dropList.Items.IndexOf(item);
                    }
                }
            });
        }

        internal AddNewButtonImpl AddNewButtonImpl
        {
            get { return _addNewButtonImpl; }
        }
        //
        // Sets data source ..
        //
        private void UpdateDataSource()
        {
            CascadedLookupHelper.RefreshCascadedFilterLookupValue(this);

            CascadedLookupField baseField = (CascadedLookupField)this.Field;
            baseField.UpdateDataSource();

            if (m_dropList != null)
            {
                // whether it is necessary to set the value after 
                bool needSetValue = (m_dropList.DataSource == null)
                                    || (m_dropList.Items.Count == 0);

                string selValue = m_dropList.SelectedValue;

                // The selection is cleared before DataBind, so a stale value missing from the new,
                // re-filtered list is not kept.
                m_dropList.SelectedIndex = -1;
                m_dropList.DataSource = DataSource;
                m_dropList.DataBind();

                if (needSetValue
                    && (!Page.IsPostBack
                        || Page.Request.Form[m_dropList.UniqueID] == null))
                {
                    SetFieldControlValue(ItemFieldValue);
                }
                else
                {
                    ControlUtility.SetDropDownSelectedValue(m_dropList, selValue);
                }

                // Runs after selection so the selected duplicate is the one kept enabled.
                RemoveDuplicatedItems(m_dropList.SelectedValue);
            }
        }

        private DataView DataSource
        {
            get
            {
                // get data source ..
                CascadedLookupField baseField = (CascadedLookupField)this.Field;
                DataView result = baseField.DataSource;

                // update add new button link
                _addNewButtonImpl.UpdateLinkNewFormUrl(baseField._sourceListNewFormURL);

                return result;
            }
        }

        /// <summary>
        /// Items with the same text: the first stays enabled and later ones are disabled, except
        /// when a later one is selected. Then it takes over and the earlier one is disabled.
        /// Example: A(1), A(2) with 2 selected gives A(1) disabled and A(2) enabled.
        /// </summary>
        private void RemoveDuplicatedItems(string selValue)
        {
            // firstly go through the whole list and end up
            // having hashtable where key is the lookup value string and value is 
            // first item which has such value;
            Hashtable hash = new Hashtable();

            // now it is necessary to remove the duplicated 
            // record from the dropdown list
            // and insert a disabled field instead
            ListItemCollection items = m_dropList.Items;

            for (int i = 0; i < items.Count; i++)
            {
                ListItem li = items[i];

                string liText = li.Text;
                string liValue = li.Value;

                if (hash[liText] == null)
                {
                    hash[liText] = li;
                    li.Enabled = true;
                }
                else if (!string.IsNullOrEmpty(selValue) && selValue.Equals(liValue))
                {
                    ListItem theItem = (ListItem)hash[liText];
                    theItem.Enabled = false;
                    hash[liText] = li;
                    li.Enabled = true;
                }
                else
                {
                    // enable only first item ..
                    li.Enabled = false;
                }
            }
        }
    }
}
