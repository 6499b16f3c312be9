/*
 * A multi-value lookup field control whose choices are filtered by a parent cascaded lookup.
 * Outside display mode it builds an UpdatePanel holding a CascadedLookupUpdateContent, which holds
 * a CommonGroupedItemPicker. The stored value (or the field default on a new form's first request)
 * passes through SetFieldControlValue into m_value. GetInitSelectedItemIds parses that value into
 * ids, and UpdatePicker fills the picker from the field's DataView and marks those ids as
 * selected. On postback the selection comes from the picker, and Value turns the picker tokens
 * back into an SPFieldLookupValueCollection. EnsureUpdateDataSource refreshes the filter and
 * choices once per control instance unless forced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using System.Web.UI;
using CysaRix.SharePoint.Common;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using CysaRix.License;

namespace CysaRix.SiteColumns
{
	/// <summary>
	/// Refresh hooks between cascaded lookup controls; the class below relays them to its update
	/// panel content and reads the parent column name from the field.
	/// </summary>
	internal interface ICascadedLookup
	{
		void RefreshChildCascadedLookups(bool includeSibling);
		void EnsureUpdateDataSource(bool force);
		string ParentLookupFieldName
		{
			get;
		}
		void RefreshParentCascadedLookup(bool handler);
	}

	[System.CLSCompliant(false)]
  public class CascadedMultipleLookupFieldControl : Microsoft.SharePoint.WebControls.LookupField, ICascadedLookup, ICascadedLookupItemsAdding
  {
    private AddNewButtonImpl _addNewButtonImpl;
    private CommonGroupedItemPicker _picker;
    private CascadedLookupUpdateContent _panelContent;

    /// <summary>
    /// Raw value last given to SetFieldControlValue: a lookup collection, a string or null.
    /// </summary>
    private object m_value;
    /// <summary>
    /// While false, the next SetFieldControlValue reloads the picker even if it gets the same
    /// object as m_value.
    /// </summary>
    private bool m_hasValueSet;

		/// <summary>
		/// Ids parsed from m_value, cached until SetFieldControlValue clears them.
		/// </summary>
		private List<string> m_ids;

		public CascadedMultipleLookupFieldControl()
			: base()
		{
			// The add-new button helper is driven from CreateChildControls, OnLoad and Render, and
			// from DataSource, which passes it the new form URL.
			_addNewButtonImpl = new AddNewButtonImpl(this);
		}

		public override object Value
		{
			get
			{
        // With an invalid licence the picker is bypassed and the stored item value is returned
        // as is.
        if (((CascadedLookupField)Field).ProductInfo.LicenseState == LicenseState.Invalid)
        {
          return ItemFieldValue;
        }

        // Display mode creates no picker, so there the getter falls through to m_value.
        EnsureChildControls();
        if (_picker != null)
        {
          SPFieldLookupValueCollection result = new SPFieldLookupValueCollection();
          TryCatch.Run(delegate()
            {
              // Choices are refreshed first, so FindByKey checks ids against the current cascaded
              // data.
              EnsureUpdateDataSource(false);

              // Tokens alternate id and text: ["3","Oslo","7","Bergen"] gives "3;#Oslo" and
              // "7;#Bergen", and an id missing from the refreshed choices is dropped.
              string[] tokens = _picker.SelectedTokens;
              for (int i = 0; i < tokens.Length; i += 2)
              {
                string id = tokens[i];
                if (_picker.FindByKey(id) != null)
                {
                  string val = tokens[i + 1];
                  SPFieldLookupValue item = new SPFieldLookupValue(id + ";#" + val);
                  result.Add(item);
                }
              }
            });
          return result;
        }
        return m_value;
			}
			set
			{
        // Clearing the flag and the cached ids makes SetFieldControlValue reload the picker from
        // the new value even if the same object is passed.
        m_hasValueSet = false;
        _itemIDs = null;
        SetFieldControlValue(value);
			}
		}

    public override object ItemFieldValue
    {
      get
      {
        object value = base.ItemFieldValue;

        // Only a new form's first request uses the field default; postbacks and other modes keep
        // the base value.
        if ((ControlMode == SPControlMode.New) && !Page.IsPostBack)
        {
          value = ((CascadedLookupField)Field).GetDefaultFieldValueTyped();
        }

        return value;
      }
      set
      {
        base.ItemFieldValue = value;
      }
    }

		protected override void CreateChildControls()
		{
      TryCatch.Run(delegate()
        {
          // Display mode builds no panel or picker, so _panelContent and _picker stay null there.
          if (ControlMode != SPControlMode.Display)
          {
            CascadedLookupHelper.EnsureScriptManager(this);

            UpdatePanel updatePanel = new UpdatePanel();
            updatePanel.ID = "_Update";
            Controls.Add(updatePanel);

            _panelContent = new CascadedLookupUpdateContent(this, updatePanel);
            _panelContent.ID = "_Content";
            updatePanel.ContentTemplateContainer.Controls.Add(_panelContent);

            _picker = new CommonGroupedItemPicker();
            _picker.ID = "Picker";
            // A null comparer leaves the picker's own ordering in place.
            IComparer<CommonPickerItem> valueComparer = ValueComparer;
            if (valueComparer != null)
            {
              _picker.Comparer = valueComparer;
            }
            _panelContent.Controls.Add(_picker);
          }
        });
			// Base children and the add-new button's children are built after the picker, outside
			// the guarded block.
			base.CreateChildControls();
      _addNewButtonImpl.CreateChildControls();
		}

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      // The picker starts from the stored (or default) value on the form's first request.
      if (!Page.IsPostBack && ControlMode != SPControlMode.Display) SetFieldControlValue(ItemFieldValue);
      _addNewButtonImpl.OnLoad();
    }

    public override void Focus()
    {
      _picker.Focus();
    }

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
      TryCatch.Run(delegate()
      {
        // Choices are refreshed before rendering so that a parent change in this postback shows
        // up, then scripts are built for the panel content.
        if ((ControlMode == SPControlMode.Edit) || (ControlMode == SPControlMode.New))
        {
          EnsureUpdateDataSource(false);
          ScriptControl.BuildScripts(this, _panelContent);
        }
      });
		}

		protected override void Render(HtmlTextWriter writer)
		{
      TryCatch.Run(delegate()
        {
          // The licence renderer gets BaseRender as the delegate for normal output, plus the
          // key-value encoded full URL of the current request.
          string callbackUrl = SPHttpUtility.UrlKeyValueEncode(SPContext.Current.Web.Site.MakeFullUrl(Page.Request.RawUrl));
          LicenseUtility.Render(((CascadedLookupField)Field).ProductInfo, BaseRender, writer, callbackUrl, this, false);
        });
		}

    private void BaseRender(HtmlTextWriter writer)
    {
      _addNewButtonImpl.Render(writer, base.Render);
    }

		public override void Validate()
		{
			// Runs only when the control is editable and not already invalid.
			if ((ControlMode != SPControlMode.Display) && IsValid)
			{
				base.Validate();
				if (Field.Required == true)
				{
					doRequiredFieldValidation();
				}
        // The length check runs whether or not the field is required.
        doMaxLengthValidation();
			}
		}

    private void doRequiredFieldValidation()
    {
      SPFieldLookupValueCollection currentValue = Value as SPFieldLookupValueCollection;
      // Relies on Value returning a lookup collection; with an invalid licence it returns the
      // item value instead.
      if (currentValue.Count == 0)
      {
        ErrorMessage = SPResource.GetString("MissingRequiredField", new object[0]);
        IsValid = false;
      }
    }

    private void doMaxLengthValidation()
    {
      // Only document libraries whose lookup length is limited are checked: the value's string
      // form must not exceed 255 characters.
      if (List.BaseType == SPBaseType.DocumentLibrary)
      {
        SPFieldLookup field = Field as SPFieldLookup;
        SPFieldLookup lookupField = field;
        if (lookupField != null)
        {
          if (!lookupField.UnlimitedLengthInDocumentLibrary)
          {
            if (Value != null && Value.ToString().Length > 255)
            {
              ErrorMessage = SPResource.GetString("InputLengthGreaterThanMaxLength", 255);
              IsValid = false;
            }
          }
        }
      }
    }
		protected override string DefaultTemplateName
		{
			get { return ""; }
		}

    /// <summary>
    /// Value and OnPreRender both call this, but unless force is true only the first call in this
    /// control instance rebuilds the data.
    /// </summary>
    public void EnsureUpdateDataSource(bool force)
    {
      if (!_dataSourceUpdated || force)
      {
        UpdateDataSource();
        _dataSourceUpdated = true;
      }
    }

    void ICascadedLookup.RefreshChildCascadedLookups(bool includeSibling)
    {
      // In display mode there is no panel content, so the refresh does nothing.
      EnsureChildControls();
      if (_panelContent != null)
      {
        _panelContent.RefreshChildCascadedLookups(includeSibling);
      }
    }

		void ICascadedLookup.RefreshParentCascadedLookup(bool handler)
		{
      // As with child refreshes, nothing happens when no panel content was built.
      EnsureChildControls();
			if (_panelContent != null)
			{
				_panelContent.RefreshParentCascadedLookup(handler);
			}
		}

		#region - ICascadedLookup Members
  
		string ICascadedLookup.ParentLookupFieldName
		{
			get
			{
				return ((CascadedLookupField) Field).CascadedLookupParentColumnName;
			}
		}

		#endregion

    #region - ICascadedLookupItemsAdding Members

    void ICascadedLookupItemsAdding.OnItemAdded(SPListItem item)
    {
      // The new id is appended and the picker rebuilt; it shows as selected only if the field's
      // current DataView contains it.
      List<string> selectedIds = SelectedItemIDs;
      if (selectedIds != null)
      {
        selectedIds.Add(ConvertUtility.ConvertIntegerToString(item.ID));
        UpdatePicker();
      }
    }

    string ICascadedLookupItemsAdding.EventTarget
    {
      get
      {
        EnsureChildControls();
        if (_panelContent == null)
        {
          // Without panel content (display mode) there is no event target.
          return "";
        }
        return _panelContent.UniqueID;
      }
    }

    #endregion

    #region - Editor integration

    internal AddNewButtonImpl AddNewButtonImpl
    {
      get { return _addNewButtonImpl; }
    }

		internal IComparer<CommonPickerItem> ValueComparer
		{
			get
			{
				// With PrependId, choices sort by numeric Id; if the target field holds integers
				// or is a Counter, they sort by Name as a number; otherwise null. An
				// ArgumentException while reading the target field also leaves null.
				IComparer<CommonPickerItem> result = null;

				CascadedLookupField lookupField = (CascadedLookupField)Field;
				CommonLookupField.OpenLookupWeb(lookupField, delegate(SPWeb lookupWeb, SPList lookupList, SPField lookupField2)
													{
														try
														{
															Type lookupValueType = lookupField2.FieldValueType;
															if (lookupField.PrependId)
															{
																result = new IdChoiceComparer();
															}
															else if ((lookupValueType != typeof (int)) && (lookupField2.Type != SPFieldType.Counter))
															{
																result = null;
															}
															else
															{
																result = new TextAsNumberChoiceComparer();
															}
														}
														catch (ArgumentException)
														{
														}
													});
				return result;
			}
		}

	  private SPField GetBaseField()
	  {
	    return base.Field;
	  }

	  /// <summary>
	  /// Every choice name must parse as an invariant integer, so "9" sorts before "10", unlike
	  /// text order.
	  /// </summary>
	  internal class TextAsNumberChoiceComparer : IComparer<CommonPickerItem>
	  {
	    public int Compare(CommonPickerItem o1, CommonPickerItem o2)
	    {
	      string name1 = ((CommonPickerItem) o1).Name;
	      string name2 = ((CommonPickerItem) o2).Name;
	      int i1 = int.Parse(name1, System.Globalization.CultureInfo.InvariantCulture);
	      int i2 = int.Parse(name2, System.Globalization.CultureInfo.InvariantCulture);
	      return i1.CompareTo(i2);
	    }
	  }

	  /// <summary>
	  /// Sorts by numeric Id, because with PrependId the Name holds formatted text rather than a
	  /// bare number.
	  /// </summary>
	  internal class IdChoiceComparer : IComparer<CommonPickerItem>
	  {
	    public int Compare(CommonPickerItem o1, CommonPickerItem o2)
	    {
	      string id1 = ((CommonPickerItem)o1).Id;
	      string id2 = ((CommonPickerItem)o2).Id;
	      int i1 = int.Parse(id1, System.Globalization.CultureInfo.InvariantCulture);
	      int i2 = int.Parse(id2, System.Globalization.CultureInfo.InvariantCulture);
	      return i1.CompareTo(i2);
	    }
	  }

		#endregion

		#region - private methods

    private DataView DataSource
    {
      // Reading the data also pushes the field's new form URL to the add-new button.
      get
      {
        CascadedLookupField field = (CascadedLookupField)Field;
        DataView result = field.DataSource;
        _addNewButtonImpl.UpdateLinkNewFormUrl(field._sourceListNewFormURL);
        return result;
      }
    }

    bool _dataSourceUpdated = false;

    /// <summary>
    /// Rebuilds all choices from the DataView. Rows with empty text are skipped, and selected items
    /// are added in SelectedItemIDs order, not row order: selected ["7","3"] over rows 3, 5, 7
    /// selects 7 then 3. Selected ids with no row are not selected.
    /// </summary>
    private void UpdatePicker()
    {
      TryCatch.Run(delegate()
        {
          CommonLookupField field = (CommonLookupField) GetBaseField();
          DataView dataSource = DataSource;
          if ((_picker != null) && (dataSource != null))
          {
            _picker.Clear();
            Dictionary<string, string> selectedItems = new Dictionary<string, string>();
            foreach (DataRowView row in dataSource)
            {
              int id = (int)row["ValueField"];
              string idStr = ConvertUtility.ConvertIntegerToString(id);
              string text = (string)row["TextField"];
              if (!String.IsNullOrEmpty(text))
              {
                if (field.PrependId)
                {
                  // With PrependId the shown text is formatted with the id through the resource
                  // string.
                  text = SPResource.GetString("PrependIdFormat", new object[] { idStr, text });
                }
                _picker.AddChoice(idStr, text, " ", " ");
                if (SelectedItemIDs.Contains(idStr))
                {
                  selectedItems[idStr] = text;
                }
              }
            }
            for (int i = 0; i < SelectedItemIDs.Count; i++)
            {
              string id = SelectedItemIDs[i];
              if (selectedItems.ContainsKey(id))
              {
                _picker.AddSelectedItem(id, selectedItems[id]);
              }
            }
            RemoveDuplicatedItems(SelectedItemIDs);
          }
        });
    }

    /// <summary>
    /// Among choices with the same Name only one stays enabled. That is the first one, unless a
    /// later one is selected: for (1,"Oslo"), (4,"Oslo"), (6,"Oslo") with 4 selected, 1 is enabled
    /// then disabled, 4 ends enabled and 6 is disabled.
    /// </summary>
    private void RemoveDuplicatedItems(List<string> listSelIDs)
    {
      //remove Duplicates
      Hashtable items = new Hashtable();
      List<CommonPickerItem> srcChoices = _picker.Choices;
      for (int i = 0; i < srcChoices.Count; i++)
      {
        CommonPickerItem item = srcChoices[i];
        string name = item.Name;
        string id = item.Id;
        // Hashtable keys compare the names exactly, so names differing only in case count as
        // distinct.
        if (items[name] == null)
        {
          items[name] = item;
          item.Enabled = true;
        }
        else if (listSelIDs != null && listSelIDs.Contains(id))
        {
          //found duplicated item already selected
          CommonPickerItem o = (CommonPickerItem)items[name];
          o.Enabled = false;
          items[name] = item;
          item.Enabled = true;
        }
        else
        {
          item.Enabled = false;
        }
      }
    }
		
    /// <summary>
    /// The cascaded filter value is refreshed before the field rebuilds its DataView, and the
    /// picker is rebuilt last from that DataView.
    /// </summary>
    private void UpdateDataSource()
    {
      CascadedLookupHelper.RefreshCascadedFilterLookupValue(this);
      
      CascadedLookupField lookupField = (CascadedLookupField)Field;
      lookupField.UpdateDataSource();
      UpdatePicker();
    }

    private List<string> _itemIDs;
    /// <summary>
    /// Cached in _itemIDs. On postback the ids come from the picker's posted selection, on a first
    /// request from m_value; the Value setter clears the cache.
    /// </summary>
    private List<string> SelectedItemIDs
    {
      get
      {
        if (_itemIDs == null)
        {
          _itemIDs = Page.IsPostBack ? _picker.SelectedIds : GetInitSelectedItemIds();
        }
        return _itemIDs;
      }
    }

    /// <summary>
    /// A collection is used directly, a string is parsed ("3;#Oslo;#7;#Bergen" gives ["3","7"]),
    /// and null gives no ids. A string the collection constructor rejects with ArgumentException
    /// also gives no ids, and any other type throws ArgumentException.
    /// </summary>
    private List<string> GetInitSelectedItemIds()
    {
      if (m_ids == null)
      {
        m_ids = new List<string>();
        SPFieldLookupValueCollection fieldValues;
        if (m_value != null)
        {
          if (!(m_value is SPFieldLookupValueCollection))
          {
            string str;
            if (!(m_value is string))
            {
              throw new ArgumentException();
            }
            try
            {
              str = (string)m_value;
              fieldValues = new SPFieldLookupValueCollection(str);
            }
            catch (ArgumentException)
            {
              fieldValues = new SPFieldLookupValueCollection();
            }
          }
          else
          {
            fieldValues = (SPFieldLookupValueCollection)m_value;
          }
        }
        else
        {
          fieldValues = new SPFieldLookupValueCollection();
        }
        foreach (SPFieldLookupValue eachFieldValue in fieldValues)
        {
          m_ids.Add(ConvertUtility.ConvertIntegerToString(eachFieldValue.LookupId));
        }
      }
      return m_ids;
    }

    private void SetFieldControlValue(object value)
    {
      // The comparison is by reference, so an equal but distinct object still reloads. Clearing
      // m_ids makes the next read reparse m_value, but _itemIDs is left for the caller to clear.
      if ((m_value != value) || (m_hasValueSet == false))
      {
        m_value = value;
        m_hasValueSet = true;
        m_ids = null;
        UpdatePicker();
      }
    }

    #endregion

  }

}
