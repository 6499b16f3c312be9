// Stand-in for SharePoint's standard field controls: each builds plain ASP.NET inputs for its
// field type in edit and new mode, reads the typed value back from them, and shows the field's
// display HTML in display mode.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public class BaseTextField : BaseFieldControl
    {
        protected TextBox textBox;

        protected virtual TextBoxMode TextMode { get { return TextBoxMode.SingleLine; } }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            if (ControlMode == SPControlMode.Display)
            {
                return;
            }
            textBox = new TextBox { ID = "TextField", TextMode = TextMode, CssClass = "ms-long" };
            if (TextMode == TextBoxMode.MultiLine)
            {
                textBox.Rows = Field is SPFieldMultiLineText ? ((SPFieldMultiLineText)Field).NumberOfLines : 6;
            }
            if (!IsPostBack)
            {
                textBox.Text = Field == null ? string.Empty : Field.GetFieldValueForEdit(ItemFieldValue);
            }
            TemplateContainer.Controls.Add(textBox);
        }

        public override object Value
        {
            get
            {
                EnsureChildControls();
                return textBox == null ? ItemFieldValue : textBox.Text;
            }
            set
            {
                EnsureChildControls();
                if (textBox != null)
                {
                    textBox.Text = Convert.ToString(value, CultureInfo.CurrentCulture);
                }
            }
        }
    }

    public class TextField : BaseTextField
    {
    }

    public class NoteField : BaseTextField
    {
        protected override TextBoxMode TextMode { get { return TextBoxMode.MultiLine; } }
    }

    public partial class RichTextField : NoteField
    {
    }

    public class NumberField : BaseTextField
    {
        public override object Value
        {
            get
            {
                string text = base.Value as string;
                double number;
                if (text == null)
                {
                    return base.Value;
                }
                return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number) ? (object)number : (text.Length == 0 ? null : text);
            }
            set { base.Value = value; }
        }

        public override void Validate()
        {
            base.Validate();
            if (IsValid && Value is string)
            {
                IsValid = false;
                ErrorMessage = "Only numbers can go here.";
            }
        }
    }

    public partial class DateTimeField : BaseFieldControl
    {
        protected DateTimeControl dateTimeControl;

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            if (ControlMode == SPControlMode.Display)
            {
                return;
            }
            dateTimeControl = new DateTimeControl { ID = "DateTimeField" };
            SPFieldDateTime field = Field as SPFieldDateTime;
            dateTimeControl.DateOnly = field != null && field.DisplayFormat == SPDateTimeFieldFormatType.DateOnly;
            if (!IsPostBack && ItemFieldValue is DateTime)
            {
                dateTimeControl.SelectedDate = (DateTime)ItemFieldValue;
            }
            TemplateContainer.Controls.Add(dateTimeControl);
        }

        public override object Value
        {
            get
            {
                EnsureChildControls();
                if (dateTimeControl == null)
                {
                    return ItemFieldValue;
                }
                return dateTimeControl.IsDateEmpty ? null : (object)dateTimeControl.SelectedDate;
            }
            set
            {
                EnsureChildControls();
                if (dateTimeControl != null && value is DateTime)
                {
                    dateTimeControl.SelectedDate = (DateTime)value;
                }
            }
        }

        public override void Validate()
        {
            base.Validate();
            if (IsValid && dateTimeControl != null && !dateTimeControl.IsValid)
            {
                IsValid = false;
                ErrorMessage = dateTimeControl.ErrorMessage;
            }
        }
    }

    public class BooleanField : BaseFieldControl
    {
        protected CheckBox checkBox;

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            if (ControlMode == SPControlMode.Display)
            {
                return;
            }
            checkBox = new CheckBox { ID = "BooleanField" };
            if (!IsPostBack)
            {
                checkBox.Checked = ItemFieldValue is bool && (bool)ItemFieldValue;
            }
            TemplateContainer.Controls.Add(checkBox);
        }

        public override object Value
        {
            get { EnsureChildControls(); return checkBox == null ? ItemFieldValue : checkBox.Checked; }
            set { EnsureChildControls(); if (checkBox != null) checkBox.Checked = value is bool && (bool)value; }
        }
    }

    public partial class BaseChoiceField : BaseFieldControl
    {
        /// <summary>The field's choices, as a table with ValueField and TextField columns.</summary>
        public virtual DataTable DataSource
        {
            get
            {
                DataTable table = new DataTable();
                table.Locale = CultureInfo.InvariantCulture;
                table.Columns.Add("ValueField");
                table.Columns.Add("TextField");
                SPFieldMultiChoice field = Field as SPFieldMultiChoice;
                if (field != null)
                {
                    if (!field.Required && field is SPFieldChoice && ControlMode != SPControlMode.Display)
                    {
                        table.Rows.Add(string.Empty, string.Empty);
                    }
                    foreach (string choice in field.Choices)
                    {
                        table.Rows.Add(choice, choice);
                    }
                }
                return table;
            }
        }
    }

    /// <summary>A choice column's control of one choice: a drop-down, or radio buttons (RadioButtonChoiceField).</summary>
    public class DropDownChoiceField : BaseChoiceField
    {
        private ListControl _choiceList;

        protected virtual ListControl CreateChoiceList()
        {
            return new DropDownList { ID = "DropDownChoice" };
        }

        /// <summary>Binds the list to the field's choices, selects the item's value on the first request.</summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            if (ControlMode == SPControlMode.Display)
            {
                return;
            }
            // Offers only the field's listed choices. In SharePoint, a choice field that allows
            // fill-in choices also shows a box for entering a value of one's own.
            _choiceList = CreateChoiceList();
            _choiceList.DataSource = DataSource;
            _choiceList.DataValueField = "ValueField";
            _choiceList.DataTextField = "TextField";
            _choiceList.DataBind();
            if (!IsPostBack && ItemFieldValue != null && _choiceList.Items.FindByValue(ItemFieldValue.ToString()) != null)
            {
                _choiceList.SelectedValue = ItemFieldValue.ToString();
            }
            TemplateContainer.Controls.Add(_choiceList);
        }

        public override object Value
        {
            get { EnsureChildControls(); return _choiceList == null ? ItemFieldValue : _choiceList.SelectedValue; }
            set { EnsureChildControls(); if (_choiceList != null) _choiceList.SelectedValue = Convert.ToString(value, CultureInfo.InvariantCulture); }
        }
    }

    public class RadioButtonChoiceField : DropDownChoiceField
    {
        protected override ListControl CreateChoiceList()
        {
            return new RadioButtonList { ID = "RadioButtonChoiceField" };
        }
    }

    /// <summary>A multiple choice column's control: a check box per choice (CheckBoxChoiceField).</summary>
    public class MultipleChoiceField : CheckBoxChoiceField
    {
    }

    public class LookupField : BaseFieldControl
    {
        protected DropDownList dropDownList;

        /// <summary>The items of the lookup's list, as a table with ValueField (id) and TextField columns.</summary>
        public virtual DataTable DataSource
        {
            get
            {
                DataTable table = new DataTable();
                table.Locale = CultureInfo.InvariantCulture;
                table.Columns.Add("ValueField", typeof(int));
                table.Columns.Add("TextField");
                SPFieldLookup field = Field as SPFieldLookup;
                if (field != null && !field.Required)
                {
                    table.Rows.Add(0, SPResource.GetString("LookupFieldNoneOption"));
                }
                SPList list = LookupList(field);
                if (list != null)
                {
                    foreach (SPListItem item in list.Items)
                    {
                        table.Rows.Add(item.ID, Convert.ToString(item[field.LookupField], CultureInfo.CurrentCulture));
                    }
                }
                return table;
            }
        }

        internal static SPList LookupList(SPFieldLookup field)
        {
            Guid listId;
            if (field == null || !Guid.TryParse(field.LookupList, out listId) || field.ParentList == null)
            {
                return null;
            }
            SPWeb web = field.ParentList.ParentWeb;
            if (field.LookupWebId != web.ID)
            {
                web = web.Site.OpenWeb(field.LookupWebId);
            }
            return web.Lists.GetList(listId, false);
        }

        /// <summary>The drop-down of the lookup's items, a direct child of the control (none for multiple values).</summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            if (ControlMode == SPControlMode.Display || Field is SPFieldLookup && ((SPFieldLookup)Field).AllowMultipleValues)
            {
                return;
            }
            dropDownList = new DropDownList { ID = "Lookup", DataTextField = "TextField", DataValueField = "ValueField" };
            dropDownList.DataSource = DataSource;
            dropDownList.DataBind();
            object current = ItemFieldValue;
            SPFieldLookupValue value = current is string ? new SPFieldLookupValue((string)current) : current as SPFieldLookupValue;
            if (!IsPostBack && value != null && dropDownList.Items.FindByValue(value.LookupId.ToString(CultureInfo.InvariantCulture)) != null)
            {
                dropDownList.SelectedValue = value.LookupId.ToString(CultureInfo.InvariantCulture);
            }
            Controls.Add(dropDownList);
        }

        /// <summary>The drop-down inside its outer element (which takes an id a caller adds before rendering).</summary>
        protected override void RenderFieldForInput(System.Web.UI.HtmlTextWriter output)
        {
            output.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Span);
            base.RenderFieldForInput(output);
            output.RenderEndTag();
        }

        /// <summary>The id of the item chosen (null for none).</summary>
        public override object Value
        {
            get
            {
                EnsureChildControls();
                if (dropDownList == null)
                {
                    return ItemFieldValue;
                }
                int id;
                return int.TryParse(dropDownList.SelectedValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out id) && id > 0 ? (object)id : null;
            }
            set
            {
                EnsureChildControls();
                SPFieldLookupValue lookup = value as SPFieldLookupValue;
                string id = lookup != null ? lookup.LookupId.ToString(CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
                if (dropDownList != null && dropDownList.Items.FindByValue(id ?? string.Empty) != null)
                {
                    dropDownList.SelectedValue = id;
                }
            }
        }
    }

    public class MultipleLookupField : BaseFieldControl
    {
        protected GroupedItemPicker picker;

        private List<int> _itemIds;

        /// <summary>
        /// The ids of the items the value holds: those the picker posted (one list for the request, so
        /// that ids added to it are shown), else the item's.
        /// </summary>
        public List<int> ItemIds
        {
            get
            {
                if (_itemIds != null)
                {
                    return _itemIds;
                }
                List<int> ids = new List<int>();
                if (picker != null && picker.Posted)
                {
                    foreach (string id in picker.SelectedIds)
                    {
                        int posted;
                        if (int.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out posted))
                        {
                            ids.Add(posted);
                        }
                    }
                    return _itemIds = ids;
                }
                object value = ItemFieldValue;
                SPFieldLookupValueCollection values = value is string ? new SPFieldLookupValueCollection((string)value) : value as SPFieldLookupValueCollection;
                if (values != null)
                {
                    foreach (SPFieldLookupValue v in values)
                    {
                        ids.Add(v.LookupId);
                    }
                }
                return ids;
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            if (ControlMode == SPControlMode.Display)
            {
                return;
            }
            picker = new GroupedItemPicker { ID = "MultiLookupPicker" };
            SPFieldLookup field = Field as SPFieldLookup;
            SPList list = LookupField.LookupList(field);
            if (list != null)
            {
                List<int> ids = ItemIds;
                foreach (SPListItem item in list.Items)
                {
                    string text = Convert.ToString(item[field.LookupField], CultureInfo.CurrentCulture);
                    string id = item.ID.ToString(CultureInfo.InvariantCulture);
                    picker.AddItem(id, text, string.Empty, string.Empty);
                    if (!IsPostBack && ids.Contains(item.ID))
                    {
                        picker.AddSelectedItem(id, text, string.Empty, string.Empty);
                    }
                }
            }
            TemplateContainer.Controls.Add(picker);
        }

        public override object Value
        {
            get
            {
                EnsureChildControls();
                if (picker == null)
                {
                    return ItemFieldValue;
                }
                SPFieldLookupValueCollection values = new SPFieldLookupValueCollection();
                foreach (string id in picker.SelectedIds)
                {
                    values.Add(new SPFieldLookupValue(int.Parse(id, CultureInfo.InvariantCulture), picker.TextOf(id)));
                }
                return values.Count == 0 ? null : values;
            }
            set { }
        }
    }

    /// <summary>
    /// Names are typed into a plain text box and are resolved only when Value is read. SharePoint's
    /// UserField instead hosts a people picker, which checks names in the form itself.
    /// </summary>
    public class UserField : BaseTextField
    {
        /// <summary>Login names or display names, separated by ';', resolved to the site's users.</summary>
        public override object Value
        {
            get
            {
                string text = base.Value as string;
                if (text == null)
                {
                    return base.Value;
                }
                SPFieldUserValueCollection users = new SPFieldUserValueCollection();
                foreach (string name in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    SPUser user = Web.EnsureUser(name.Trim());
                    users.Add(new SPFieldUserValue(Web, user.ID, user.Name));
                }
                if (users.Count == 0)
                {
                    return null;
                }
                SPFieldUser field = Field as SPFieldUser;
                return field != null && field.AllowMultipleValues ? (object)users : users[0];
            }
            set { base.Value = value; }
        }

        public override void Validate()
        {
            try
            {
                base.Validate();
            }
            catch (SPException e)
            {
                IsValid = false;
                ErrorMessage = e.Message;
            }
        }
    }

    public class UrlField : BaseFieldControl
    {
        protected TextBox urlBox;
        protected TextBox descriptionBox;

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            if (ControlMode == SPControlMode.Display)
            {
                return;
            }
            urlBox = new TextBox { ID = "UrlFieldUrl", CssClass = "ms-long" };
            descriptionBox = new TextBox { ID = "UrlFieldDescription", CssClass = "ms-long" };
            SPFieldUrlValue current = ItemFieldValue is string ? new SPFieldUrlValue((string)ItemFieldValue) : ItemFieldValue as SPFieldUrlValue;
            if (!IsPostBack && current != null)
            {
                urlBox.Text = current.Url;
                descriptionBox.Text = current.Description;
            }
            TemplateContainer.Controls.Add(urlBox);
            TemplateContainer.Controls.Add(descriptionBox);
        }

        public override object Value
        {
            get
            {
                EnsureChildControls();
                if (urlBox == null)
                {
                    return ItemFieldValue;
                }
                return urlBox.Text.Length == 0 ? null : new SPFieldUrlValue { Url = urlBox.Text, Description = descriptionBox.Text };
            }
            set { }
        }
    }
}
