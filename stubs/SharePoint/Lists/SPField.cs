// Stand-in for SharePoint's column (SPField). As in SharePoint, a field is its schema XML: every
// property reads and writes an attribute or child element of the <Field> element, and custom
// properties live in its <Customization> element. Custom field types are created by reflection
// (see SPFieldCollection) with the two standard constructors.
using System;
using System.Globalization;
using System.Web;
using System.Xml;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint
{
    public enum SPFieldType
    {
        Invalid = 0, Integer = 1, Text = 2, Note = 3, DateTime = 4, Counter = 5, Choice = 6, Lookup = 7,
        Boolean = 8, Number = 9, Currency = 10, URL = 11, Computed = 12, Threading = 13, Guid = 14,
        MultiChoice = 15, GridChoice = 16, Calculated = 17, File = 18, Attachments = 19, User = 20,
        Recurrence = 21, CrossProjectLink = 22, ModStat = 23, Error = 24, ContentTypeId = 25,
        PageSeparator = 26, ThreadIndex = 27, WorkflowStatus = 28, AllDayEvent = 29, WorkflowEventType = 30
    }

    [Flags]
    public enum SPAddFieldOptions
    {
        Default = 0,
        AddToDefaultContentType = 1,
        AddToNoContentType = 2,
        AddToAllContentTypes = 4,
        AddFieldInternalNameHint = 8,
        AddFieldToDefaultView = 16,
        AddFieldCheckDisplayName = 32
    }

    public partial class SPField
    {
        private SPFieldCollection _fields;
        internal XmlElement _schema;

        public SPField(SPFieldCollection fields, string fieldName)
        {
            _fields = fields;
            _schema = fields.TakePendingSchema(fieldName);
            if (_schema == null)
            {
                _schema = NewSchema(fieldName, "Text", fieldName);
            }
        }

        public SPField(SPFieldCollection fields, string typeName, string displayName)
        {
            _fields = fields;
            _schema = fields.TakePendingSchema(displayName) ?? NewSchema(null, typeName, displayName);
        }

        private static XmlElement NewSchema(string name, string typeName, string displayName)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement schema = doc.CreateElement("Field");
            schema.SetAttribute("ID", Guid.NewGuid().ToString("B"));
            schema.SetAttribute("Type", typeName);
            schema.SetAttribute("DisplayName", displayName);
            if (name != null)
            {
                schema.SetAttribute("Name", name);
                schema.SetAttribute("StaticName", name);
            }
            doc.AppendChild(schema);
            return schema;
        }

        internal SPFieldCollection Collection { get { return _fields; } set { _fields = value; } }

        public SPFieldCollection ParentFields { get { return _fields; } }

        #region Schema attributes

        internal string Attr(string name)
        {
            return _schema.HasAttribute(name) ? _schema.GetAttribute(name) : null;
        }

        internal void SetAttr(string name, string value)
        {
            if (value == null)
            {
                _schema.RemoveAttribute(name);
            }
            else
            {
                _schema.SetAttribute(name, value);
            }
        }

        internal bool BoolAttr(string name, bool defaultValue)
        {
            string value = Attr(name);
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            return string.Equals(value, "TRUE", StringComparison.OrdinalIgnoreCase) || value == "1";
        }

        internal void SetBoolAttr(string name, bool value)
        {
            SetAttr(name, value ? "TRUE" : "FALSE");
        }

        internal int IntAttr(string name, int defaultValue)
        {
            int value;
            return int.TryParse(Attr(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        internal string ChildText(string name)
        {
            XmlElement child = _schema[name];
            return child == null ? null : child.InnerText;
        }

        internal XmlElement SetChildText(string name, string value)
        {
            XmlElement child = _schema[name];
            if (value == null)
            {
                if (child != null)
                {
                    _schema.RemoveChild(child);
                }
                return null;
            }
            if (child == null)
            {
                child = _schema.OwnerDocument.CreateElement(name);
                _schema.AppendChild(child);
            }
            child.InnerText = value;
            return child;
        }

        #endregion

        public Guid Id
        {
            get { string id = Attr("ID"); return string.IsNullOrEmpty(id) ? Guid.Empty : new Guid(id); }
        }

        public string InternalName { get { return Attr("Name") ?? Attr("StaticName"); } }

        public string StaticName
        {
            get { return Attr("StaticName") ?? InternalName; }
            set { SetAttr("StaticName", value); }
        }

        public string Title
        {
            get { return Attr("DisplayName") ?? InternalName; }
            set { SetAttr("DisplayName", value); }
        }

        public string TypeAsString { get { return Attr("Type"); } }

        public SPFieldType Type
        {
            get { return SPFieldTypeDefinitionCollection.BaseTypeOf(TypeAsString); }
            set { SetAttr("Type", value.ToString()); }
        }

        public string TypeDisplayName
        {
            // Built-in types give only their type name here (for example "Text"), unlike
            // SharePoint, which gives the type's display name (such as "Single line of text").
            // Only a custom type found in SPFieldTypeDefinitionCollection gives a display name of
            // its own.
            get { SPFieldTypeDefinition custom = SPFieldTypeDefinitionCollection.Instance[TypeAsString]; return custom == null ? TypeAsString : custom.TypeDisplayName; }
        }

        public string TypeShortDescription
        {
            // As with TypeDisplayName, a built-in type gives only its type name here, unlike
            // SharePoint, which gives a short description of the type.
            get { SPFieldTypeDefinition custom = SPFieldTypeDefinitionCollection.Instance[TypeAsString]; return custom == null ? TypeAsString : custom.TypeShortDescription; }
        }

        public virtual Type FieldValueType { get { return typeof(string); } }

        public bool Required { get { return BoolAttr("Required", false); } set { SetBoolAttr("Required", value); } }

        public bool Hidden { get { return BoolAttr("Hidden", false); } set { SetBoolAttr("Hidden", value); } }

        public bool ReadOnlyField { get { return BoolAttr("ReadOnly", false); } set { SetBoolAttr("ReadOnly", value); } }

        public bool Sealed { get { return BoolAttr("Sealed", false); } set { SetBoolAttr("Sealed", value); } }

        public bool Indexed { get { return BoolAttr("Indexed", false); } set { SetBoolAttr("Indexed", value); } }

        public bool EnforceUniqueValues { get { return BoolAttr("EnforceUniqueValues", false); } set { SetBoolAttr("EnforceUniqueValues", value); } }

        public bool Filterable { get { return BoolAttr("Filterable", true); } set { SetBoolAttr("Filterable", value); } }

        public bool Sortable { get { return BoolAttr("Sortable", true); } set { SetBoolAttr("Sortable", value); } }

        public bool CanBeDeleted { get { return !Sealed && !FromBaseType; } }

        public bool FromBaseType { get { return BoolAttr("FromBaseType", false); } set { SetBoolAttr("FromBaseType", value); } }

        public bool AllowDeletion { get { return BoolAttr("AllowDeletion", true); } set { SetBoolAttr("AllowDeletion", value); } }

        public bool NoCrawl { get { return BoolAttr("NoCrawl", false); } set { SetBoolAttr("NoCrawl", value); } }

        public bool? ShowInNewForm { get { return NullableBool("ShowInNewForm"); } set { SetNullableBool("ShowInNewForm", value); } }

        public bool? ShowInEditForm { get { return NullableBool("ShowInEditForm"); } set { SetNullableBool("ShowInEditForm", value); } }

        public bool? ShowInDisplayForm { get { return NullableBool("ShowInDisplayForm"); } set { SetNullableBool("ShowInDisplayForm", value); } }

        public bool? ShowInViewForms { get { return NullableBool("ShowInViewForms"); } set { SetNullableBool("ShowInViewForms", value); } }

        public bool? ShowInListSettings { get { return NullableBool("ShowInListSettings"); } set { SetNullableBool("ShowInListSettings", value); } }

        private bool? NullableBool(string name)
        {
            return string.IsNullOrEmpty(Attr(name)) ? (bool?)null : BoolAttr(name, true);
        }

        private void SetNullableBool(string name, bool? value)
        {
            SetAttr(name, value.HasValue ? (value.Value ? "TRUE" : "FALSE") : null);
        }

        public string Description { get { return Attr("Description") ?? string.Empty; } set { SetAttr("Description", value); } }

        public string Group { get { return Attr("Group") ?? string.Empty; } set { SetAttr("Group", value); } }

        public string Direction { get { return Attr("Direction") ?? "none"; } set { SetAttr("Direction", value); } }

        public string Scope { get { return Attr("Scope"); } set { SetAttr("Scope", value); } }

        public string RelatedField { get { return Attr("RelatedField"); } set { SetAttr("RelatedField", value); } }

        public virtual string JSLink { get { return Attr("JSLink"); } set { SetAttr("JSLink", value); } }

        public string DefaultValue { get { return ChildText("Default"); } set { SetChildText("Default", value); } }

        public virtual object DefaultValueTyped { get { return DefaultValue == null ? null : GetFieldValue(DefaultValue); } }

        public virtual object PreviewValueTyped { get { return null; } }

        public virtual string AuthoringInfo { get { return string.Empty; } }

        public string ValidationFormula
        {
            get { return ChildText("Validation"); }
            set { XmlElement v = _schema["Validation"]; string message = v == null ? null : v.GetAttribute("Message"); v = SetChildText("Validation", value); if (v != null && !string.IsNullOrEmpty(message)) v.SetAttribute("Message", message); }
        }

        public string ValidationMessage
        {
            get { XmlElement v = _schema["Validation"]; return v == null ? null : v.GetAttribute("Message"); }
            set { XmlElement v = _schema["Validation"] ?? SetChildText("Validation", string.Empty); v.SetAttribute("Message", value ?? string.Empty); }
        }

        public string SchemaXml
        {
            get
            {
                WriteSettings();
                return _schema.OuterXml;
            }
            set
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(value);
                // Setting a list's column refuses (SPException), as SharePoint does, a validation formula it cannot read;
                // one naming the column by the name it is being renamed from names it by the new one.
                XmlElement validation = doc.DocumentElement["Validation"];
                if (validation != null && _fields != null && _fields.Contains(Id))
                {
                    validation.InnerText = SPCalculatedFormula.Rename(validation.InnerText, _fields.SavedTitle(this), SPFieldCollection.TitleOf(doc.DocumentElement));
                    SPCalculatedFormula.Check(validation.InnerText, _fields);
                }
                _schema = doc.DocumentElement;
                ReadSettings();
            }
        }

        /// <summary>The schema with the field's current settings written into it.</summary>
        internal XmlElement Schema
        {
            get
            {
                WriteSettings();
                return _schema;
            }
        }

        /// <summary>Writes settings a field keeps outside its schema (such as its choices) into it.</summary>
        internal virtual void WriteSettings()
        {
        }

        /// <summary>Drops settings read from an earlier schema.</summary>
        internal virtual void ReadSettings()
        {
        }

        /// <summary>
        /// In this stub this gives the same text as SchemaXml. In SharePoint, this form keeps the
        /// resource tokens that SchemaXml gives resolved.
        /// </summary>
        public string SchemaXmlWithResourceTokens { get { return SchemaXml; } }

        public SPList ParentList { get { return _fields == null ? null : _fields.List; } }

        public string GetProperty(string propertyName)
        {
            return Attr(propertyName);
        }

        public void SetProperty(string propertyName, string propertyValue)
        {
            SetAttr(propertyName, propertyValue);
        }

        public object GetCustomProperty(string propertyName)
        {
            XmlElement property = FindCustomProperty(propertyName);
            if (property == null)
            {
                // A custom type's attributes are its properties only where its PropertySchema declares them.
                SPFieldTypeDefinition custom = SPFieldTypeDefinitionCollection.Instance[TypeAsString];
                return custom == null || custom.DeclaresProperty(propertyName) ? Attr(propertyName) : null;
            }
            XmlElement value = property["Value"];
            if (value == null)
            {
                return null;
            }
            // A value keeps the type it was set with (as SharePoint's xsd types do), an enum its own.
            switch (value.GetAttribute("Type"))
            {
                case "Boolean": return bool.Parse(value.InnerText);
                case "Int32": return int.Parse(value.InnerText, CultureInfo.InvariantCulture);
                case "Double": return double.Parse(value.InnerText, CultureInfo.InvariantCulture);
                case "DateTime": return DateTime.Parse(value.InnerText, CultureInfo.InvariantCulture);
                case "Enum":
                    Type enumType = System.Type.GetType(value.GetAttribute("EnumType"), false);
                    int number = int.Parse(value.InnerText, CultureInfo.InvariantCulture);
                    return enumType == null ? (object)number : Enum.ToObject(enumType, number);
                default: return value.InnerText;
            }
        }

        public void SetCustomProperty(string propertyName, object propertyValue)
        {
            XmlElement property = FindCustomProperty(propertyName);
            if (property == null)
            {
                XmlElement customization = _schema["Customization"];
                if (customization == null)
                {
                    customization = (XmlElement)_schema.AppendChild(_schema.OwnerDocument.CreateElement("Customization"));
                }
                XmlElement array = customization["ArrayOfProperty"];
                if (array == null)
                {
                    array = (XmlElement)customization.AppendChild(_schema.OwnerDocument.CreateElement("ArrayOfProperty"));
                }
                property = (XmlElement)array.AppendChild(_schema.OwnerDocument.CreateElement("Property"));
                property.AppendChild(_schema.OwnerDocument.CreateElement("Name")).InnerText = propertyName;
                property.AppendChild(_schema.OwnerDocument.CreateElement("Value"));
            }
            XmlElement stored = property["Value"];
            if (propertyValue is Enum)
            {
                // An enum goes as its number (an xsd int), as the column parts read it back.
                propertyValue = Convert.ToInt32(propertyValue, CultureInfo.InvariantCulture);
            }
            stored.InnerText = Convert.ToString(propertyValue, CultureInfo.InvariantCulture) ?? string.Empty;
            stored.RemoveAttribute("EnumType");
            if (propertyValue is bool || propertyValue is int || propertyValue is double || propertyValue is DateTime)
            {
                stored.SetAttribute("Type", propertyValue.GetType().Name);
            }
            else if (propertyValue is Enum)
            {
                stored.InnerText = Convert.ToInt32(propertyValue, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                stored.SetAttribute("Type", "Enum");
                stored.SetAttribute("EnumType", propertyValue.GetType().AssemblyQualifiedName);
            }
            else
            {
                stored.RemoveAttribute("Type");
            }
        }

        private XmlElement FindCustomProperty(string propertyName)
        {
            XmlElement customization = _schema["Customization"];
            XmlElement array = customization == null ? null : customization["ArrayOfProperty"];
            if (array == null)
            {
                return null;
            }
            foreach (XmlNode node in array.ChildNodes)
            {
                XmlElement name = node["Name"];
                if (name != null && name.InnerText == propertyName)
                {
                    return (XmlElement)node;
                }
            }
            return null;
        }

        /// <summary>The typed value of a stored text, as the item gives it back.</summary>
        public virtual object GetFieldValue(string value)
        {
            return SPListItem.FromStorage(Type, value);
        }

        public virtual string GetFieldValueAsText(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("g", CultureInfo.GetCultureInfo("en-US"));
            }
            if (value is bool)
            {
                return (bool)value ? "Yes" : "No";
            }
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        public virtual string GetFieldValueAsHtml(object value)
        {
            return HttpUtility.HtmlEncode(GetFieldValueAsText(value));
        }

        public virtual string GetFieldValueForEdit(object value)
        {
            return GetFieldValueAsText(value);
        }

        public virtual string GetFieldValueAsWikiText(object value)
        {
            return GetFieldValueAsText(value);
        }

        /// <summary>The text to store for a value; a required field refuses an empty one.</summary>
        public virtual string GetValidatedString(object value)
        {
            string text = value == null ? null : SPListItem.ToStorage(value);
            if (Required && string.IsNullOrEmpty(text))
            {
                throw new SPFieldValidationException("You must specify a value for this required field.");
            }
            return text ?? string.Empty;
        }

        public virtual BaseFieldControl FieldRenderingControl
        {
            get { return BaseFieldControl.CreateDefault(this); }
        }

        public virtual string GetFieldDisplayNameForUser()
        {
            return Title;
        }

        public virtual void OnAdded(SPAddFieldOptions op)
        {
        }

        public virtual void OnUpdated()
        {
        }

        public virtual void OnDeleting()
        {
        }

        public virtual void Update()
        {
            WriteSettings();
            if (_fields != null)
            {
                _fields.Commit(this);
            }
            OnUpdated();
        }

        public virtual void Update(bool pushChangesToLists)
        {
            // The argument is ignored in this stub, so nothing is pushed to the list columns made
            // from this column. SharePoint, given true, also updates those list columns.
            Update();
        }

        public virtual void Delete()
        {
            _fields.Delete(InternalName);
        }

        public override string ToString()
        {
            return Title;
        }
    }

    public class SPFieldValidationException : SPException
    {
        public SPFieldValidationException(string message) : base(message)
        {
        }
    }
}
