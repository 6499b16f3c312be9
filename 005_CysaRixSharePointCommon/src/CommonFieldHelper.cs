using System;
using System.Collections.Generic;
using System.Globalization;
using System.Collections.Specialized;
using System.Web;
using Microsoft.SharePoint;
using System.Xml;
using System.Diagnostics.CodeAnalysis;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// Helper class for fields deriving from SPField, that allows to support
    /// additional features frequently used in SharePoint solutions.
    /// </summary>
    /// <example>
    /// <FieldRef ID="{e17c3c1a-e939-4b33-942c-9b4da24ad869}" DisplayName="Title"
    ///              Name="Title" ShowInDisplayForm="TRUE" ShowInEditForm="TRUE"
    /// CommonEnumField="ABTaskStatus" CommonEnumField_Custom="ABTaskActStatus">
    /// <CHOICES>
    ///	    <CHOICE>Accepted</CHOICE>
    ///	    <CHOICE>Received</CHOICE>
    ///	    <CHOICE>In Progress</CHOICE>
    ///	    <CHOICE>On Hold</CHOICE>
    ///	    <CHOICE>Completed</CHOICE>
    ///	    <CHOICE>Rejected</CHOICE>
    ///	    <CHOICE>Deferred</CHOICE>
    /// </CHOICES>
    /// <Validation Message="Message text">formula</Validation>
    /// </FieldRef>
    /// </example>
    public class CommonFieldHelper
    {
        public delegate string GetFieldValueAsTextDelegate();
        /// <summary>
        /// This method should be used by developement for implementing GetFieldValueAsText in case that application developer wants to write his own implementation.
        /// This way the field values are not truncated when deployed using APX file, or not deployed by default, in those case when columns are added using AddFieldAsXml by SharePoint.
        /// </summary>
        /// <param name="dlg">This is delegate of the method of this column that is overriding GetFieldValueAsText</param>
        /// <param name="value">The value of the field you're implement</param>
        /// <returns>Returns the value of the field from XML if the SharePoint is using SavedToTemplate library. Otherwise returns value calculated by calling passed delegate.</returns>
        public static string GetFieldValueAsText(GetFieldValueAsTextDelegate dlg, object value)
        {
            string result = null;
            // While a list is being saved as a template the delegate is skipped and the raw
            // value's own text is returned, so a null value yields null rather than calling the
            // column's own formatting.
            if (InSavedToTemplateState)
            {
                //Do not use dlg.Invoke call!
                if (value != null)
                    result = value.ToString();
            }
            else
            {
                result = dlg.Invoke();
            }
            return result;
        }

        /// <summary>
        /// True only during an ASP.NET request whose path contains the save-as-template page,
        /// compared in lower case; outside a web request, such as in a timer job or console, this
        /// is always false.
        /// </summary>
        public static bool InSavedToTemplateState
        {
            get
            {
                //1. For a field with custom formatting ( selecting a field within lists )
                //http://{...}/_layouts/AddCustomCol.aspx?ListId={...}&XmlDefinition=%3CField%20DisplayName%3D%22From%201%22%20Format%3D%22DateOnly%22%20Type%3D%22DateTime%22%20ID%3D%22%7B151ae578-cd5e-4820-8cce-d002acbc4c0b%7D%22%20Name%3D%22dt1%22%2F%3E&FieldName=dt1
                //2. Save list to template and create new list from saved template.
                //http://{...}/_layouts/savetmpl.aspx?List=%7Bba2ee1c8-abbf-4e7e-8d72-e30445ecde5d%7D
                return HttpContext.Current != null &&
                       HttpContext.Current.Request != null &&
                       HttpContext.Current.Request.Url.AbsolutePath.ToLower().Contains("/_layouts/savetmpl.aspx");
            }
        }

        // Static property stack shared across all instances of provided SPField on current context.
        // Used for special cases like when just added. Since we do not have instance of the field,
        // instance of this class remain same. For multiple new fields with properties we still would
        // need to clean up after. Will be good to avoid this step on all fronts.
        private static Dictionary<int, Dictionary<string, object>>
                staticPropertyList = new Dictionary<int, Dictionary<string, object>>();

        // Guards all static caches below, since requests may run concurrently.
        private static readonly object staticLock = new object();

        // Same as staticPropertyList, but for attributes that are added into XML object.
        // Mainly used for new fields
        private static Dictionary<int, Dictionary<string, object>>
                staticFieldAttributeList = new Dictionary<int, Dictionary<string, object>>();

        // Same as staticPropertyList, but for choices that are added into XML object.
        // Mainly used for new fields
        private static Dictionary<int, StringCollection>
                staticFieldChoices = new Dictionary<int, StringCollection>();

        /// <summary>
        /// Holds one formula and message pair per context; a later call in the same context
        /// replaces the earlier pair rather than adding to it.
        /// </summary>
        private static Dictionary<int, KeyValuePair<string, string>>
                staticFieldValidations = new Dictionary<int, KeyValuePair<string, string>>();

        private class FieldProperty
        {
            public FieldProperty(string propertyName, EAttributeDuplicationType duplicationType)
                : this(propertyName, null, duplicationType) { }
            public FieldProperty(string propertyName, object defaultValue, EAttributeDuplicationType duplicationType)
            {
                Name = propertyName;
                DefaultValue = defaultValue;
                DuplicationType = duplicationType;
            }

            public string Name { get; set; }
            public object DefaultValue { get; set; }
            public EAttributeDuplicationType DuplicationType { get; set; }
        }

        /// <summary>
        /// None keeps a property only in the custom property collection; OnDemand also copies it to
        /// a schema attribute once the field belongs to a list; Always copies it whenever
        /// properties are copied to attributes.
        /// </summary>
        private enum EAttributeDuplicationType
        {
            None,
            OnDemand,
            Always
        }

        private SPField _field = null;
        // Temporary flag that is set when Field is getting updated on adding operations and etc.
        // It is used to avoid call loop.
        private bool _fieldUpdating = false;

        // Field properties
        // Those property values are preserved in case if field is modified to keep compatibility with
        // old fields (where db pathinfo is on e.g.) - we do not want to get it reset on user by chance.
        // Name: Property name in custom property collection in the field
        // Value: We will return that property if custom property is not defined
        private Dictionary<string, object> _properties = null;
        /// <summary>
        /// Registration order is the order in which properties are read in Init and written in
        /// BeforeUpdate and in the attribute copy; registering one name twice makes it processed
        /// twice.
        /// </summary>
        private List<FieldProperty> _fieldCustomPropertyNames = null;

        public CommonFieldHelper(SPField field)
        {
            _field = field;
            _fieldCustomPropertyNames = new List<FieldProperty>();
        }

        /// <summary>
        /// SPField instance that is being worked on.
        /// </summary>
        public SPField Field { get { return _field; } }

        /// <summary>
        /// ID of the context (SPContext instance).
        /// Allows us to have correct staticPropertyList behavior across different contexts.
        /// </summary>
        public int ContextId
        {
            // Keys all the static caches; with no SPContext every caller shares key 0, so fields
            // being added outside a request context share one cache entry until AfterUpdate clears
            // it.
            get
            {
                var context = SPContext.Current;
                if (context != null)
                    return context.GetHashCode();
                return 0;
            }
        }

        public Dictionary<string, object> Properties
        {
            get
            {
                if (_properties == null)
                    _properties = new Dictionary<string, object>();
                return _properties;
            }
        }

        /// <summary>
        /// Reloads the local property values from the field; a property that cannot be read is
        /// stored as null, so GetPropertyValue then falls back to its default.
        /// </summary>
        public void Init()
        {
            foreach (var fieldPropName in _fieldCustomPropertyNames)
            {
                string propertyName = fieldPropName.Name;
                object val = null;
                TryCatch.RunWithoutException(delegate
                {
                    val = Field.GetCustomProperty(propertyName);
                });
                Properties[propertyName] = val;
            }

        }

        /// <summary>
        /// Must run before SPField.Update: it pushes local values into custom properties and merges
        /// the cached attributes, choices and validation into SchemaXml so they are saved by that
        /// update.
        /// </summary>
        public void BeforeUpdate()
        {
            // Synchronize local field property list with SPField custom properties.
            TryCatch.Run(delegate
            {
                foreach (var fieldCustomPropertyNames in _fieldCustomPropertyNames)
                {
                    string propertyName = fieldCustomPropertyNames.Name;
                    object propertyValue = GetPropertyValue(propertyName);
                    // Null values are skipped, so a property cannot be cleared through this path;
                    // the previous custom property value stays.
                    if (propertyValue != null)
                        Field.SetCustomProperty(propertyName, propertyValue);
                }

                ConfigureSchemaXml();
            });
            // Reset even if the synchronization fails, since TryCatch.Run keeps the exception from
            // reaching this line.
            _fieldUpdating = false;
        }

        public void OnUpdated()
        {
            // The flag stops re-entry when copying attributes triggers another update of this same
            // helper, which would otherwise loop.
            if (!_fieldUpdating && Field.ParentList != null)
            {
                bool oldFlag = _fieldUpdating;
                _fieldUpdating = true;
                CopyFieldPropertiesToAttributes(Field);

                // oldFlag is always false inside this branch, so the flag is always cleared after
                // the copy.
                if (!oldFlag)
                    _fieldUpdating = false;
            }
        }

        public void AfterUpdate()
        {
            // Clears the caches for this context only after the update, so values cached while the
            // field was new are applied once and not carried into the next field added in the same
            // context.
            _fieldUpdating = false;
            TryCatch.Run(delegate
            {
                int contextId = ContextId;
                lock (staticLock)
                {
                    if (staticPropertyList.ContainsKey(contextId))
                        staticPropertyList.Remove(contextId);

                    if (staticFieldAttributeList.ContainsKey(contextId))
                        staticFieldAttributeList.Remove(contextId);

                    if (staticFieldChoices.ContainsKey(contextId))
                        staticFieldChoices.Remove(contextId);

                    if (staticFieldValidations.ContainsKey(contextId))
                        staticFieldValidations.Remove(contextId);
                }

                // Reloads properties so later reads see the stored values rather than the cleared
                // cache.
                Init();
            });
        }

        public void AfterFieldAdded()
        {
            TryCatch.Run(delegate
            {
                // Saves the field once it has an ID so BeforeUpdate can apply the values cached
                // while it was still new.
                Field.Update();
            });
        }

        [Obsolete("Use RegisterFieldProperty() instead.")]
        public void RegisterFieldCustomProperty(string propertyName)
        {
            RegisterFieldCustomProperty(propertyName, null);
        }

        [Obsolete("Use RegisterFieldProperty() instead.")]
        public void RegisterFieldCustomProperty(string propertyName, object defaultValue)
        {
            // The old API always copies the property to an attribute, even before the field is in
            // a list.
            var helperInfo = new FieldProperty(propertyName, defaultValue, EAttributeDuplicationType.Always);
            _fieldCustomPropertyNames.Add(helperInfo);
        }

        public void RegisterFieldProperty(string propertyName, bool addToAttribute, object defaultValue)
        {
            var duplicationType =
                addToAttribute ? EAttributeDuplicationType.OnDemand : EAttributeDuplicationType.None;
            var helperInfo = new FieldProperty(propertyName, defaultValue, duplicationType);
            _fieldCustomPropertyNames.Add(helperInfo);
        }



        public void RegisterFieldProperty(string propertyName)
        {
            RegisterFieldProperty(propertyName, false);
        }

        public void RegisterFieldProperty(string propertyName, bool addToAttribute)
        {
            RegisterFieldProperty(propertyName, addToAttribute, null);
        }

        public object GetPropertyValue(string propertyName)
        {
            object result = null;
            // Once a cache for new fields exists in this context, reads use only that cache, so
            // values stored in the instance dictionary are not seen until AfterUpdate removes it.
            lock (staticLock)
            {
                var propertyCollection =
                    (staticPropertyList.ContainsKey(ContextId)) ? staticPropertyList[ContextId] : Properties;
                if (propertyCollection != null && propertyCollection.ContainsKey(propertyName))
                    result = propertyCollection[propertyName];
            }
            return result;
        }

        public object GetPropertyValue(string propertyName, object defaultValue)
        {
            var result = GetPropertyValue(propertyName);
            if (result == null)
                result = defaultValue;
            return result;
        }

        public void SetPropertyValue(string propertyName, object propertyValue)
        {
            // Writes go to the shared cache only when that cache already exists; the first write
            // for a new field must pass newField as true.
            bool isNew;
            lock (staticLock)
                isNew = staticPropertyList.ContainsKey(ContextId);
            SetPropertyValue(propertyName, propertyValue, isNew);
        }

        public void SetPropertyValue(string propertyName, object propertyValue, bool newField)
        {
            if (newField)
            {
                lock (staticLock)
                {
                    if (!staticPropertyList.ContainsKey(ContextId))
                        staticPropertyList.Add(ContextId, new Dictionary<string, object>());

                    staticPropertyList[ContextId][propertyName] = propertyValue;
                }
            }
            else
                Properties[propertyName] = propertyValue;
        }

        public void SetFieldAttributeValue(string attrName, object attrValue)
        {
            // A field without an ID cannot rewrite its SchemaXml yet, so the value is cached and
            // applied later by ConfigureSchemaXml.
            if (GetIsFieldInitialized())
            {
                // Keep in mind that this code might failt with big lists that have so many
                // custom fields, that SharePoint fails to serialize the fields.
                var xmlField = GetXmlField();
                SetFieldAttributeValue(xmlField, attrName, attrValue);
                UpdateXMLSchema(xmlField);
            }
            else
            {
                // Keyed by context only, so two new fields in the same context share one attribute
                // set.
                lock (staticLock)
                {
                    if (!staticFieldAttributeList.ContainsKey(ContextId))
                        staticFieldAttributeList.Add(ContextId, new Dictionary<string, object>());

                    staticFieldAttributeList[ContextId][attrName] = attrValue;
                }
            }
        }

        public static void SetFieldAttributeValue(SPField field, string attrName, object attrValue)
        {
            var xmlField = GetXmlField(field);
            SetFieldAttributeValue(xmlField, attrName, attrValue);
            UpdateXMLSchema(field, xmlField);
        }

        public static string GetFieldAttributeValue(SPField field, string attrName)
        {
            var xmlField = GetXmlField(field);
            return GetFieldAttributeValue(xmlField, attrName);
        }

        public string GetFieldAttributeValue(string attrName)
        {
            // An attribute that is absent returns an empty string, never null.
            string result = "";
            if (GetIsFieldInitialized())
            {
                result = GetFieldAttributeValue(Field, attrName);
            }
            else
            {
                lock (staticLock)
                {
                    object attrValue;
                    if (staticFieldAttributeList.ContainsKey(ContextId) &&
                        staticFieldAttributeList[ContextId].TryGetValue(attrName, out attrValue) && attrValue != null)
                        result = ToFieldAttributeValue(attrValue);
                }
            }
            return result;
        }

        /// <summary>
        /// The collection is stored by reference for new fields, so changing it after this call
        /// changes what is later written.
        /// </summary>
        public void SetFieldChoicesValue(StringCollection choices)
        {
            if (GetIsFieldInitialized())
            {
                var xmlField = GetXmlField();
                SetFieldChoicesValue(xmlField, choices);
                UpdateXMLSchema(xmlField);
            }
            else
            {
                lock (staticLock)
                {
                    if (!staticFieldChoices.ContainsKey(ContextId))
                        staticFieldChoices.Add(ContextId, choices);
                    else
                        staticFieldChoices[ContextId] = choices;
                }
            }
        }

        public void SetFieldValidationValue(string formula, string message)
        {
            XmlNode xmlField = null;
            if (GetIsFieldInitialized())
            {
                xmlField = GetXmlField();
                SetFieldValidationValue(xmlField, formula, message);
                UpdateXMLSchema(xmlField);
            }
            else
            {
                var choice = new KeyValuePair<string, string>(formula, message);
                lock (staticLock)
                {
                    if (!staticFieldValidations.ContainsKey(ContextId))
                        staticFieldValidations.Add(ContextId, choice);
                    else
                        staticFieldValidations[ContextId] = choice;
                }
            }
        }

        public int GetIntegerPropertyValue(string propertyName, int defValue)
        {
            // The stored value must be a string or null; any other type makes this cast throw.
            var value = (string)GetPropertyValue(propertyName);
            var enumField = ConvertUtility.ConvertStringToInteger(value, defValue);
            return enumField;
        }

        public void SetIntegerPropertyValue(string propertyName, int value, bool newField)
        {
            SetPropertyValue(propertyName, ConvertUtility.ConvertIntegerToString(value), newField);
        }

        private XmlNode GetXmlField()
        {
            return GetXmlField(_field);
        }

        /// <summary>
        /// Each call parses a fresh document, so edits to the node have no effect until written
        /// back through UpdateXMLSchema.
        /// </summary>
        private static XmlNode GetXmlField(SPField field)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(field.SchemaXml);
            var xmlField = xmlDoc.FirstChild;
            return xmlField;
        }

        /// <summary>
        /// Order matters: cached attributes, then choices, then validation, then property copying,
        /// so registered properties overwrite cached attributes with the same name.
        /// </summary>
        private void ConfigureSchemaXml()
        {
            var xmlField = GetXmlField();
            lock (staticLock)
            {
                //  Apply cached attributes
                if (staticFieldAttributeList.ContainsKey(ContextId))
                {
                    var attributes = staticFieldAttributeList[ContextId];
                    foreach (var entry in attributes)
                    {
                        string attrName = entry.Key;
                        object attrValue = entry.Value;
                        SetFieldAttributeValue(xmlField, attrName, attrValue);
                    }
                }

                //  Apply cached choices
                if (staticFieldChoices.ContainsKey(ContextId))
                {
                    var choices = staticFieldChoices[ContextId];
                    SetFieldChoicesValue(xmlField, choices);
                }

                //  Apply cached validation formulas and messages
                if (staticFieldValidations.ContainsKey(ContextId))
                {
                    KeyValuePair<string, string> validation = staticFieldValidations[ContextId];
                    SetFieldValidationValue(xmlField, validation.Key, validation.Value);
                }
            }

            //  Copy properties to attributes, because attributes are only currently supported way
            //  through APX deployment XML.
            if (Field.ParentList != null)
                CopyFieldPropertiesToAttributes(Field, xmlField);
            else
                RemoveFieldPropertyAttributes(Field, xmlField);

            UpdateXMLSchema(xmlField);
        }

        private static void CopyFieldPropertiesToAttributes(SPField fieldHost)
        {
            var fieldList = fieldHost.ParentList;
            if (fieldList == null)
                return;

            var xmlField = GetXmlField(fieldHost);

            bool bUpdate = false;
            var web = fieldList.ParentWeb;
            var site = web.Site;
            // A fresh SPWeb is opened and disposed here so the list and field loaded from it can
            // be changed without affecting the objects the caller holds.
            using (var targetWeb = site.OpenWeb(web.ID))
            {
                // Re-load list and field from SPWeb instance so we could
                // safely close it afterwards leaving originally passed list
                // to stay totally untouched. Copying properties does touch list.
                var list = targetWeb.Lists[fieldList.ID];
                var field = list.Fields[fieldHost.Id];
                var column = field as ICommonColumn;
                if (column != null)
                    bUpdate = column.Helper.CopyFieldPropertiesToAttributes(fieldHost, xmlField);
            }

            if (bUpdate)
                UpdateXMLSchema(fieldHost, xmlField);
        }

        private bool CopyFieldPropertiesToAttributes(SPField field, XmlNode xmlField)
        {
            bool result = false;

            bool bIsFieldInit = field.ParentList != null;
            foreach (var fieldCustInfo in _fieldCustomPropertyNames)
            {
                if ((fieldCustInfo.DuplicationType == EAttributeDuplicationType.Always) ||
                    (bIsFieldInit && fieldCustInfo.DuplicationType == EAttributeDuplicationType.OnDemand))
                {
                    var name = fieldCustInfo.Name;
                    var value = GetPropertyValue(name);
                    if (value == null)
                        value = fieldCustInfo.DefaultValue;
                    SetFieldAttributeValue(xmlField, name, value);
                }

                // True whenever any property is registered, even if none were copied, so the
                // schema is still rewritten.
                result = true;
            }

            return result;
        }

        private bool RemoveFieldPropertyAttributes(SPField field, XmlNode xmlField)
        {
            bool result = false;

            foreach (var customName in _fieldCustomPropertyNames)
            {
                if (customName.DuplicationType == EAttributeDuplicationType.None ||
                    customName.DuplicationType == EAttributeDuplicationType.OnDemand)
                {
                    var name = customName.Name;
                    // Passing null removes the attribute when present.
                    SetFieldAttributeValue(xmlField, name, null);
                }

                result = true;
            }

            return result;
        }

        public bool GetIsFieldInitialized()
        {
            return GetIsFieldInitialized(_field);
        }

        private static bool GetIsFieldInitialized(SPField field)
        {
            bool result = false;
            try
            {
                Guid fieldId = field.Id;
                Guid emptyId = Guid.Empty;
                // Guid.Empty or an exception reading Id both mean the field is not yet created, so
                // changes must be cached.
                result = !emptyId.Equals(fieldId);
            }
            catch
            {
                // Do nothing, in fact we return false anyway
            }
            return result;
        }

        private bool UpdateXMLSchema(XmlNode xmlField)
        {
            return UpdateXMLSchema(_field, xmlField);
        }

        private static bool UpdateXMLSchema(SPField field, XmlNode xmlField)
        {
            bool result = false;
            if (GetIsFieldInitialized(field))
            {
                // Writes the whole document, so the node passed in must come from GetXmlField for
                // this same field.
                field.SchemaXml = xmlField.OwnerDocument.OuterXml;
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Gets value of attribute for passed xmlNode.
        /// </summary>
        /// <param name="xmlField">
        /// Node that we are operating on. For fields, it will
        /// be xml node of field whose properties we read and/or set.
        /// However, this method is generic, so you can read and set attributes of any provided node.
        /// </param>
        /// <param name="attrName">Name of the attribute</param>
        /// <returns>Value of the attribute of specified xmlNode</returns>
        private static string GetFieldAttributeValue(XmlNode xmlField, string attrName)
        {
            string result = "";
            var attr = xmlField.Attributes[attrName];
            if (attr != null)
                result = attr.Value;
            return result;
        }

        /// <summary>
        /// Sets value for attribute in an xmlField.
        /// </summary>
        /// <param name="xmlField">
        /// Node that we are operating on. For fields, it will
        /// be xml node of field whose properties we read and/or set.
        /// However, this method is generic, so you can read and set attributes of any provided node.
        /// </param>
        /// <param name="attrName">Name of the attribute</param>
        /// <param name="attrValue">Value for the attribute</param>
        private static void SetFieldAttributeValue(XmlNode xmlField, string attrName, object attrValue)
        {
            var attr = xmlField.Attributes[attrName];
            if (attr == null)
            {
                if (attrValue != null)
                {
                    var attrNew = xmlField.OwnerDocument.CreateAttribute(attrName);
                    attrNew.Value = ToFieldAttributeValue(attrValue);
                    xmlField.Attributes.Append(attrNew);
                }
            }
            else
            {
                if (attrValue != null)
                    attr.Value = ToFieldAttributeValue(attrValue);
                else
                    xmlField.Attributes.Remove(attr);
            }
        }

        /// <summary>
        /// Booleans become "TRUE" or "FALSE" as CAML expects; enums become their numeric value, for
        /// example 2 rather than "Always".
        /// </summary>
        private static string ToFieldAttributeValue(object value)
        {
            string result = "";
            if (value != null)
            {
                if (value is bool)
                    result = ((bool)value).ToString(CultureInfo.InvariantCulture).ToUpperInvariant();
                else if (value is Enum)
                    result = ((int)value).ToString(CultureInfo.InvariantCulture);
                else
                    result = value.ToString();
            }
            return result;
        }

        /// <summary>
        /// Sets choices for a provided xmlfield that might represent choice type of a field
        /// or be used as ProjectData field itself.
        /// </summary>
        /// <param name="xmlField">Xml field representation to set choices for.</param>
        /// <param name="choices">String collection of choices.</param>
        private static void SetFieldChoicesValue(XmlNode xmlField, StringCollection choices)
        {
            //  Get rid of CHOICES node and its children if any present. We would recreate that node.
            var xmlFieldChoices = xmlField.SelectSingleNode("CHOICES");
            if (xmlFieldChoices != null)
                xmlFieldChoices.RemoveAll();
            else
            {
                xmlFieldChoices = xmlField.OwnerDocument.CreateElement("CHOICES");
                // The new node is appended directly, so the choices below go into the document.
                xmlField.AppendChild(xmlFieldChoices);
            }

            //  Iterate through all provided choices and add into xml field file.
            foreach (string choice in choices)
            {
                var xmlFieldChoice = xmlField.OwnerDocument.CreateElement("CHOICE");
                var xmlFieldChoiceNode = xmlField.OwnerDocument.ImportNode(xmlFieldChoice, true);
                xmlFieldChoices.AppendChild(xmlFieldChoiceNode);
                xmlFieldChoiceNode.InnerText = choice;
            }
        }

        private static void SetFieldValidationValue(XmlNode xmlField, string formula, string message)
        {
            if (string.IsNullOrEmpty(formula))
                formula = "";
            else
                formula = formula.Trim();

            // formula must start with equal sign '='
            if (formula.Length > 0 && formula[0] != '=')
                formula = "=" + formula;

            if (!string.IsNullOrEmpty(message))
                message = message.Trim();

            var xmlValidation = xmlField.SelectSingleNode("Validation");
            if (xmlValidation != null)
                xmlValidation.RemoveAll();
            else
            {
                xmlValidation = xmlField.OwnerDocument.CreateElement("Validation");
                xmlField.AppendChild(xmlValidation);
            }

            // An empty message removes the Message attribute instead of storing an empty one.
            SetFieldAttributeValue(xmlValidation, "Message", string.IsNullOrEmpty(message) ? null : message);
            xmlValidation.InnerText = formula;
        }
    }
}
