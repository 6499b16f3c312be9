using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using System.Security.Permissions;
using CysaRix.License;
using System.Data;
using System.Globalization;
using Microsoft.SharePoint.Administration;


namespace CysaRix.SharePoint.Common
{
	/// <summary>
	/// Common base implementation for the Common Lookup Field.
	/// </summary>
	public abstract class CommonLookupField :
  Microsoft.SharePoint.SPFieldLookup,
  ICommonColumn
	{
		/// <summary>
		/// Filter property name - ListViewFilter
		/// </summary>
		internal static readonly string PROPERTY_FILTER_LISTVIEW = "ListViewFilter";

		/// <summary>
		/// Filter property name - UseFilterByListView
		/// </summary>
		internal static readonly string PROPERTY_FILTER_USEBYLISTVIEW = "UseFilterByListView";
		
		/// <summary>
		/// Picker dialog attribute name - UsePickerDialog
		/// </summary>
    internal static readonly string PROPERTY_PICKER_USEPICKERDIALOG = "UsePickerDialog";

		/// <summary>
		/// Picker dialog attribute name - PickerShowFields
		/// </summary>
    internal static readonly string PROPERTY_PICKER_SHOWFIELDS = "PickerShowFields";

    /// <summary>
    /// Document view mode property name
    /// </summary>
    internal static readonly string PROPERTY_DOCUMENTVIEWMODE = "DocumentViewMode";

    /// <summary>
    /// Filter by sub-folder property name
    /// </summary>
    internal static readonly string PROPERTY_FILTER_SUBFOLDER = "SubFolder";

    /// <summary>
    /// Use filter by sub-folder property name
    /// </summary>
    internal static readonly string PROPERTY_FILTER_USEBYSUBFOLDER = "UseFilterBySubFolder";

    /// <summary>
    /// Database mode property name
    /// </summary>
    protected internal static readonly string PROPERTY_DATABASEMODE = "DatabaseMode";

		/// <summary>
		/// Default value for database mode option. 
		/// </summary>
		public const int DEFAULT_DATABASEMODE = 0;

    /// <summary>
    /// Default value for filter by sub-folder option
    /// </summary>
    public const int DEFAULT_FILTER_SUBFOLDER = 0;

    /// <summary>
    /// Default value for document view mode
    /// </summary>
    internal static readonly LookupDocumentViewMode DEFAULT_DOCUMENTVIEWMODE = LookupDocumentViewMode.ItemsAndFolders;

    /// <summary>
    /// Lookup edit item property name
    /// </summary>
    public const string PROPERTY_LOOKUPEDITITEM = "LookupEditItem";

    /// <summary>
    /// Default value for lookup edit item property 
    /// </summary>
    public const bool DEFAULT_LOOKUPEDITITEM = false;

    /// <summary>
    /// Picker row limit property name
    /// </summary>
    public const string PROPERTY_ROWLIMIT = "PickerRowLimit";

    /// <summary>
    /// Default value for picker row limit property 
    /// </summary>
    public const string DEFAULT_ROWLIMIT = "0";

    /// <summary>
    /// Filter parameter structure, which is passed to GetFilterQuery methods.
    /// </summary>
    public class FilterParam
    {
      /// <summary>
      /// Selected view ID for filtering.
      /// </summary>
      public string ViewId
      {
        get;
        set;
      }

      /// <summary>
      /// Selected folder ID for filtering.
      /// </summary>
      public int FolderId
      {
        get;
        set;
      }

      /// <summary>
      /// Document view mode (check description for LookupDocumentViewMode).
      /// </summary>
      public LookupDocumentViewMode DocumentViewMode
      {
        get;
        set;
      }
    }

    /// <summary>
    /// Open-web delegate
    /// </summary>
    public delegate void OpenLookupWebDelegate(Microsoft.SharePoint.SPWeb web, Microsoft.SharePoint.SPList list, Microsoft.SharePoint.SPField field);

    /// <summary>
    /// Open-web delegate with parameters
    /// </summary>
    protected internal delegate T OpenLookupWebWithParamsDelegate<T>(Microsoft.SharePoint.SPWeb web, Microsoft.SharePoint.SPList list, Microsoft.SharePoint.SPField field, object param);

   /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="fields">List of SPField instances.</param>
    /// <param name="fieldName">Name of column</param>
    public CommonLookupField(SPFieldCollection fields, string fieldName)
      : base(fields, fieldName)
    {
      this.Helper.Init();
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="fields">List of SPField instances.</param>
    /// <param name="typeName">Type name of column.</param>
    /// <param name="displayName">Display name of column.</param>
    public CommonLookupField(SPFieldCollection fields, string typeName, string displayName)
      : base(fields, typeName, displayName)
    {
      this.Helper.Init();
    }

    /// <summary>
    /// Returns product info instance
    /// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1065" )]
		protected internal ProductInfo ProductInfo
		{
			get
			{
				if( _productInfo == null )
				{
					_productInfo = GetProductInfoInternal();
				}

				return _productInfo;
			}
		}

		/// <summary>
		/// Returns internal product info to specific description class.
		/// </summary>
		/// <returns></returns>
		protected abstract ProductInfo GetProductInfoInternal();

		/// <summary>
		/// For internal usage only.
		/// </summary>
		protected abstract string LookupFieldTypeName { get; }

		/// <summary>
		/// For internal usage only.
		/// </summary>
		protected abstract string LookupMultiFieldTypeName { get; }

    /// <summary>
    /// Filter parameters.
    /// </summary>
    public string ListViewFilter
    {
      get
      {
        return (string)Helper.GetPropertyValue(PROPERTY_FILTER_LISTVIEW);
      }
      set
      {      
        Helper.SetPropertyValue(PROPERTY_FILTER_LISTVIEW, value, false);
      }
    }
  
    /// <summary>
    /// Filter parameters.
    /// </summary>
    public bool UseFilterByListView
    {
      get
      {
        return (bool)Helper.GetPropertyValue(PROPERTY_FILTER_USEBYLISTVIEW, false);
      }
      set
      {
        this.Helper.SetPropertyValue(PROPERTY_FILTER_USEBYLISTVIEW, value, false);
      }
    }

    /// <summary>
    /// Filter parameters.
    /// </summary>
    public int SubFolderFilter
    {
      get
      {
        return (int)Helper.GetPropertyValue(PROPERTY_FILTER_SUBFOLDER, DEFAULT_FILTER_SUBFOLDER);
      }
      set
      {
        this.Helper.SetPropertyValue(PROPERTY_FILTER_SUBFOLDER, value, false);
      }
    }

    /// <summary>
    /// Filter parameters.
    /// </summary>
    public bool UseFilterBySubFolder
    {
      get
      {
        return (bool)Helper.GetPropertyValue(PROPERTY_FILTER_USEBYSUBFOLDER, false);
      }
      set
      {
        this.Helper.SetPropertyValue(PROPERTY_FILTER_USEBYSUBFOLDER, value, false);
      }
    }

    /// <summary>
    /// Database mode, which allows use Cross-site features.
    /// </summary>
    public virtual DatabaseMode DatabaseMode
    {
      get
      {
				return ( DatabaseMode ) ( int ) this.Helper.GetPropertyValue( PROPERTY_DATABASEMODE, DEFAULT_DATABASEMODE );
      }
      set
      {
        this.Helper.SetPropertyValue( PROPERTY_DATABASEMODE, ( int ) value, false );
      }
    }

    /// <summary>
    /// Document view mode. If source list is Document Library then
    /// user can filter lookup items based by folders, items or both
    /// with recursive search option for current directory.
    /// </summary>
    public LookupDocumentViewMode DocumentViewMode
    {
      get
      {
        return ( LookupDocumentViewMode ) ( int ) this.Helper.GetPropertyValue( PROPERTY_DOCUMENTVIEWMODE, ( int ) DEFAULT_DOCUMENTVIEWMODE );
      }
      set
      {
        this.Helper.SetPropertyValue( PROPERTY_DOCUMENTVIEWMODE, ( int ) value, false );
      }
    }

    /// <summary>
    /// Used Picker Dialog Window
    /// </summary>
    public virtual bool UsePickerDialog
    {
      get
      {
        return (bool)this.Helper.GetPropertyValue(PROPERTY_PICKER_USEPICKERDIALOG, false);
      }
      set
      {
        this.Helper.SetPropertyValue(PROPERTY_PICKER_USEPICKERDIALOG, value, false);
      }
    }

    /// <summary>
    /// Show fields
    /// </summary>
    public virtual List<string> PickerShowFields
    {
      get
      {
        return DeserializeFieldNames((string)this.Helper.GetPropertyValue(PROPERTY_PICKER_SHOWFIELDS));
      }
      set
      {
        this.Helper.SetPropertyValue(PROPERTY_PICKER_SHOWFIELDS, SerializeFieldNames(value), false);
      }
    }

    /// <summary>
    /// The lookup source list can work only inside EditForm, it works inplace and
    /// the columns on this list should have this mode turned on.
    /// </summary>
    public bool LookupEditItem
    {
      get
      {
        return (bool) this.Helper.GetPropertyValue( PROPERTY_LOOKUPEDITITEM, DEFAULT_LOOKUPEDITITEM );
      }

      set
      {
        this.Helper.SetPropertyValue( PROPERTY_LOOKUPEDITITEM, value );
      }
    }

    /// <summary>
    /// Picker row limt
    /// </summary>
    public string PickerRowLimit
    {
      get
      {
        return (string) this.Helper.GetPropertyValue( PROPERTY_ROWLIMIT, DEFAULT_ROWLIMIT );
      }

      set
      {
        this.Helper.SetPropertyValue( PROPERTY_ROWLIMIT, value );
      }
    }

		/// <summary>
		/// Local helper object to work with internal values on SPFieldLookup.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1065" )]
		public CommonFieldHelper Helper
		{
			get
			{
				// Custom properties are registered once, right after the helper is created. Every
				// property accessor goes through this getter.
				if( _helper == null )
				{
					_helper = new CommonFieldHelper( this );
					RegisterFieldCustomProperties();
				}
				return _helper;
			}
		} CommonFieldHelper _helper;

    /// <summary>
    /// Builds FilterParam object according to current column settings.
    /// </summary>
    /// <returns></returns>
    private FilterParam GetFilterParam()
    {
      return new FilterParam() { ViewId = this.UseFilterByListView ? this.ListViewFilter : null, DocumentViewMode = this.DocumentViewMode, FolderId = this.UseFilterBySubFolder ? this.SubFolderFilter : DEFAULT_FILTER_SUBFOLDER };
    }

    /// <summary>
    /// Register custom field properties to use
    /// </summary>
    protected virtual void RegisterFieldCustomProperties()
    {
      this._helper.RegisterFieldProperty( PROPERTY_FILTER_LISTVIEW, false );
      this._helper.RegisterFieldProperty( PROPERTY_FILTER_USEBYLISTVIEW, false );
      this._helper.RegisterFieldProperty( PROPERTY_PICKER_USEPICKERDIALOG, false );
      this._helper.RegisterFieldProperty( PROPERTY_PICKER_SHOWFIELDS, false );
      this._helper.RegisterFieldProperty( PROPERTY_FILTER_USEBYSUBFOLDER, false );
      this._helper.RegisterFieldProperty( PROPERTY_FILTER_SUBFOLDER, false );
      this._helper.RegisterFieldProperty( PROPERTY_DOCUMENTVIEWMODE, false, (int) DEFAULT_DOCUMENTVIEWMODE );
      this._helper.RegisterFieldProperty( PROPERTY_DATABASEMODE, false );
      this._helper.RegisterFieldProperty(PROPERTY_LOOKUPEDITITEM, false);
      this._helper.RegisterFieldProperty(PROPERTY_ROWLIMIT, false);
    }

		/// <summary>
		/// Gets filtered query if filter has been set, or null reference.
    /// Since v2.0 this method is not used by picker function, so should not be used in new code.
		/// </summary>
    [Obsolete("User GetFilterQuery( SPWeb, SPList, SPField, FilterParam) instead.")]
    public virtual SPQuery GetFilterQuery(SPWeb web, SPList list, SPField field, string viewId)
		{
      FilterParam p = new FilterParam();
      p.ViewId = viewId;
      SPQuery q = GetFilterQueryStatic(web, list, field, p);
			return q;
		}

    /// <summary>
    /// Gets query built by current filter settings and parameters.
    /// </summary>
    /// <param name="web">Source web</param>
    /// <param name="list">Source list</param>
    /// <param name="field">Source field</param>
    /// <param name="param">Filter parameter structure</param>
    /// <returns>Gets filtered query if filter has been set, or null reference.</returns>
    public virtual SPQuery GetFilterQuery(SPWeb web, SPList list, SPField field, FilterParam param)
    {
      SPQuery q = GetFilterQueryStatic( web, list, field, param );
      return q;
    }

    /// <summary>
    /// Piker data instance, which J-Script methods use to initialize
    /// picker jquery function. By default initialized by column properties,
    /// could be overrided.
    /// </summary>
		/// <returns></returns>
		public virtual CommonLookupPickerData ToPickerData()
    {
      CommonLookupPickerData r = new CommonLookupPickerData( this.LookupWebId, this.LookupList, this.LookupField );
      List<string> fldNames = this.PickerShowFields;
      r.ShowFields.AddRange( fldNames );
      // When no display fields are configured, the picker shows the lookup's own target field.
      if( r.ShowFields.Count == 0 )
      {
        r.ShowFields.Add( r.FieldName );
      }

      if( this.UseFilterByListView )
      {
        r.FilterViewId = this.ListViewFilter;
      }

      if( this.UseFilterBySubFolder )
      {
        r.FilterFolderId = this.SubFolderFilter;
      }

      // A non-numeric row limit parses to 0, the same as the default of "0".
      int irows = 0;
      int.TryParse( this.PickerRowLimit, out irows );
      r.RowLimit = irows;

      r.DocumentViewMode = ( int ) this.DocumentViewMode;

      return r;
    }

    /// <summary>
    /// Use J-Script to control custom rendering on the client side.
    /// </summary>
		public override string JSLink
		{
			[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Usage", "CA2236" )]
			get
			{
				// New and edit forms get no JSLink so that server-side controls render there. Without
				// an HTTP context the page is treated as neither form.
				System.Web.HttpContext httpContext = System.Web.HttpContext.Current;
				string currentPage = httpContext == null ? string.Empty : httpContext.Request.Url.AbsolutePath.ToLower();

				if( currentPage.Contains( "/editform" ) || currentPage.Contains( "/newform" ) )
					return null;

				// The v query value changes the URL so clients fetch the script again instead of
				// using a cached copy.
				return "/_layouts/CysaRix.SiteColumns.CommonLookup/jslink.js?v=1";
			}

			set
			{
				base.JSLink = value;
			}
		}

		/// <summary>
		/// Column allow multiple values
		/// </summary>
		public override bool AllowMultipleValues
		{
			get
			{
				return base.AllowMultipleValues;
			}

			set
			{
				TryCatch.Run( () =>
				{
					// Attributes are rewritten only when the value changes. A multi-value column
					// becomes unsortable and takes the multi type name. Going back restores the
					// single type name and removes Sortable.
					if( value != this.AllowMultipleValues )
					{
						this.Helper.SetFieldAttributeValue( "Mult", value );
						if( value )
						{
							this.Helper.SetFieldAttributeValue( "Sortable", "FALSE" );
							this.Helper.SetFieldAttributeValue( "Type", this.LookupMultiFieldTypeName );
							this.Helper.SetFieldAttributeValue( "BaseRenderingType", null );
						}
						else
						{
							this.Helper.SetFieldAttributeValue( "Sortable", null );
							this.Helper.SetFieldAttributeValue( "Type", this.LookupFieldTypeName );
						}
					}
				});
			}
		}

		/// <summary>
		/// Update operation
		/// </summary>
		public override void Update()
		{
			// The helper must run before and after the base update so its stored properties are
			// kept on the field.
			this.Helper.BeforeUpdate();
			base.Update();
			this.Helper.AfterUpdate();
		}

		/// <summary>
		/// Column update operation
		/// </summary>
		public override void OnUpdated()
		{
			base.OnUpdated();
			this.Helper.OnUpdated();
		}

		/// <summary>
		/// Add operation
		/// </summary>
		/// <param name="op"></param>
		public override void OnAdded( SPAddFieldOptions op )
		{
			// A lookup on its own parent list keeps the list ID in the field attribute.
			if( this.ParentList != null )
			{
				// The "B" format gives a braced GUID, the same form LookupList is compared in.
				string lst = this.ParentList.ID.ToString( "B" );
				if( lst.Equals( this.LookupList ) )
				{
					this.Helper.SetFieldAttributeValue( "List", lst );
				}
			}

			// The base add must run first, so the field exists before dependent lookups are
			// created from it.
			base.OnAdded( op );

      // Create the dependent lookups of this field
      CommonLookupFieldEditor.CreateDependentLookupsOnFieldAdded( this );

      this.Helper.AfterFieldAdded();
		}

    /// <summary>
    /// Supports cross-site request if the source list is placed at another site.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
		public override string GetFieldValueAsText( object value )
		{
			return CommonFieldHelper.GetFieldValueAsText( () =>
			{
				return GetFieldValueAsTextWithoutException( value );
			}, value );
		}

		/// <summary>
		/// Gets instance of control for render value of column.
    /// Uses the picker control, the multiple lookup control or the single lookup control.
		/// </summary>
		public override BaseFieldControl FieldRenderingControl
		{
			[SharePointPermission( SecurityAction.LinkDemand, ObjectModel = true )]
			get
			{
				BaseFieldControl fld = null; ;
				
				// The picker dialog setting takes priority over multiple values when choosing the
				// control.
				if( UsePickerDialog )
				{
					fld = new CommonLookupFieldWithPicker();
				}
				else
				if( AllowMultipleValues )
				{
					fld = new CommonMultipleLookupFieldControl();
				}
				else
				{
          fld = new CommonLookupFieldControl();
				}

        fld.FieldName = this.InternalName;
				
				return fld;
			}
		}
		
		/// <summary>
		/// Generates default lookup value for column
		/// </summary>
		public override object DefaultValueTyped
		{
			get
			{
        object ret = GetDefaultValueTyped();
        return ret;
			}
		}

    /// <summary>
    /// Gets the value of field as text/HTML
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public override string GetFieldValueAsHtml(object value)
    {
      string html = base.GetFieldValueAsHtml(value);
      // The fallback runs only when the base rendering is empty for a non-null value.
      if(string.IsNullOrEmpty( html ) && value != null)
      {
        html = FixCrossSiteLookupHtml( value );
      }

      return html;
    }

    /// <summary>
    /// IDs of the source list items that match the current filter settings.
    /// </summary>
    protected internal virtual IList<int> FilteredItemIds
    {
      get
      {
        // A lookup that cannot be opened yields null, which becomes an empty list so callers never
        // see null.
        IList<int> ids = OpenLookupWebWithParams<IList<int>>(this, GetFilteredItemIds, GetFilterParam());
        if( ids == null )
          ids = new List<int>();

        return ids;
      }
    }

    private IList<int> GetFilteredItemIds(SPWeb web, SPList list, SPField field, object param)
    {
      FilterParam fltParams = (FilterParam)param;
      List<Int32> returnValue = new List<Int32>();
      SPQuery q = GetFilterQuery( web, list, field, fltParams );
      // Only the ID column is requested, because the loop reads nothing but item IDs.
      q.ViewFields = "<FieldRef Name='ID'/>";

      SPListItemCollection items = list.GetItems(q);
      DataTable data = items.GetDataTable();
      if( data != null )
      {
        // Rows are counted from the data table but IDs are read from the item collection. Both
        // come from the same query result.
        for( Int32 i = 0; i < data.Rows.Count; i++ )
        {
          returnValue.Add( items[i].ID );
        }
      }

      return returnValue;
    }

		/// <summary>
		/// Query result, which depends of JS_Link and requires some DataSource
		/// in order to exclude duplicates
		/// </summary>
		public DataView DataSource
		{
			get
			{
				if( _dataSource == null )
				{
					// Build columns
					DataTable tbl = new DataTable();
					tbl.Locale = CultureInfo.InvariantCulture;
					tbl.Columns.Add( new DataColumn( "ValueField", typeof( int ) ) );
					tbl.Columns.Add( new DataColumn( "TextField", typeof( string ) ) );

					// A single-value optional column gets a leading "none" row with value 0.
					// Required and multi-value columns do not, so selecting 0 there is not
					// possible.
					if( !this.Required && !this.AllowMultipleValues )
					{
						DataRow dr = tbl.NewRow();
						dr[ 0 ] = 0;
						dr[ 1 ] = SPResource.GetString( "LookupFieldNoneOption" );
						tbl.Rows.Add( dr );
					}

					// The table with its two columns, and any none row, is passed as the delegate
					// parameter and filled in place. If the lookup cannot be opened it becomes
					// null.
					tbl = OpenLookupWebWithParams<DataTable>( this, GetDataSource, tbl );
					// The view is cached until UpdateDataSource clears it, so later setting
					// changes are not seen before then.
					_dataSource = new DataView( tbl );
				}

				return _dataSource;
			}
		}

		/// <summary>
		/// Removes the query cache.
		/// </summary>
		public void UpdateDataSource()
		{
			_dataSource = null;
		}

		/// <summary>
		/// Whether duplicated values are removed from the data source.
		/// </summary>
		protected virtual bool RemoveDuplicatedItems
		{
			get
			{
				return false;
			}
		}

    /// <summary>
    /// Return the source list as data table, only based on internal properties and fields.
    /// </summary>
    /// <param name="web">Source web</param>
    /// <param name="list">Source list</param>
    /// <param name="field">Source field</param>
    /// <param name="param">Parameter of some type</param>
    /// <returns>Source list as data table</returns>
    public DataTable GetDataSource(SPWeb web, SPList list, SPField field, object param)
    {
      return GetDataSource( web, list, field, param, string.Empty, false );
    }

    /// <summary>
    /// Return the source list as data table, only based on internal properties and fields.
    /// </summary>
    /// <param name="web">Source web</param>
    /// <param name="list">Source list</param>
    /// <param name="field">Source field</param>
    /// <param name="param">Parameter of some type</param>
    /// <param name="filterFieldName"></param>
    /// <param name="forceRemoveDublicates"></param>
    /// <returns>Source list as data table</returns>
    public DataTable GetDataSource(SPWeb web, SPList list, SPField field, object param, string filterFieldName = "", bool forceRemoveDublicates = false)
    {
      // param must be a DataTable; the caller builds its columns. A third column is needed
      // whenever filterFieldName matches a field with a non-empty value.
      DataTable dataSource = (DataTable)param;
      string viewId = ListViewFilter;

      // The filter comes from the current column settings, not from the field or param passed in.
      SPQuery q = GetFilterQuery( web, list, field, GetFilterParam() );
      SPListItemCollection items = list.GetItems( q );
      SPField fldBindWith = null;
      if(!string.IsNullOrEmpty(filterFieldName))
      {
        fldBindWith = Utility.GetFieldByName( list.Fields, filterFieldName );
      }

      Hashtable foundItems = new Hashtable();
      for(int i = 0; (i < items.Count); i++ )
      {
        string txt = Utility.GetItemValueAsText(items[i], field);
        string txtFilterBy = fldBindWith == null ? "" : Utility.GetItemValueAsText( items[ i ], fldBindWith );
        // Items with an empty display text are skipped, so they never appear as choices.
        if(!string.IsNullOrEmpty( txt ))
        {
          bool isValueNotDuplicated = true;
          // Duplicate removal keys on the display text: the first item with a given text is kept
          // and later ones are dropped.
          if(this.RemoveDuplicatedItems || forceRemoveDublicates)
          {
            if( foundItems[txt] == null )
              foundItems[txt] = new object();
            else
              isValueNotDuplicated = false;
          }

          if(isValueNotDuplicated)
          {
            DataRow dr = dataSource.NewRow();
            dr[ 0 ] = items[ i ].ID;
            dr[ 1 ] = txt;
            if( !string.IsNullOrEmpty( txtFilterBy ) )
            {
              // The third column is set only for non-empty filter values, otherwise it stays
              // DBNull.
              dr[ 2 ] = txtFilterBy;
            }

            dataSource.Rows.Add( dr );
          }
        }
      }

      return dataSource;
    }

		/// <summary>
		/// Serializing field names list.
		/// </summary>
		/// <param name="selectedFieldsIntenalNames"></param>
		/// <returns></returns>
		internal static string SerializeFieldNames( List<string> selectedFieldsIntenalNames )
		{
			string value = "";
      if(selectedFieldsIntenalNames != null && 0 < selectedFieldsIntenalNames.Count)
			{
				value = CommonLookupPickerData.Serialize( selectedFieldsIntenalNames, typeof( List<string> ) );
			}
			return value;
		}

		/// <summary>
    /// Deserializing field names list. 
    /// </summary>
    /// <param name="fieldNames"></param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Naming", "CA1720" )]
		internal static List<string> DeserializeFieldNames( string fieldNames )
		{
			List<string> value = null;

			if( !string.IsNullOrEmpty( fieldNames ) )
			{
        value = (List<string>)CommonLookupPickerData.Deserialize( fieldNames, typeof( List<string> ) );
			}
      if( value == null )
        value = new List<string>();

			return value;
		}

		/// <summary>
		/// Safely open web and execute code with parameters.
		/// </summary>
		/// <param name="fieldSelf"></param>
		/// <param name="fnDelegate"></param>
		public static void OpenLookupWeb( SPFieldLookup fieldSelf, OpenLookupWebDelegate fnDelegate )
		{
			OpenLookupWebWithParams<object>( fieldSelf, ( web, list, fld, p ) =>
				{
					// Run code from delegate
					fnDelegate( web, list, fld );

					// it is only acceptable value. Infrastructure method can cast it to other requested type.
					return null;
				}, null );
		}

    /// <summary>
    /// For internal usage
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="pickerData"></param>
    /// <param name="fnDelegate"></param>
    /// <param name="param"></param>
    /// <returns></returns>
    protected internal static T OpenLookupWebWithParams<T>(CommonLookupPickerData pickerData, OpenLookupWebWithParamsDelegate<T> fnDelegate, object param )
    {
      return OpenLookupWebWithParams<T>( pickerData.WebId, pickerData.ListId, pickerData.FieldName, fnDelegate, param );
    }

    /// <summary>
    /// For internal usage
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="fieldSelf"></param>
    /// <param name="fnDelegate"></param>
    /// <param name="param"></param>
    /// <returns></returns>
    protected internal static T OpenLookupWebWithParams<T>( SPFieldLookup fieldSelf, OpenLookupWebWithParamsDelegate<T> fnDelegate, object param )
    {
      T ret = default( T );

      // An empty LookupList means the lookup is not bound yet, so default(T) is returned. A value
      // that is not a GUID makes the Guid constructor throw.
      if( !string.IsNullOrEmpty( fieldSelf.LookupList ) )
      {
        ret = OpenLookupWebWithParams<T>( fieldSelf.LookupWebId, new Guid( fieldSelf.LookupList ), fieldSelf.LookupField, fnDelegate, param ); 
      }

      return ret;
    }

		/// <summary>
		/// For internal usage.
		/// </summary>
		/// <typeparam name="T"></typeparam>
    /// <param name="webId">Lookup web id</param>
		/// <param name="listId">Lookup list id</param>
		/// <param name="fieldInternalName"></param>
		/// <param name="fnDelegate"></param>
		/// <param name="param">Parameter of some type</param>
		/// <returns></returns>
    protected internal static T OpenLookupWebWithParams<T>(Guid webId, Guid listId, string fieldInternalName, OpenLookupWebWithParamsDelegate<T> fnDelegate, object param )
		{
      T ret = default( T );

      // An empty web id or list id skips the work, and the caller gets default(T), e.g. null for
      // reference types.
      if(!webId.Equals(Guid.Empty) && !listId.Equals(Guid.Empty))
      {
        SPWeb curWeb = SPContext.Current.Web;
        // A web other than the context web is opened here and closed in finally. The context web
        // is never closed, because this code did not open it.
        bool isWebReplaced = !curWeb.ID.Equals(webId);
        SPWeb currentWeb = null;

        try
        {
          if(isWebReplaced)
            currentWeb = SPContext.Current.Site.OpenWeb( webId );
          else
            currentWeb = curWeb;

          SPList parentList = Utility.GetListById( currentWeb.Lists, listId );
          if( parentList != null )
          {
            // An empty field name falls back to Title. If the field is missing from the list, the
            // delegate is not called and default(T) is returned.
            if( string.IsNullOrEmpty( fieldInternalName ) )
            {
              fieldInternalName = "Title";
            }
            SPField fldParentField = Utility.GetFieldByInternalName( parentList.Fields, fieldInternalName );
            if( fldParentField != null )
              ret = fnDelegate( currentWeb, parentList, fldParentField, param );
          }
        }
        catch( FileNotFoundException ) { }
        finally
        {
          if( isWebReplaced && currentWeb != null )
            currentWeb.Close();
        }
      }

      return ret;
		}
		
    /// <summary>
    /// For internal use only.
    /// </summary>
    /// <param name="web"></param>
    /// <param name="list"></param>
    /// <param name="field"></param>
    /// <param name="param"></param>
    /// <returns></returns>
    internal static SPQuery GetFilterQueryStatic(SPWeb web, SPList list, SPField field, object param)
    {
      // param must be a FilterParam or the cast throws; a null ViewId means no view filter.
      FilterParam p = (FilterParam)param;
      string viewId = p.ViewId;

      SPQuery queryObject = new SPQuery();
      SPViewScope scope = SPViewScope.Default;
      
      if( !string.IsNullOrEmpty( viewId ) )
      {
        SPView view = null;
        try
        {
          // A view id that is not a GUID or names a missing view falls through here, and the query
          // then carries no view filter.
          view = list.Views[ new Guid( viewId ) ];
        }
        catch
        {
          // exception occurs when the source view is not available
          // it could be if the referenced view is deleted, i.e.
        }

        if(view != null)
        {
    			queryObject.Query = view.Query;

          // View scope will depend on document view mode.
          // Reason why, the view defines much, but doesnt define 
          // anything for Document Library type
          scope = view.Scope;
        }
      }

      // For a document library the document view mode overrides the scope taken from the view;
      // other list types keep the view's scope.
      if(list.BaseType == SPBaseType.DocumentLibrary)
      {
        // For document library the document view mode defines what to show
        // and the scope of the query.

        LookupDocumentViewMode dvm = p.DocumentViewMode;
        switch(dvm)
        {
          case LookupDocumentViewMode.ItemsAndFolders:
            scope = SPViewScope.Default;
            break;
          case LookupDocumentViewMode.ItemsAndFoldersRecursively:
            scope = SPViewScope.RecursiveAll;
            break;
          case LookupDocumentViewMode.ItemsOnly:
            scope = SPViewScope.FilesOnly;
            break;
          case LookupDocumentViewMode.ItemsOnlyRecursively:
            scope = SPViewScope.Recursive;
            break;
          case LookupDocumentViewMode.FoldersOnly:
            scope = SPViewScope.Default;
            break;
          case LookupDocumentViewMode.FoldersOnlyRecursively:
            scope = SPViewScope.RecursiveAll;
            break;
        }
        // The folder-only modes share their scope with the item-and-folder modes and differ only
        // by this extra condition that the content type equals Folder, joined to the view query
        // with And.
        if( dvm == LookupDocumentViewMode.FoldersOnly ||
            dvm == LookupDocumentViewMode.FoldersOnlyRecursively )
        {
          // Append "and" search condition here
          // contentType == Folder
          SPField fldContentType = Utility.GetFieldById( list.Fields, FieldUtility.FieldID_contentType );
          if( fldContentType != null )
          {
            string query = QueryBuilder.BuildQueryOperand( fldContentType, "Folder", QueryBuilder.ArithmeticOperator.Eq );
            QueryBuilder.AppendQueryOperandToQuery( queryObject, query, QueryBuilder.ArithmeticOperator.And );
          }
        }

        // Query inside of currently selected folder
        if(0 < p.FolderId)
        {
          SPListItem folderItem = null;
          try{
            folderItem = list.GetItemById(p.FolderId);
          }
          catch {}

          SPFolder folder = folderItem == null ? null : folderItem.Folder;
          if(folder != null)
          {
            queryObject.Folder = folder;
          }
        }
      }

      // Append view scope to viewAttributes object.
      if( scope != SPViewScope.Default )
      {
        // SPViewScope.Default adds no Scope attribute; any other scope is written as its enum
        // name, e.g. Scope="RecursiveAll".
        queryObject.ViewAttributes = string.Format( "Scope=\"{0}\"", scope );
      }

      // Append "orderby" section to query, if it is not there.
      if( string.IsNullOrEmpty( queryObject.Query ) || ( -1 == queryObject.Query.IndexOf( "<OrderBy>" ) ) )
      {
        // An OrderBy on the lookup field is added only when the query has none, so a view's own
        // ordering wins. With no view the query is just this OrderBy element.
        queryObject.Query += string.Format( "<OrderBy><FieldRef Name=\"{0}\"/></OrderBy>", field.InternalName );
      }

      return queryObject;
    }

		/// <summary>
		/// Gets typed default value.
		/// </summary>
		/// <returns></returns>
		public object GetDefaultValueTyped()
		{
			object ret = null;
			// Without a default value the lookup web is not opened, and null is returned.
			if( !string.IsNullOrEmpty( this.DefaultValue ) )
			{
        OpenLookupWeb(this, ( web, list, fld ) =>
          {
            if( this.AllowMultipleValues )
            {
              ret = GetDefaultMultiValueTyped( list, fld, this.DefaultValue );
            }
            else
            {
              ret = GetDefaultSingleValueTyped( list, fld, this.DefaultValue );
            }
          }
        );
			}
			return ret;
		}

		/// <summary>
		/// Returns the default value for a single-value lookup field
		/// </summary>
		/// <param name="list"></param>
		/// <param name="field"></param>
    /// <param name="defValue"></param>
		/// <returns></returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720")]
		protected internal static SPFieldLookupValue GetDefaultSingleValueTyped(SPList list, SPField field, string defValue)
		{
      SPFieldLookupValue ret = null;
      SPQuery query = new SPQuery();
      // The default value is matched against the lookup field with Eq. Only the first matching
      // item is used, and an item whose field is null gives no default.
      string newQuery = QueryBuilder.BuildQueryOperand( field, defValue, QueryBuilder.ArithmeticOperator.Eq );
      QueryBuilder.AppendQueryOperandToQuery( query, newQuery, QueryBuilder.ArithmeticOperator.And );
      SPListItemCollection collection = list.GetItems(query);
      if( collection.Count > 0 )
      {
        // by default we expect that 1 item might be returned by query on a next step
        SPListItem itm = collection[0];
        // take a choice item, if found
        object itmValue = itm[ field.Id ];
        if( itmValue != null )
        {
          ret = new SPFieldLookupValue( itm.ID, itmValue.ToString() );
        }
      }

      return ret;
		}

		/// <summary>
		/// Returns the default value for a multiple-value lookup field
		/// </summary>
		protected internal static SPFieldLookupValueCollection GetDefaultMultiValueTyped(SPList list, SPField field, string defValue )
		{
      SPFieldLookupValueCollection ret = null;
      SPQuery query = new SPQuery();
      string theValues = defValue;
      {
        // The multi-value default is split on ';', each part is trimmed and empty parts are
        // dropped. For example "A; B;" gives conditions A Or B.
        string[] values = theValues.Split( ';' );
        foreach( string val in values )
        {
          string value = val.Trim();
          if( !string.IsNullOrEmpty( value ) )
          {
            string newQuery = QueryBuilder.BuildQueryOperand( field, value, QueryBuilder.ArithmeticOperator.Eq );
            QueryBuilder.AppendQueryOperandToQuery( query, newQuery, QueryBuilder.ArithmeticOperator.Or );
          }
        }
      }

      // and execute its
      SPListItemCollection collection = list.GetItems( query );
      {
        for( int i = 0; i < collection.Count; i++ )
        {
          SPListItem itm = collection[ i ];
          object valueInOriginal = itm[ field.Id ];
          if( valueInOriginal != null )
          {
            // Null is returned, not an empty collection, when no item matched.
            if( ret == null )
            {
              ret = new SPFieldLookupValueCollection();
            }
            ret.Add( new SPFieldLookupValue( itm.ID, valueInOriginal.ToString() ) );
          }
        }

        return ret;
      }
		}

		#region Private API
		private string GetFieldValueAsTextWithoutException( object value )
		{
			string result = "";
			// Exceptions from the base conversion are swallowed and give an empty string.
			TryCatch.RunWithoutException( () => { result = GetFieldValueAsText_Internal( value ); } );
			return result;
		}

    /// <summary>
    /// Work-around for XBL feature and cross-site field references rendering
    /// issues.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private string FixCrossSiteLookupHtml(object value)
    {
		  string ret = "";
      if( value != null )
      {
        SPList ownList = ParentList;
        // Links are built by hand only for a column whose lookup web differs from the web of its
        // own list; otherwise an empty string is returned.
        if( ownList != null && ! object.Equals( ownList.ParentWeb.ID, LookupWebId ) )
        {
          try
          {
            // Find data object
            SPFieldLookupValueCollection collection = new SPFieldLookupValueCollection( value.ToString() );
            if( collection == null )
              return string.Empty;

            // Find dispform URL
            if( m_dispFormUrl == null )
            {
              SecurityUtility.RunWithoutAccessDenied(
                ( Microsoft.SharePoint.SPSecurity.CodeToRunElevated ) 
                ( ( ) => {
                      // Open the lookup web
						SPSite currentSite = Microsoft.SharePoint.SPContext.Current.Site;						
						using ( SPWeb rootWeb = currentSite.OpenWeb(LookupWebId) )
                        {
                          m_dispFormUrl = rootWeb.Url + "/_layouts/listform.aspx?PageType=4&ListId=" + this.LookupList;
                        }
                } )
              ,
                ex => 
                {
                  m_dispFormUrl = "";
                }
              );

            }

            // It cannot render a displayForm
            if( string.IsNullOrEmpty( m_dispFormUrl ) )
              return "";

            // Else build lists
            StringBuilder sb = new StringBuilder();
            for( int i = 0; i < collection.Count; i++ )
            {
              if( i > 0 )
                sb.Append( "; " );

              // Each link is the display form URL plus the lookup item id, for example
              // ...&ID=5&RootFolder=*.
              string url = m_dispFormUrl + "&ID=" + collection[ i ].LookupId + "&RootFolder=*";

              sb.Append( "<a " );
              // Outside a dialog the link opens in a popup and refreshes the page. Inside a dialog
              // it is a plain link.
              if( !SPContext.Current.IsPopUI )
              {
                sb.Append( "onclick=\"OpenPopUpPage('" );
                sb.Append( url );
                sb.Append( "', RefreshPage); return false;\" " );
              }
              sb.Append( "href=\"" );
              sb.Append( url );
              sb.Append( "\">" );
              // Lookup text is HTML-encoded; the URL parts are not.
              sb.Append( SPHttpUtility.HtmlEncode( collection[ i ].LookupValue ) );
              sb.Append( "</a>" );
            }

            ret = sb.ToString();
          }
          catch
          {		  
			  // Exceptions are rare and should be treated as internal issues
            // This method is a quick fix of cross site lookups only.
			ret = "";
          }
        }
      }

      return ret;
    }
    private string m_dispFormUrl = null;

    /// <summary>
		/// Gets the field value as text from the base implementation.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private string GetFieldValueAsText_Internal( object value )
		{
			return base.GetFieldValueAsText( value );
		}

    /// <summary>
    /// Internal backup of SPDataSource
    /// </summary>
    private DataView _dataSource = null;
		private ProductInfo _productInfo = null;

		#endregion
  }
}
