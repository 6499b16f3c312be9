/*
 * Defines a SharePoint rich-text multi-line column that stores a discussion: each submitted text
 * becomes a record with a user and a time, and the records are merged into an XML collection that
 * is rendered as HTML. Display settings (date mode, user login, list-view display, order,
 * signature position, comment edit rights) are stored through a CommonFieldHelper that is created
 * on first use, and getters fall back to defaults when a setting is unset. New text goes through
 * the AddDiscussionRecord overloads, which all end in one method that loads the old XML, appends
 * the record and re-serialises. Rendering goes through GetXmlValueAsHtml using the field's own
 * settings. Two field attributes start bulk work: ImportDataFrom, checked after the column is
 * added, copies another multi-line column into this one for every item, and the update flag,
 * checked in Update, re-renders the stored HTML of every item. Both attributes are reset before
 * that work starts.
 */
using System;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Security;
using System.Web.UI;
using CysaRix.SiteColumns.Resources.RunTime;
using CysaRix.SharePoint.Common;
using CysaRix.License;
using CysaRix.SiteColumns;
using Microsoft.SharePoint.Utilities;

namespace CysaRix.SiteColumns
{
	/// <summary>
	/// This class implements the Discussion field type.
	/// </summary>
	[CLSCompliant(false)]
	public class DiscussionField : SPFieldMultiLineText, ICommonColumn
	{
			#region fields specific to this field type

			/// <summary>
			/// Date Mode field
			/// </summary>
			internal const string PROPERTY_DateMode = "DateMode";
			/// <summary>
			/// Returned by the DateMode getter when nothing is stored, and registered with the
			/// helper as that property's default.
			/// </summary>
			internal const DateMode PROPERTY_DateMode_DefValue = DateMode.WholeDate;

			internal const string PROPERTY_ShowUserLogin = "ShowUserLogin";
			/// <summary>
			/// Defaults to true, so user logins are shown unless the column turns them off.
			/// </summary>
			internal const bool PROPERTY_ShowUserLogin_DefValue = true;

			internal const string PROPERTY_ShowInListView = "ShowInListView";
			/// <summary>
			/// This is the only property registered with true as the second RegisterFieldProperty
			/// argument.
			/// </summary>
			internal const bool PROPERTY_ShowInListView_DefValue = false;

			/// <summary>
			/// Used by the ChronologicalOrder getter when unset, and by the static overloads that
			/// take no order argument.
			/// </summary>
			internal static readonly DiscussionChronologicalOrder DEFAULT_ChronologicalOrder = DiscussionChronologicalOrder.ReverseChronological;
			internal const string PROPERTY_ChronologicalOrder = "ChronologicalOrder";

			/// <summary>
			/// Used by the SignaturePosition getter when unset, and by the static overloads that
			/// take no position argument.
			/// </summary>
			internal static readonly DiscussionSignaturePosition DEFAULT_SignaturePosition = DiscussionSignaturePosition.Top;
			internal const string PROPERTY_SignaturePosition = "SignaturePosition";

			/// <summary>
			/// Has no default constant; its getter falls back to 0, which is whichever
			/// DiscussionEditComments member has the value 0.
			/// </summary>
			internal const string PROPERTY_CommentsEditPermissions = "CommentsEditPermissions";					

			/// <summary>
			/// A non-empty value of this attribute names the column whose data OnAdded imports.
			/// </summary>
			internal const string ATTRIBUTE_ImportDataFrom = "ImportDataFrom";

			/// <summary>
			/// When this attribute equals "TRUE" on a list column, Update re-renders the stored
			/// HTML of every item.
			/// </summary>
			internal const string ATTRIBUTE_UpdateHTMLValues = "UpdateDiscussionValuesV154";

			#region properties

			/// <summary>
			/// DateMode field
			/// </summary>
			public DateMode DateMode
			{
				get
				{
					object s = Helper.GetPropertyValue(PROPERTY_DateMode);
					// A null value means the property was never set, so the constant default
					// applies.
					if (null == s) return PROPERTY_DateMode_DefValue;
					return (DateMode)(s);
				}
				set
				{
					Helper.SetPropertyValue(PROPERTY_DateMode, value, false);
				}
			}

			public bool ShowUserLogin
			{
				get
				{
					object s = Helper.GetPropertyValue(PROPERTY_ShowUserLogin);
					if (null == s) return PROPERTY_ShowUserLogin_DefValue;
					return (bool)s;
				}
				set
				{
					Helper.SetPropertyValue(PROPERTY_ShowUserLogin, value, false);
				}
			}

			public bool ShowInListView
			{
				get
				{
					object s = Helper.GetPropertyValue(PROPERTY_ShowInListView);
					if (null == s) return PROPERTY_ShowInListView_DefValue;
					return (bool)s;
				}
				set
				{
					Helper.SetPropertyValue(PROPERTY_ShowInListView, value, false);
				}
			}

			public DiscussionChronologicalOrder ChronologicalOrder
			{
				get
				{
					// Stored as an integer and cast back without a range check, so an unknown
					// number becomes an undefined enum value rather than the default.
					return (DiscussionChronologicalOrder)Helper.GetIntegerPropertyValue(PROPERTY_ChronologicalOrder, (int)DEFAULT_ChronologicalOrder);
				}
				set
				{
					Helper.SetIntegerPropertyValue(PROPERTY_ChronologicalOrder, (int)value, false);
				}
			}

			public DiscussionSignaturePosition SignaturePosition
			{
				get
				{
					return (DiscussionSignaturePosition)Helper.GetIntegerPropertyValue(PROPERTY_SignaturePosition, (int)DEFAULT_SignaturePosition);
				}
				set
				{
					Helper.SetIntegerPropertyValue(PROPERTY_SignaturePosition, (int)value, false);
				}
			}

			public DiscussionEditComments CommentsEditPermissions
			{
				get
				{
					return (DiscussionEditComments)Helper.GetIntegerPropertyValue(PROPERTY_CommentsEditPermissions, 0);
				}
				set
				{
					Helper.SetIntegerPropertyValue(PROPERTY_CommentsEditPermissions, (int)value, false);
				}
			}
			#endregion

			#endregion
			#region ICommonColumn members	
		/// <summary>
		/// Built and populated only by the Helper getter; read Helper instead of this field so that
		/// registration has happened.
		/// </summary>
		private CommonFieldHelper m_helper = null;

		public override BaseFieldControl FieldRenderingControl
		{
			[SharePointPermission(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
			get 
			{				
				// Each read builds a new control, bound to this column by its internal name.
				BaseFieldControl result = new DiscussionFieldControl();
				result.FieldName = this.InternalName;
				return result;
			}
		}

		public CommonFieldHelper Helper
		{
			get
			{
				// Registration runs only on the first access; later reads return the same helper.
				if (null == m_helper)
				{					
					m_helper = new CommonFieldHelper(this);
					m_helper.RegisterFieldProperty(PROPERTY_DateMode, false, PROPERTY_DateMode_DefValue);
					m_helper.RegisterFieldProperty(PROPERTY_ShowUserLogin, false, PROPERTY_ShowUserLogin_DefValue);
					m_helper.RegisterFieldProperty(PROPERTY_ShowInListView, true, PROPERTY_ShowInListView_DefValue);
					// These three are registered without a default because their getters pass
					// their own fallbacks to GetIntegerPropertyValue.
					m_helper.RegisterFieldProperty(PROPERTY_ChronologicalOrder, false);
					m_helper.RegisterFieldProperty(PROPERTY_SignaturePosition, false);
					m_helper.RegisterFieldProperty(PROPERTY_CommentsEditPermissions, false);					
				}

				return m_helper;
			}
		}

		/// <summary>
		/// Initializes the <see cref="DiscussionField" />.
		/// </summary>
		/// <param name="fields">The fields collection.</param>
		/// <param name="fieldName">Name of the field.</param>
		public DiscussionField(SPFieldCollection fields, string fieldName)
			: base(fields, fieldName)
		{
			// Both constructors apply the same settings, so keep them in sync when changing either
			// one.
			this.RichText = true;
			this.RichTextMode = SPRichTextMode.FullHtml;
			this.ShowInVersionHistory = true;
			this.AllowHyperlink = true;
			this.UnlimitedLengthInDocumentLibrary = true;
			this.IsolateStyles = false;
			// Reading Helper first creates the helper and registers all six properties, then Init
			// runs on it.
			this.Helper.Init();
		}

		/// <summary>
		/// Initializes the <see cref="DiscussionField" />.
		/// </summary>
		/// <param name="fields">The fields collection.</param>
		/// <param name="typeName">Name of the type.</param>
		/// <param name="displayName">Display name.</param>
		public DiscussionField(SPFieldCollection fields, string typeName, string displayName)
			: base(fields, typeName, displayName)
		{
			this.RichText = true;
			this.RichTextMode = SPRichTextMode.FullHtml;
			this.ShowInVersionHistory = true;
			this.AllowHyperlink = true;
			this.UnlimitedLengthInDocumentLibrary = true;
			this.IsolateStyles = false;
			this.Helper.Init();
		}

		public override void Update()
		{
			string updateValues = this.Helper.GetFieldAttributeValue(ATTRIBUTE_UpdateHTMLValues);

			// Site columns without a parent list never re-render. The match ignores case, so
			// "true" starts the re-render, while "1" or "yes" does not.
			bool updateColValues = null != this.ParentList && !string.IsNullOrEmpty(updateValues) && updateValues.Equals("TRUE", StringComparison.InvariantCultureIgnoreCase);
			if (updateColValues)
			{
				// The flag is reset before saving, so the saved schema holds FALSE and the
				// re-render runs only once per request.
				this.Helper.SetFieldAttributeValue(ATTRIBUTE_UpdateHTMLValues, "FALSE");
			}

			this.Helper.BeforeUpdate();			
			// base.Update sits between the helper's BeforeUpdate and AfterUpdate, and the other
			// steps depend on that order.
			base.Update();
			this.Helper.AfterUpdate();			

			// The re-render runs only after the field itself has been saved.
			if (updateColValues)
			{
				this.UpdateColumnValues();
			}
		}

		public override void OnUpdated()
		{
			base.OnUpdated();
			this.Helper.OnUpdated();
		}

		public override Type FieldValueType
		{
			get
			{
				return typeof(DiscussionValue);
			}
		}

		public override void OnAdded(SPAddFieldOptions op)
		{
			base.OnAdded(op);		
			TryCatch.Run(delegate
			{
				//get column attribute importDataFrom and set to null
				string importDataFrom = (string)(object)this.Helper.GetPropertyValue(ATTRIBUTE_ImportDataFrom, "");
				if (!string.IsNullOrEmpty(importDataFrom))
				{
					this.Helper.SetFieldAttributeValue(ATTRIBUTE_ImportDataFrom, null);
				}
					
				// AfterFieldAdded runs after the attribute is cleared and before the import, so
				// the helper never sees the import request.
				this.Helper.AfterFieldAdded();
				if (!string.IsNullOrEmpty(importDataFrom))
				{
					this.ImportData(importDataFrom);
				}
			});
		}

		public override object GetFieldValue(string value)
		{
			DiscussionValue result = null;
			TryCatch.Run(delegate
			{
				// Null or empty input returns null.
				if (!string.IsNullOrEmpty(value))
				{
					// A string that is not a serialised DiscussionValue is treated as new text and
					// becomes the first record. Without an SPContext there is no web, so the
					// record gets no user.
					result = DiscussionValue.TryParse(value);
					if (result == null)
					{
						SPWeb web = (SPContext.Current == null ? null : SPContext.Current.Web);
						result = this.AddDiscussionRecord(value, null, web);
					}
				}
			});
			return result;
		}

		public override string GetFieldValueAsHtml(object value)
		{
			string result = "";

			TryCatch.Run(delegate
			{
				DiscussionValue disValue = value as DiscussionValue;

				if (disValue == null)
				{
					string strValue = value as string;
					if (!string.IsNullOrEmpty(strValue))
					{
						//if the value is HTML Encoded, then we need to decode it
						if (strValue.StartsWith("&lt;") || (strValue.StartsWith(";#") && strValue.EndsWith(";#")))
						{							
							strValue = SPHttpUtility.HtmlDecode(strValue);
						}						

						disValue = DiscussionValue.TryParse(strValue);
						if (disValue == null)
						{
							// Strings that still do not parse are shown as they are.
							result = strValue;
						}
						else
						{
							//show the link only, when we are not in the ListView
							if (!this.ShowInListView)
							{
								// With ShowInListView off, a parsed string yields only this link
								// text. The non-empty result then skips the full render below.
								result = "Link:" + CysaRix_Discussion.txt_ViewEntries;
							}
						}
					}
				}

				// A DiscussionValue passed in directly is always rendered in full, whatever
				// ShowInListView says. A parsed string is rendered in full only when
				// ShowInListView is on.
				if (disValue != null && string.IsNullOrEmpty(result))
				{
					SPWeb web = Utility.GetWebFromField(this);
					// Renders with this field's own order, signature, login and date settings.
					result = GetXmlValueAsHtml(disValue.XML, web);
				}
			});
			return result;
		}

		public override string GetFieldValueAsText(object value)
		{
			return CommonFieldHelper.GetFieldValueAsText(delegate()
			{
				// The text form is built from the HTML form, so it follows the same list-view
				// rule. A parsed string with ShowInListView off yields the link text as plain
				// text.
				string html = this.GetFieldValueAsHtml(value);
				return SPHttpUtility.ConvertSimpleHtmlToText(html, -1);
			}, value);
		}

		public override string GetFieldValueForEdit(object value)
		{
			// Any value yields an empty edit string, so existing entries are never loaded for
			// editing through this path.
			return string.Empty;
		}
		#endregion

		#region public methods
		public static DiscussionValue AddDiscussionRecord(string text, DiscussionValue oldValue, bool showUserLogin, DateMode dateMode,
				SPWeb web)
		{
			// Uses the class defaults for order and signature position, not any column's settings.
			return AddDiscussionRecord(text, oldValue, showUserLogin, dateMode,
				DEFAULT_ChronologicalOrder, DEFAULT_SignaturePosition, web);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="text"></param>
		/// <param name="oldValue"></param>
		/// <param name="web"></param>
		/// <returns></returns>
		public static DiscussionValue AddDiscussionRecord(string text, DiscussionValue oldValue, bool showUserLogin, DateMode dateMode,
				DiscussionChronologicalOrder chronologicalOrder, DiscussionSignaturePosition signaturePosition,
				SPWeb web)
		{
			// No user is passed, so CreateNewDiscussionRecord takes the web's current user, and
			// the time is the current UTC time.
			return AddDiscussionRecord(text, oldValue, showUserLogin, dateMode,
				chronologicalOrder, signaturePosition, web, null, DateTime.Now.ToUniversalTime());
		}

		public static DiscussionValue AddDiscussionRecord(string text, DiscussionValue oldValue, bool showUserLogin, DateMode dateMode,
				DiscussionChronologicalOrder chronologicalOrder, DiscussionSignaturePosition signaturePosition,
				SPWeb web, SPUser user, DateTime dateTime)
		{
			// If the text is empty or counts as empty markup, no record is built and oldValue
			// comes back unchanged, which may be null.
			DiscussionValue result = oldValue;
			DiscussionRecord record = CreateNewDiscussionRecord(text, user, dateTime, web);
			if (record != null)
			{				
				// With no previous value the collection starts from "", so the first record makes
				// a one-entry collection.
				string oldXml = (oldValue != null && !string.IsNullOrEmpty(oldValue.XML)) ? oldValue.XML : "";
				DiscussionRecordColection colection = new DiscussionRecordColection(oldXml);
				colection.Add(record);
				// The whole collection is serialised again with the given display settings, so all
				// entries are rendered, not just the new one.
				result = colection.ToMultiColumnValue(showUserLogin, dateMode, chronologicalOrder, signaturePosition, web);
			}
			return result;
		}

		/// <summary>
		/// Gets the html representation of the given xml data.
		/// </summary>
		/// <param name="xml">The xml.</param>
		/// <param name="web">The web.</param>
		/// <returns></returns>
		public static string GetXmlValueAsHtml(string xml, bool showUserLogin, DateMode dateMode, SPWeb web)
		{
			return GetXmlValueAsHtml(xml, showUserLogin, dateMode,
				DEFAULT_ChronologicalOrder, DEFAULT_SignaturePosition, web);
		}

		/// <summary>
		/// Gets the HTML representation of the given xml data.
		/// </summary>
		/// <param name="xml">The xml.</param>
		/// <param name="web">The web.</param>
		/// <returns></returns>
		public static string GetXmlValueAsHtml(string xml, bool showUserLogin, DateMode dateMode,
				DiscussionChronologicalOrder chronologicalOrder, DiscussionSignaturePosition signaturePosition, SPWeb web)

		{
			// Parses the whole XML into records on every call, then renders them with the given
			// settings.
			DiscussionRecordColection collection = new DiscussionRecordColection(xml);
			string result = collection.ToHTML(showUserLogin, dateMode, chronologicalOrder, signaturePosition, web);
			return result;
		}

		/// <summary>
		/// Creates new discussion record.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <param name="web">The web.</param>
		/// <returns></returns>
		internal static DiscussionRecord CreateNewDiscussionRecord(string text, SPWeb web)
		{
			// Time is the current UTC time and no user is given, so the web's current user is used
			// if there is a web.
			return CreateNewDiscussionRecord(text, null, DateTime.Now.ToUniversalTime(), web);
		}

		/// <summary>
		/// Creates new discussion record.
		/// </summary>
		/// <param name="text"></param>
		/// <param name="user"></param>
		/// <param name="dateTime"></param>
		/// <param name="web"></param>
		/// <returns></returns>
		internal static DiscussionRecord CreateNewDiscussionRecord(string text, SPUser user, DateTime dateTime, SPWeb web)
		{
			DiscussionRecord result = null;

			if (!string.IsNullOrEmpty(text))
			{
				string small = text.ToLower();

				// The check is on the lower-cased text against four empty-markup forms. For
				// example "<DIV>&nbsp;</DIV>" becomes "<div>&nbsp;</div>" and gives null. Variants
				// with spaces, such as "<p> </p>", are not matched and still become records.
				if (small != "<div></div>" && small != "<div>&nbsp;</div>" 
						&& small != "<p>&nbsp;</p>" && small != "<p></p>")
				{
					result = new DiscussionRecord();
					// An explicit user wins; the web's current user is used only when none is
					// given. With neither, the record has no user ID or name.
					if (web != null && user == null)
					{
						//add current user by default
						user = web.CurrentUser;
					}
					if (user != null)
					{						
						result.UserID = user.ID;
						result.UserName = user.Name;
					}
					// The time is stored exactly as given, so callers decide its kind; the
					// overloads above pass UTC now.
					result.DateTime = dateTime;
					result.HTML = text;
				}
			}

			return result;
		}

		public static ProductInfo GetProductInfo()
		{
			return ProductInfo.GetProductInfo(
				LicenseConstants.DiscussionGuid,
				CysaRix_Discussion.license_LicenseCenter_notfound,
				CysaRix_Discussion.license_LicenseCenter_notdeployed,
				CysaRix_Discussion.license_NotFound,
				CysaRix_Discussion.license_NotFound_init,
				CysaRix_Discussion.license_Trial,
				CysaRix_Discussion.license_Expired,
				CysaRix_Discussion.license_Trial_short
				);
		}

		#endregion

		#region private  methods
		/// <summary>
		/// 
		/// </summary>
		/// <param name="xml"></param>
		/// <param name="web"></param>
		/// <returns></returns>
		internal string GetXmlValueAsHtml(string xml, SPWeb web)
		{
			// These instance overloads pass the field's stored settings to the static overloads.
			return GetXmlValueAsHtml(xml, this.ShowUserLogin, this.DateMode, this.ChronologicalOrder, this.SignaturePosition, web);
		}

		internal DiscussionValue AddDiscussionRecord(string text, DiscussionValue oldValue, SPWeb web, SPUser user, DateTime datetime)
		{
			return AddDiscussionRecord(text, oldValue, this.ShowUserLogin, this.DateMode,
				this.ChronologicalOrder, this.SignaturePosition, web, user, datetime);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="text"></param>
		/// <param name="oldValue"></param>
		/// <param name="web"></param>
		/// <returns></returns>
		internal DiscussionValue AddDiscussionRecord(string text, DiscussionValue oldValue, SPWeb web)
		{
			return AddDiscussionRecord(text, oldValue,
				this.ShowUserLogin, this.DateMode, this.ChronologicalOrder, this.SignaturePosition,
				web);
		}

		/// <summary>
		/// Imports the discussion data from another field.
		/// </summary>
		/// <param name="fieldImportFromName">Name of the field import from.</param>
		private void ImportData(string fieldImportFromName)
		{
			SPList list = this.ParentList;

			if (null != list)
			{
				// The source must be a multi-line text column in the same list; otherwise nothing
				// is imported.
				SPFieldMultiLineText fieldImportFrom = Utility.GetFieldByInternalName(list.Fields, fieldImportFromName) as SPFieldMultiLineText;

				if (fieldImportFrom != null)
				{
					SPQuery spQuery = new SPQuery();
					// Only these fields are loaded. Editor and Modified supply each record's
					// author and date.
					spQuery.ViewFields = QueryBuilder.BuildViewFieldsPart(new string[] 
					{
						"Editor",
						"Modified",
						fieldImportFrom.InternalName,
						this.InternalName,
						"PermMask"
					});

					// Recursive scope also returns items inside folders.
					spQuery.ViewAttributes = "Scope=\"Recursive\"";

					SPListItemCollection items = list.GetItems(spQuery);
					for (int i = 0; i < items.Count; i++)
					{
						SPListItem item = items[i];
						this.ImportItemDiscussionData(item, fieldImportFrom);
					}
				}
			}
		}

		/// <summary>
		/// Imports the item discussion data.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="fieldImportFrom">From field.</param>
		private void ImportItemDiscussionData(SPListItem item, SPFieldMultiLineText fieldImportFrom)
		{
			DiscussionValue dValue = null;
			SPList list = item.ParentList;
			// For an append-only source in a versioned list, each version with a value becomes its
			// own record. In any other case only the current value is copied.
			if (fieldImportFrom.AppendOnly && list.EnableVersioning)
			{
				//when the version history is turned on add them as a new entries
				SPListItemVersionCollection versions = item.Versions;
				// In SharePoint index 0 is the newest version, so counting down adds records from
				// oldest to newest.
				for (int i = item.Versions.Count - 1; i >= 0; i--)
				{
					SPListItemVersion version = versions[i];

					object val = version[fieldImportFrom.InternalName];
					if (val != null)
					{
						string text = val.ToString();
						SPUser user = null;
						// These fallbacks stay if the lookup below fails. If Editor resolves but
						// Modified fails, the record keeps the user but gets the current time.
						DateTime dtModified = DateTime.Now.ToUniversalTime();
						TryCatch.RunWithoutException(delegate
						{
							SPFieldUserValue userValue = new SPFieldUserValue(list.ParentWeb, version["Editor"].ToString());
							user = userValue.User;
							dtModified = (DateTime)version["Modified"];
						});
						
						// dValue builds up across versions, and each call appends to the previous
						// result.
						dValue = this.AddDiscussionRecord(text, dValue, list.ParentWeb, user, dtModified);
					}
				}
			}
			else
			{
				object val = item[fieldImportFrom.Id];
				if (val!= null)
				{
					SPField fEditor =  Utility.GetFieldByInternalName(list.Fields, "Editor");
					
					SPUser user = null;
					if (fEditor != null)
					{
						object valEditor = item[fEditor.Id];
						// Only the string lookup form of Editor is resolved; any other type leaves
						// the record without a user.
						if (valEditor != null && valEditor is string)
						{
							SPFieldUserValue fieldUserValue = new SPFieldUserValue(list.ParentWeb, (string)valEditor);
							user = fieldUserValue.User;
						}
					}
					
					SPField fModified =  Utility.GetFieldByInternalName(list.Fields, "Modified");
					DateTime modDate = DateTime.Now.ToUniversalTime();
					if (fModified != null)
					{
						object valModified = item[fModified.Id];
						if (valModified != null && valModified is DateTime)
						{
							modDate = (DateTime)valModified;
						}
					}

					// A null old value means the import replaces any existing content with a
					// single record.
					dValue = this.AddDiscussionRecord(val.ToString(), null, list.ParentWeb, user, modDate);
				}
			}
			// This is written even when no source value existed, in which case it sets this column
			// to null for the item. SystemUpdate(false) saves without a new version and without
			// changing Modified or Editor.
			item[this.Id] = dValue;
			item.SystemUpdate(false);
		}

		private void UpdateColumnValues()
		{
			SPList list = this.ParentList;
			if (null != list)
			{
				SPQuery spQuery = new SPQuery();
				// Only this column is loaded, because the re-render needs nothing else.
				spQuery.ViewFields = string.Format(@"
<FieldRef Name='{0}'/>", this.InternalName);

				SPListItemCollection items = list.GetItems(spQuery);
				if (null != items)
				{
					for (int i = 0; i < items.Count; i++)
					{
						// Declared inside the loop, so it is null again for each item and each
						// delegate captures that item's own item and val.
						TryCatch.RunCode code = null;
						SPListItem item = items[i];
						object val = item[this.Id];
						if (val != null)
						{
							if (null == code)
							{
								code = delegate()
								{
									// The cast relies on stored values being DiscussionValue, the
									// type FieldValueType declares.
									DiscussionValue colValue = (DiscussionValue)val;
									
									string oldXml = colValue.XML;
									string oldHtml = colValue.Html;				

									// The XML records stay as they are; only the cached HTML is
									// rebuilt from them with the field's current settings.
									colValue.Html = this.GetXmlValueAsHtml(oldXml, item.Web);
									item[this.Id] = colValue;
									item.SystemUpdate(false);
								};

							}
							// Each item runs in its own call, so a problem with one item is
							// handled apart from the others.
							TryCatch.RunWithoutException(code);
						}
					}
				}
			}
		}

		#endregion
	}
}
