// Stand-in for SharePoint's standard field classes: each reads and writes its own settings in the
// field's schema XML, converts stored texts to typed values and gives its standard form control.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Xml;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint
{
    public enum SPDateTimeFieldFormatType { DateOnly = 0, DateTime = 1 }

    public enum SPCalendarType { None = 0, Gregorian = 1, Japan = 3, Taiwan = 4, Korea = 5, Hijri = 6, Thai = 7, Hebrew = 8, GregorianMEFrench = 9, GregorianArabic = 10, GregorianXLITEnglish = 11, GregorianXLITFrench = 12, KoreaJapanLunar = 14, ChineseLunar = 15, SakaEra = 16, UmAlQura = 23 }

    public enum SPChoiceFormatType { Dropdown = 0, RadioButtons = 1 }

    public enum SPUrlFieldFormatType { Hyperlink = 0, Image = 1 }

    public enum SPRichTextMode { Compatible = 0, FullHtml = 1, HtmlAsXml = 2, ThemeHtml = 3 }

    public enum SPNumberFormatTypes { Automatic = -1, NoDecimal = 0, OneDecimal = 1, TwoDecimals = 2, ThreeDecimals = 3, FourDecimals = 4, FiveDecimals = 5 }

    public enum SPRelationshipDeleteBehavior { None = 0, Cascade = 1, Restrict = 2 }

    public enum SPFieldUserSelectionMode { PeopleOnly = 0, PeopleAndGroups = 1 }

    public class SPFieldText : SPField
    {
        public SPFieldText(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }

        public SPFieldText(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        public int MaxLength { get { return IntAttr("MaxLength", 255); } set { SetAttr("MaxLength", value.ToString(CultureInfo.InvariantCulture)); } }

        public override string GetValidatedString(object value)
        {
            string text = base.GetValidatedString(value);
            if (text.Length > MaxLength)
            {
                throw new SPFieldValidationException("The value of this field may not contain more than " + MaxLength + " characters.");
            }
            return text;
        }
    }

    public partial class SPFieldMultiLineText : SPField
    {
        public SPFieldMultiLineText(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }

        public SPFieldMultiLineText(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        public int NumberOfLines { get { return IntAttr("NumLines", 6); } set { SetAttr("NumLines", value.ToString(CultureInfo.InvariantCulture)); } }

        public bool RichText { get { return BoolAttr("RichText", false); } set { SetBoolAttr("RichText", value); } }

        public SPRichTextMode RichTextMode
        {
            get { SPRichTextMode mode; return Enum.TryParse(Attr("RichTextMode"), out mode) ? mode : SPRichTextMode.Compatible; }
            set { SetAttr("RichTextMode", value.ToString()); }
        }

        public bool AppendOnly { get { return BoolAttr("AppendOnly", false); } set { SetBoolAttr("AppendOnly", value); } }

        public bool UnlimitedLengthInDocumentLibrary { get { return BoolAttr("UnlimitedLengthInDocumentLibrary", false); } set { SetBoolAttr("UnlimitedLengthInDocumentLibrary", value); } }
    }

    public class SPFieldNumber : SPField
    {
        public SPFieldNumber(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }

        public SPFieldNumber(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        public override Type FieldValueType { get { return typeof(double); } }

        public double MinimumValue { get { return DoubleAttr("Min", double.MinValue); } set { SetAttr("Min", value.ToString(CultureInfo.InvariantCulture)); } }

        public double MaximumValue { get { return DoubleAttr("Max", double.MaxValue); } set { SetAttr("Max", value.ToString(CultureInfo.InvariantCulture)); } }

        public bool ShowAsPercentage { get { return BoolAttr("Percentage", false); } set { SetBoolAttr("Percentage", value); } }

        public SPNumberFormatTypes DisplayFormat
        {
            get { return (SPNumberFormatTypes)IntAttr("Decimals", -1); }
            set { SetAttr("Decimals", value == SPNumberFormatTypes.Automatic ? null : ((int)value).ToString(CultureInfo.InvariantCulture)); }
        }

        private double DoubleAttr(string name, double defaultValue)
        {
            double value;
            return double.TryParse(Attr(name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public override string GetValidatedString(object value)
        {
            string text = base.GetValidatedString(value);
            if (text.Length == 0)
            {
                return text;
            }
            double number;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
                && !double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
            {
                throw new SPFieldValidationException("Only numbers can go here.");
            }
            if (number < MinimumValue || number > MaximumValue)
            {
                throw new SPFieldValidationException("The value of this field is out of range.");
            }
            return number.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class SPFieldCurrency : SPFieldNumber
    {
        public SPFieldCurrency(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }

        public SPFieldCurrency(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        public int CurrencyLocaleId { get { return IntAttr("LCID", 1033); } set { SetAttr("LCID", value.ToString(CultureInfo.InvariantCulture)); } }
    }

    public class SPFieldBoolean : SPField
    {
        public SPFieldBoolean(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }

        public SPFieldBoolean(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        public override Type FieldValueType { get { return typeof(bool); } }
    }

    public partial class SPFieldDateTime : SPField
    {
        public SPFieldDateTime(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }

        public SPFieldDateTime(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        public override Type FieldValueType { get { return typeof(DateTime); } }

        public SPDateTimeFieldFormatType DisplayFormat
        {
            get { return Attr("Format") == "DateOnly" ? SPDateTimeFieldFormatType.DateOnly : SPDateTimeFieldFormatType.DateTime; }
            set { SetAttr("Format", value.ToString()); }
        }

        public SPCalendarType CalendarType
        {
            get { SPCalendarType type; return Enum.TryParse(Attr("CalType"), out type) ? type : SPCalendarType.Gregorian; }
            set { SetAttr("CalType", ((int)value).ToString(CultureInfo.InvariantCulture)); }
        }

        public override string GetFieldValueAsText(object value)
        {
            if (value is string && ((string)value).Length > 0)
            {
                value = SPListItem.FromStorage(SPFieldType.DateTime, (string)value);
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString(DisplayFormat == SPDateTimeFieldFormatType.DateOnly ? "d" : "g", ParentList == null ? CultureInfo.GetCultureInfo("en-US") : ParentList.ParentWeb.Locale);
            }
            return base.GetFieldValueAsText(value);
        }

        public override string GetValidatedString(object value)
        {
            if (value is string && ((string)value).Length > 0)
            {
                DateTime date;
                // Only the parse is checked here: a date outside the range named in the message is
                // still accepted by this stub, while SharePoint refuses it.
                if (!DateTime.TryParse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                    && !DateTime.TryParse((string)value, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                {
                    throw new SPFieldValidationException("You must specify a valid date within the range of 1/1/1900 and 12/31/8900.");
                }
                value = date;
            }
            return base.GetValidatedString(value);
        }
    }

    public class SPFieldMultiChoice : SPField
    {
        public SPFieldMultiChoice(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }

        public SPFieldMultiChoice(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        private StringCollection _choices;

        /// <summary>The choices, read from the schema's CHOICES element; changes are written back when the field is saved.</summary>
        public StringCollection Choices
        {
            get
            {
                if (_choices == null)
                {
                    _choices = new StringCollection();
                    XmlElement choices = _schema["CHOICES"];
                    if (choices != null)
                    {
                        foreach (XmlNode choice in choices.ChildNodes)
                        {
                            if (choice.Name == "CHOICE")
                            {
                                _choices.Add(choice.InnerText);
                            }
                        }
                    }
                }
                return _choices;
            }
        }

        public bool FillInChoice { get { return BoolAttr("FillInChoice", false); } set { SetBoolAttr("FillInChoice", value); } }

        /// <summary>
        /// Always null in this stub, unlike SharePoint, which gives the choice mappings held in the
        /// field's schema.
        /// </summary>
        public string Mappings { get { return null; } }

        /// <summary>A multiple choice value (";#a;#b;#") shows as its choices separated by "; ".</summary>
        public override string GetFieldValueAsText(object value)
        {
            string text = value as string;
            if (text == null || !text.StartsWith(";#", StringComparison.Ordinal))
            {
                return base.GetFieldValueAsText(value);
            }
            SPFieldMultiChoiceValue choices = new SPFieldMultiChoiceValue(text);
            string[] names = new string[choices.Count];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = choices[i];
            }
            return string.Join("; ", names);
        }

        internal override void ReadSettings()
        {
            _choices = null;
        }

        internal override void WriteSettings()
        {
            if (_choices == null)
            {
                return;
            }
            XmlElement choices = _schema["CHOICES"];
            if (choices == null)
            {
                choices = (XmlElement)_schema.AppendChild(_schema.OwnerDocument.CreateElement("CHOICES"));
            }
            choices.RemoveAll();
            foreach (string choice in _choices)
            {
                choices.AppendChild(_schema.OwnerDocument.CreateElement("CHOICE")).InnerText = choice;
            }
        }
    }

    public class SPFieldChoice : SPFieldMultiChoice
    {
        public SPFieldChoice(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }

        public SPFieldChoice(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        public SPChoiceFormatType EditFormat
        {
            get { return Attr("Format") == "RadioButtons" ? SPChoiceFormatType.RadioButtons : SPChoiceFormatType.Dropdown; }
            set { SetAttr("Format", value.ToString()); }
        }
    }

    public class SPFieldLookup : SPField
    {
        public SPFieldLookup(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }

        public SPFieldLookup(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        public override Type FieldValueType
        {
            get { return AllowMultipleValues ? typeof(SPFieldLookupValueCollection) : typeof(SPFieldLookupValue); }
        }

        public string LookupList
        {
            get { return Attr("List"); }
            set { SetAttr("List", value); }
        }

        public Guid LookupWebId
        {
            get { string id = Attr("WebId"); return string.IsNullOrEmpty(id) ? (ParentList == null ? Guid.Empty : ParentList.ParentWeb.ID) : new Guid(id); }
            set { SetAttr("WebId", value.ToString("B")); }
        }

        public string LookupField
        {
            get { return Attr("ShowField") ?? "Title"; }
            set { SetAttr("ShowField", value); }
        }

        public virtual bool AllowMultipleValues
        {
            get { return BoolAttr("Mult", false); }
            set
            {
                SetBoolAttr("Mult", value);
                string type = TypeAsString;
                if (type == "Lookup" || type == "LookupMulti")
                {
                    SetAttr("Type", value ? "LookupMulti" : "Lookup");
                }
                else if (type == "User" || type == "UserMulti")
                {
                    SetAttr("Type", value ? "UserMulti" : "User");
                }
            }
        }

        public bool CountRelated { get { return BoolAttr("CountRelated", false); } set { SetBoolAttr("CountRelated", value); } }

        public bool IsDependentLookup { get { return !string.IsNullOrEmpty(Attr("FieldRef")); } }

        public string PrimaryFieldId { get { return Attr("FieldRef"); } set { SetAttr("FieldRef", value); } }

        public bool IsRelationship { get { return BoolAttr("IsRelationship", false); } set { SetBoolAttr("IsRelationship", value); } }

        public SPRelationshipDeleteBehavior RelationshipDeleteBehavior
        {
            get { SPRelationshipDeleteBehavior value; return Enum.TryParse(Attr("RelationshipDeleteBehavior"), out value) ? value : SPRelationshipDeleteBehavior.None; }
            set { SetAttr("RelationshipDeleteBehavior", value.ToString()); }
        }

        public bool UnlimitedLengthInDocumentLibrary { get { return BoolAttr("UnlimitedLengthInDocumentLibrary", false); } set { SetBoolAttr("UnlimitedLengthInDocumentLibrary", value); } }

        public bool PrependId { get { return BoolAttr("PrependId", false); } set { SetBoolAttr("PrependId", value); } }

        /// <summary>The internal names of the dependent lookups that show more columns of this lookup's list.</summary>
        public List<string> GetDependentLookupInternalNames()
        {
            List<string> names = new List<string>();
            if (ParentFields != null)
            {
                foreach (SPField field in ParentFields)
                {
                    // The primary column's id is compared as a GUID (written with or without braces).
                    SPFieldLookup lookup = field as SPFieldLookup;
                    Guid primary;
                    if (lookup != null && Guid.TryParse(lookup.PrimaryFieldId, out primary) && primary == Id)
                    {
                        names.Add(lookup.InternalName);
                    }
                }
            }
            return names;
        }

        public override object GetFieldValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            if (AllowMultipleValues)
            {
                return new SPFieldLookupValueCollection(value);
            }
            return new SPFieldLookupValue(value);
        }

        /// <summary>
        /// The text a lookup value is stored as, "id;#text" for each value: as SharePoint keeps only
        /// the id, the text is the looked-up item's column (the text given only when the item is not found).
        /// </summary>
        internal virtual string ToStorage(object value)
        {
            SPFieldLookupValueCollection values = value as SPFieldLookupValueCollection;
            if (values == null)
            {
                values = new SPFieldLookupValueCollection();
                if (value is int)
                {
                    values.Add(new SPFieldLookupValue((int)value, null));
                }
                else if (value is SPFieldLookupValue)
                {
                    values.Add((SPFieldLookupValue)value);
                }
                else if (value is System.Collections.IEnumerable && !(value is string))
                {
                    foreach (object one in (System.Collections.IEnumerable)value)
                    {
                        values.Add(one as SPFieldLookupValue ?? new SPFieldLookupValue(Convert.ToString(one, CultureInfo.InvariantCulture)));
                    }
                }
                else
                {
                    values = new SPFieldLookupValueCollection(value.ToString());
                    if (values.Count == 0)
                    {
                        values.Add(new SPFieldLookupValue(value.ToString()));
                    }
                }
            }
            SPList list = WebControls.LookupField.LookupList(this);
            SPFieldLookupValueCollection stored = new SPFieldLookupValueCollection();
            foreach (SPFieldLookupValue one in values)
            {
                if (one.LookupId <= 0)
                {
                    continue;
                }
                string text = one.LookupValue;
                SPItemData item = list == null ? null : list.FindData(one.LookupId);
                if (item != null)
                {
                    text = Convert.ToString(new SPListItem(list, item)[LookupField], CultureInfo.CurrentCulture);
                }
                stored.Add(new SPFieldLookupValue(one.LookupId, text));
            }
            return stored.ToString();
        }

        /// <summary>Links to each looked-up item's display form.</summary>
        public override string GetFieldValueAsHtml(object value)
        {
            if (value is string)
            {
                value = GetFieldValue((string)value);
            }
            SPFieldLookupValueCollection values = value as SPFieldLookupValueCollection;
            if (values == null && value is SPFieldLookupValue)
            {
                values = new SPFieldLookupValueCollection { (SPFieldLookupValue)value };
            }
            if (values == null)
            {
                return base.GetFieldValueAsHtml(value);
            }
            SPList list = WebControls.LookupField.LookupList(this);
            List<string> links = new List<string>();
            foreach (SPFieldLookupValue one in values)
            {
                string text = System.Web.HttpUtility.HtmlEncode(one.LookupValue ?? string.Empty);
                links.Add(list == null ? text : "<a href=\"" + System.Web.HttpUtility.HtmlAttributeEncode(list.ParentWeb.ServerRelativeUrl.TrimEnd('/')
                    + "/_layouts/listform.aspx?PageType=4&ListId=" + list.ID.ToString("B") + "&ID=" + one.LookupId.ToString(CultureInfo.InvariantCulture) + "&RootFolder=*") + "\">" + text + "</a>");
            }
            return string.Join("; ", links.ToArray());
        }

        public override string GetFieldValueAsText(object value)
        {
            if (value is string)
            {
                value = GetFieldValue((string)value);
            }
            SPFieldLookupValueCollection values = value as SPFieldLookupValueCollection;
            if (values != null)
            {
                List<string> texts = new List<string>();
                foreach (SPFieldLookupValue v in values)
                {
                    texts.Add(v.LookupValue);
                }
                return string.Join("; ", texts.ToArray());
            }
            SPFieldLookupValue single = value as SPFieldLookupValue;
            return single == null ? base.GetFieldValueAsText(value) : single.LookupValue;
        }
    }

    public partial class SPFieldUser : SPFieldLookup
    {
        public SPFieldUser(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }

        public SPFieldUser(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        public override Type FieldValueType
        {
            get { return AllowMultipleValues ? typeof(SPFieldUserValueCollection) : typeof(SPFieldUserValue); }
        }

        public SPFieldUserSelectionMode SelectionMode
        {
            get { return Attr("UserSelectionMode") == "PeopleAndGroups" ? SPFieldUserSelectionMode.PeopleAndGroups : SPFieldUserSelectionMode.PeopleOnly; }
            set { SetAttr("UserSelectionMode", value.ToString()); }
        }

        public int SelectionGroup { get { return IntAttr("UserSelectionScope", 0); } set { SetAttr("UserSelectionScope", value.ToString(CultureInfo.InvariantCulture)); } }

        public bool Presence { get { return BoolAttr("Presence", false); } set { SetBoolAttr("Presence", value); } }

        public override object GetFieldValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            SPWeb web = ParentList == null ? null : ParentList.ParentWeb;
            if (AllowMultipleValues)
            {
                return new SPFieldUserValueCollection(web, value);
            }
            return new SPFieldUserValue(web, value);
        }
    }

    public partial class SPFieldUser
    {
        /// <summary>A user value is stored as "id;#name" of the site's user (a user, an id or a value).</summary>
        internal override string ToStorage(object value)
        {
            SPWeb web = ParentList == null ? null : ParentList.ParentWeb;
            List<object> users = new List<object>();
            if (value is System.Collections.IEnumerable && !(value is string))
            {
                foreach (object one in (System.Collections.IEnumerable)value)
                {
                    users.Add(one);
                }
            }
            else if (value is string)
            {
                foreach (string[] pair in SPFieldLookupValueCollection.SplitPairs((string)value))
                {
                    users.Add(pair[0] + ";#" + pair[1]);
                }
                if (users.Count == 0)
                {
                    users.Add(value);
                }
            }
            else
            {
                users.Add(value);
            }
            SPFieldUserValueCollection stored = new SPFieldUserValueCollection();
            foreach (object one in users)
            {
                SPUser user = one as SPUser;
                int id = user != null ? user.ID : one is int ? (int)one : new SPFieldLookupValue(Convert.ToString(one is SPFieldLookupValue ? ((SPFieldLookupValue)one).LookupId : one, CultureInfo.InvariantCulture)).LookupId;
                if (user == null && web != null)
                {
                    try
                    {
                        user = web.SiteUsers.GetByID(id);
                    }
                    catch (SPException)
                    {
                    }
                }
                stored.Add(new SPFieldUserValue(web, id, user == null ? (one as SPFieldLookupValue ?? new SPFieldLookupValue()).LookupValue : user.Name));
            }
            return stored.ToString();
        }
    }

    public class SPFieldUrl : SPField
    {
        public SPFieldUrl(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }

        public SPFieldUrl(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        public override Type FieldValueType { get { return typeof(SPFieldUrlValue); } }

        public SPUrlFieldFormatType DisplayFormat
        {
            get { return Attr("Format") == "Image" ? SPUrlFieldFormatType.Image : SPUrlFieldFormatType.Hyperlink; }
            set { SetAttr("Format", value.ToString()); }
        }

        public override object GetFieldValue(string value)
        {
            return string.IsNullOrEmpty(value) ? null : new SPFieldUrlValue(value);
        }

        public override string GetFieldValueAsHtml(object value)
        {
            SPFieldUrlValue url = value as SPFieldUrlValue ?? (value is string ? new SPFieldUrlValue((string)value) : null);
            if (url == null || string.IsNullOrEmpty(url.Url))
            {
                return string.Empty;
            }
            string href = System.Web.HttpUtility.HtmlAttributeEncode(url.Url);
            return DisplayFormat == SPUrlFieldFormatType.Image
                ? "<img src=\"" + href + "\" alt=\"" + System.Web.HttpUtility.HtmlAttributeEncode(url.Description) + "\" />"
                : "<a href=\"" + href + "\">" + System.Web.HttpUtility.HtmlEncode(string.IsNullOrEmpty(url.Description) ? url.Url : url.Description) + "</a>";
        }
    }

    public class SPFieldCalculated : SPField
    {
        public SPFieldCalculated(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }

        public SPFieldCalculated(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        public string Formula { get { return ChildText("Formula"); } set { SetChildText("Formula", value); } }

        public SPFieldType OutputType
        {
            get { SPFieldType type; return Enum.TryParse(Attr("ResultType"), out type) ? type : SPFieldType.Text; }
            set { SetAttr("ResultType", value.ToString()); }
        }

        public bool ShowAsPercentage { get { return BoolAttr("Percentage", false); } set { SetBoolAttr("Percentage", value); } }

        public SPDateTimeFieldFormatType DateFormat
        {
            get { return Attr("Format") == "DateOnly" ? SPDateTimeFieldFormatType.DateOnly : SPDateTimeFieldFormatType.DateTime; }
            set { SetAttr("Format", value.ToString()); }
        }

        /// <summary>Refuses (SPException) a formula naming a column the list does not have or that cannot be read.</summary>
        public override void Update()
        {
            SPCalculatedFormula.Check(Formula, ParentFields);
            base.Update();
        }

        /// <summary>Calculated values are stored as "type;#value"; the text shown is the value.</summary>
        public override string GetFieldValueAsText(object value)
        {
            string text = value as string;
            if (text != null)
            {
                int separator = text.IndexOf(";#", StringComparison.Ordinal);
                return separator >= 0 ? text.Substring(separator + 2) : text;
            }
            return base.GetFieldValueAsText(value);
        }
    }

    public class SPFieldComputed : SPField
    {
        public SPFieldComputed(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }

        public SPFieldComputed(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

        public bool EnableLookup { get { return BoolAttr("EnableLookup", false); } set { SetBoolAttr("EnableLookup", value); } }
    }

    public class SPFieldAllDayEvent : SPFieldBoolean
    {
        public SPFieldAllDayEvent(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }

        public SPFieldAllDayEvent(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }
    }

    public class SPFieldRecurrence : SPFieldBoolean
    {
        public SPFieldRecurrence(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }

        public SPFieldRecurrence(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }
    }
}
