using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// Utility methods for field related procedures. 
    /// </summary>
    public static class FieldUtility
    {
        /// <summary>
        /// Field names built on SharePoint Portal
        /// </summary>
        public const string FIELDNAME_ID = "ID";
        /// <summary>
        /// Field names built on SharePoint Portal
        /// </summary>
        public const string FIELDNAME_Title = "Title";
        /// <summary>
        /// Field names built on SharePoint Portal
        /// </summary>
        public const string FIELDNAME_LinkTitleNoMenu = "LinkTitleNoMenu";
        /// <summary>
        /// Field names built on SharePoint Portal
        /// </summary>
        public const string FIELDNAME_LinkTitle = "LinkTitle";
        /// <summary>
        /// Field names built on SharePoint Portal
        /// </summary>
        public const string FIELDNAME_Attachments = "Attachments";
        /// <summary>
        /// Field name for SPListItem.Author
        /// </summary>
        public const string FIELDNAME_Author = "Author";
        /// <summary>
        /// Field name for SPListItem.Created
        /// </summary>
        public const string FIELDNAME_CreatedAt = "Created";
        /// <summary>
        /// Field name for SPListItem.Editor
        /// </summary>
        public const string FIELDNAME_Editor = "Editor";
        /// <summary>
        /// Field name for SPListItem.Modified
        /// </summary>
        public const string FIELDNAME_ModifiedAt = "Modified";
        /// <summary>
        /// Field name for SPListItem.ContentTypeId
        /// </summary>
        public const string FIELDNAME_ContentTypeId = "ContentTypeId";
        /// <summary>
        /// Field name for SPListItem.ContentTypeId
        /// </summary>
        public const string FIELDNAME_ContentTypeName = "ContentType";
        /// <summary>
        /// Field name defined on the system
        /// </summary>
        public const string FIELDNAME_Name = "Name";
        /// <summary>
        /// Field name for field linked to a filename.
        /// </summary>
        public const string FIELDNAME_LinkFilename = "LinkFilename";

        /// <summary>
        /// Field ID used to request for related field.
        /// </summary>
        public readonly static Guid FieldID_contentType = new Guid("{c042a256-787d-4a6f-8a8a-cf6ab767f12d}");

        /// <summary>
        /// Delegate that works on a given field.
        /// </summary>
        public delegate void FieldHandler(SPField field);

        /// <summary>
        /// Gets the related field to a given field.
        /// </summary>
        public static SPField GetRelatedField( SPField field )
        {
            // Returns null when RelatedField is empty or the field has no parent list, for example
            // a site column.
            SPField fieldRelated = null;
            SPList list = field.ParentList;
            if (!String.IsNullOrEmpty(field.RelatedField) && list != null)
            {
                fieldRelated = Utility.GetFieldByInternalName(list.Fields, field.RelatedField);
            }
            return fieldRelated;
        }

        /// <summary>
        /// Get a fields collection from a given field.
        /// </summary>
        /// <param name="field">Field to get the collection from.</param>
        /// <param name="request">Request information, to find in wich context the field is being created.</param>
        /// <returns>SPFieldCollection of the context of the field.</returns>
        public static SPFieldCollection GetFieldCollection(SPField field, HttpRequest request)
        {
            return GetFieldCollection(field, request, false);
        }


        /// <summary>
        /// Get a fields collection from a given field.
        /// </summary>
        /// <param name="request">Request information, to find in wich context the field is being created.</param>
        /// <param name="field">Field to get the collection from.</param>
        /// <param name="bAllowSiteColumns">true if we allow SiteColumn</param>
        /// <returns>SPFieldCollection of the context of the field.</returns>
        public static SPFieldCollection GetFieldCollection(SPField field, HttpRequest request, bool bAllowSiteColumns)
        {
            // Fallback order: the field's own list, then the context list, then the content type
            // taken from the request, then the web's available fields. Returns null when there is
            // no list and request is null.
            SPFieldCollection coll = null;
            if (field != null && field.ParentList != null)
            {
                coll = field.ParentList.Fields;
            }
            else
            {
                SPList list = Microsoft.SharePoint.SPContext.Current.List;
                if (list != null)
                {
                    coll = list.Fields;
                }
                else
                {
                    if (request != null)
                    {
                        SPContentType ctype = Utility.GetCurrentContentType(request);
                        if (ctype != null)
                        {
                            coll = ctype.Fields;
                        }
                        else
                        {
                            coll = GetWebSiteColumns(null);
                        }
                    }
                }
            }
            return coll;
        }
        /// <summary>
        /// Gets the field collection that is available on the web site.
        /// </summary>
        /// <param name="web">Web to query on available columns, pass null to use the context web.</param>
        /// <returns>SPFieldCollection with all available fields for the web</returns>
        public static SPFieldCollection GetWebSiteColumns(SPWeb web)
        {
            if (web == null)
            {
                web = Microsoft.SharePoint.SPContext.Current.Web;
            }
            // Returns null only when neither the argument nor the context supplies a web.
            return web == null ? null : web.AvailableFields;
        }
        /// <summary>
        /// Get the field internal name from a field control inside WebControls.
        /// </summary>
        /// <remarks>
        /// Usually we Microsoft's controls like FieldLabel or FieldValue, but there is no easy way
        /// to get the field internal name from these controls. If you are adding a control named
        /// "labelField" to a linked the FieldLabel, this method should work for you.
        /// </remarks>
        /// <param name="fieldControl">We are using the web control data to infer what is the column being rendered on this field.</param>
        /// <returns>String with column field's internal name.</returns>
        public static string GetFieldInternalName(BaseFieldControl fieldControl)
        {
            string value = "";
            if (fieldControl != null)
            {
                SPField field = fieldControl.Field;
                if (field != null)
                {
                    value = field.InternalName;
                }
            }
            return value;
        }

        #region Methods that work with pairs of Simple + Related fields.

        /// <summary>
        /// Deletes the related field.
        /// </summary>
        /// <param name="owner">The owner SPField that will get a related field.</param>
        public static void DeleteRelatedField(SPField owner)
        {
            SPField field = FieldUtility.GetRelatedField(owner);
            if (field != null)
            {
                // A hidden field is made visible and saved before Delete. The unhide and the
                // Delete stay in that order.
                if (field.Hidden)
                {
                    field.Hidden = false;
                    field.Update();
                }
                field.Delete();
            }
        }

        /// <summary>
        /// Adds the other field used to hold the text, doing multiple inserts property to mitigate 
        /// change any existing fields that are already on list and having no database problems.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="titleSuffix"></param>
        /// <param name="fieldType"></param>
        /// <returns></returns>
        public static SPField AddRelatedField(SPField owner, string titleSuffix, SPFieldType fieldType)
        {
            // The field is created only when none is linked yet. owner.RelatedField is changed
            // here, but owner.Update is not called, so the caller must save owner.
            SPField fieldRelated = FieldUtility.GetRelatedField(owner);

            // if we don't have a related text field, need to create it.
            if (fieldRelated == null)
            {
                // get the current field list collection
                SPList list = owner.ParentList;

                // add a new text field
                string newFieldName = list.Fields.Add(owner.Title + titleSuffix, fieldType, false);

                // get the newly created field
                fieldRelated = Utility.GetFieldByInternalName(list.Fields, newFieldName);

                // get related field and link them
                owner.RelatedField = fieldRelated.InternalName;
            }
            return fieldRelated;
        }

        #endregion

        #region Methods for traditional Evil Surrogates.

        /// <summary>
        /// Gets the custom related field.
        /// </summary>
        /// <param name="fieldOwner">The field owner.</param>
        /// <param name="list">The list.</param>
        /// <param name="attributeOwnerFieldName">Name of the attribute owner field.</param>
        /// <returns></returns>
        public static SPField GetCustomRelatedField(SPField fieldOwner, SPList list, string attributeOwnerFieldName)
        {
            SPField fieldChild = null;
            if (list != null)
            {
                fieldChild = GetCustomRelatedField(fieldOwner, list.Fields, attributeOwnerFieldName);
            }
            return fieldChild;
        }
        /// <summary>
        /// Gets the custom related field.
        /// </summary>
        /// <param name="fieldOwner">The field owner.</param>
        /// <param name="fields">The fields.</param>
        /// <param name="attributeOwnerFieldName">Name of the attribute owner field.</param>
        /// <returns></returns>
        public static SPField GetCustomRelatedField(SPField fieldOwner, SPFieldCollection fields, string attributeOwnerFieldName)
        {
            SPField fieldChild = null;
            // The first field whose attribute equals the owner's internal name wins. The
            // comparison is ordinal and case-sensitive.
            for (int iField = 0; iField < fields.Count; iField++)
            {
                SPField field = fields[iField];
                string valOwner = CommonFieldHelper.GetFieldAttributeValue(field, attributeOwnerFieldName);
                if (!string.IsNullOrEmpty(valOwner) && valOwner.Equals(fieldOwner.InternalName))
                {
                    fieldChild = field;
                    break;
                }
            }
            return fieldChild;
        }
        /// <summary>
        /// Adds the custom related field.
        /// </summary>
        /// <param name="fieldOwner">The field owner.</param>
        /// <param name="list">The list.</param>
        /// <param name="attributeOwnerFieldName">Name of the attribute owner field.</param>
        /// <param name="fieldType">Type of the field.</param>
        /// <param name="fieldNameSuffix">The field name suffix.</param>
        /// <param name="fnAddRelatedFieldAttributes">The fn add related field attributes.</param>
        /// <returns></returns>
        public static bool AddCustomRelatedField(SPField fieldOwner, SPList list, string attributeOwnerFieldName, SPFieldType fieldType, string fieldNameSuffix, FieldHandler fnAddRelatedFieldAttributes )
        {
            // Returns false when list is null or a child already exists. It returns true only when
            // a new field was added.
            bool newChildFieldCreated = false;
            // we will proceed only if list is not null
            if (list != null)
            {
                SPField fieldChild = GetCustomRelatedField(fieldOwner, list, attributeOwnerFieldName);
                if (fieldChild == null)
                {
                    string fieldName = list.Fields.Add(fieldOwner.Title + fieldNameSuffix, fieldType, false);
                    fieldChild = Utility.GetFieldByInternalName(list.Fields, fieldName);

                    // aggregate owner partner
                    CommonFieldHelper.SetFieldAttributeValue(fieldChild, attributeOwnerFieldName, fieldOwner.InternalName);

                    // The handler runs before the single Update, so its changes are saved together
                    // with the owner attribute.
                    if (fnAddRelatedFieldAttributes != null)
                    {
                        fnAddRelatedFieldAttributes(fieldChild);
                    }

                    fieldChild.Update();
                    newChildFieldCreated = true;
                }
            }
            return newChildFieldCreated;
        }
        /// <summary>
        /// Deletes the custom related field.
        /// </summary>
        /// <param name="fieldOwner">The field owner.</param>
        /// <param name="list">The list.</param>
        /// <param name="attributeOwnerFieldName">Name of the attribute owner field.</param>
        public static void DeleteCustomRelatedField(SPField fieldOwner, SPList list, string attributeOwnerFieldName)
        {
            SPField fieldChild = FieldUtility.GetCustomRelatedField(fieldOwner, list, attributeOwnerFieldName);
            if (fieldChild != null)
            {
                if (fieldChild.Hidden)
                {
                    fieldChild.Hidden = false;
                    // A calculated field gets its formula replaced in the same Update that unhides
                    // it, before Delete.
                    if (fieldChild is SPFieldCalculated)
                        ((SPFieldCalculated)fieldChild).Formula = "=1";
                    fieldChild.Update();
                }
                fieldChild.Delete();
            }
        }

        /// <summary>
        /// Gets the parent field.
        /// </summary>
        /// <remarks>
        /// A field whose RelatedField is the internal name of the child field.
        /// </remarks>
        /// <param name="fieldChild">The field child.</param>
        /// <returns></returns>
        public static SPField GetParentField(SPField fieldChild)
        {
            SPField fieldFoundToBeParent = null;
            if (fieldChild != null && fieldChild.ParentList != null)
            {
                // get the current field list collection
                SPFieldCollection fields = fieldChild.ParentList.Fields;
                // Any exception during enumeration is swallowed. The result is then null, or the
                // parent found before the failure.
                try
                {
                    foreach (SPField field in fields)
                    {
                        // if this field points to our field as related, we've found it!
                        if (field != null && fieldChild.InternalName.Equals(field.RelatedField))
                        {
                            fieldFoundToBeParent = field;
                            break;
                        }
                    }
                }
                catch
                {
                }
            }
            return fieldFoundToBeParent;
        }

        #endregion

        #region Utility Methods

        /// <summary>
        /// Gets the field display name used on interface to show the current user. 
        /// </summary>
        /// <param name="field">The field to get name from..</param>
        /// <returns></returns>
        public static string GetFieldDisplayNameForUser(this SPField field)
        {
            string fieldDisplayName = field.Title;
            // Example: Title "Budget" with AuthoringInfo "(Finance)" gives "Budget (Finance)".
            // With empty AuthoringInfo the title is returned alone.
            if (!string.IsNullOrEmpty(field.AuthoringInfo))
                fieldDisplayName += " " + field.AuthoringInfo;
            return fieldDisplayName;
        }
        /// <summary>
        /// Gets the result of a CAML serialization inside HTML.
        /// </summary>
        /// <param name="value">The value returned by a field.RawValue</param>
        /// <param name="key">Key defined on the concrete implementation of the JSON CAML serilization object.</param>
        /// <returns></returns>
        public static string GetValueFromCAMLHTML(object value, string key)
        {
            string result;
            GetValueFromCAMLHTML(value, key, out result);
            return result;
        }

        /// <summary>
        /// Tries to parse JSON CAML data for a string
        /// </summary>
        /// <param name="value">The value returned by a field.RawValue.</param>
        /// <param name="key">Key defined on the concrete implementation of the JSON CAML serilization object.</param>
        /// <param name="result">If the the method succeeds, this will hold valid data when method returns true.</param>
        /// <returns>Returns true if the parse can be done on the current field information.</returns>
        public static bool GetValueFromCAMLHTML(object value, string key, out string result)
        {
            string camlData;
            string camlHtml;
            bool valid = GetValueFromCAMLHTML( value, key, out camlData, out camlHtml );
            result = camlData;
            return valid;
        }

        /// <summary>
        /// Gets the value from JSON CAML when data is serialized on HTML CAML, SPSite.IO_URL or other contents
        /// that come aggregated with JSON CAML content, out of the box or custom.
        /// </summary>
        /// <remarks>
        /// This method handle both CAML and HTML, returning the HTML content that can be combined with CAML 
        /// serialized (Raw value from fields with custom rendering).
        /// </remarks>
        /// <param name="value"></param>
        /// <param name="key"></param>
        /// <param name="camlData"></param>
        /// <param name="camlHtml"></param>
        /// <returns></returns>
        public static bool GetValueFromCAMLHTML(object value, string key, out string camlData, out string camlHtml)
        {
            bool valid = false;
            camlData = "";
            camlHtml = "";

            // do a range check if has a valid value
            string camlDataAndHtml = value as string;
            if (!string.IsNullOrEmpty(camlDataAndHtml))
            {
                // Example: key "id" and value "<span style='display:none'>id=42</span><b>x</b>"
                // give camlData "42" and camlHtml "<b>x</b>". The prefix match is case-sensitive
                // and must be at the very start.
                string htmlPrefix = String.Format("<span style='display:none'>{0}=", key);
                string htmlPostfix = "</span>";

                if (camlDataAndHtml.StartsWith(htmlPrefix))
                {
                    int postfixPos = camlDataAndHtml.IndexOf(htmlPostfix);

                    // The first "</span>" must not begin inside the prefix. Without a usable
                    // postfix, camlData stays "" but the method still returns true because the
                    // prefix matched.
                    if (htmlPrefix.Length <= postfixPos)
                    {
                        // get inside the html prefix	                    
                        camlData = camlDataAndHtml.Substring(htmlPrefix.Length, (postfixPos - htmlPrefix.Length));

                        // get a substring of the string only if there is any contents left after caml data 
                        // and the postfix of the HTML element
                        if ((postfixPos + htmlPostfix.Length) < camlDataAndHtml.Length)
                        {
                            // camlHtml is set only when text follows the postfix. Otherwise it
                            // stays "".
                            camlHtml = camlDataAndHtml.Substring(postfixPos + htmlPostfix.Length);
                        }
                    }
                    valid = true;
                }
            }
            return valid;
        }
        /// <summary>
        /// Sorts the fields according to the collection and extra context data.
        /// </summary>
        /// <param name="fields"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static System.Collections.ArrayList SortFields(SPFieldCollection fields, HttpContext context)
        {
            ArrayList sortedFields = null;
            SPWeb web = SPControl.GetContextWeb( context );
            // The sort order follows the context web's locale.
            sortedFields = UnsecuredLayoutsPageBase.SortFields(fields, web.Locale);
            return sortedFields;
        }

        /// <summary>
        /// Checks the field name passed to know if field is used as title field for SharePoint.
        /// </summary>
        /// <param name="fieldName">InternalName to check</param>
        /// <returns></returns>
        public static bool IsTitleField(string fieldName)
        {
            // Case-insensitive match on any of the three title names. A null fieldName throws.
            return 
                fieldName.Equals(FIELDNAME_Title, StringComparison.InvariantCultureIgnoreCase) ||
                fieldName.Equals(FIELDNAME_LinkTitle, StringComparison.InvariantCultureIgnoreCase) ||
                fieldName.Equals(FIELDNAME_LinkTitleNoMenu, StringComparison.InvariantCultureIgnoreCase);
        }

        #endregion

        #region Advanced Formatted Fields

        /// <summary>
        /// Determines whether [has percentage format] [the specified field].
        /// </summary>
        /// <param name="field">The field.</param>
        /// <returns>
        /// 	<c>true</c> if [has percentage format] [the specified field]; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasPercentageFormat( SPField field )
        {
            bool usePercentageFormat = false;

            // Field types other than number and calculated always give false.
            if (field is SPFieldNumber)
            {
                usePercentageFormat = ((SPFieldNumber)field).ShowAsPercentage;
            }
            else if (field is SPFieldCalculated)
            {
                usePercentageFormat = ((SPFieldCalculated)field).ShowAsPercentage;
            }

            return usePercentageFormat;
        }
        #endregion
    }
}
