// Stand-in for SharePoint's input controls: a date and time picker (plain text inputs) and the
// two-list item picker (a multi-select list of candidates and one of the selected items).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public class DateTimeControl : WebControl, INamingContainer
    {
        private TextBox _date;
        private TextBox _time;
        private DateTime? _selected;

        public bool DateOnly { get; set; }

        public bool IsRequiredField { get; set; }

        public string ErrorMessage { get; private set; }

        public bool IsValid
        {
            get
            {
                EnsureChildControls();
                ErrorMessage = null;
                if (_date.Text.Trim().Length == 0)
                {
                    return !IsRequiredField;
                }
                DateTime parsed;
                if (!DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out parsed))
                {
                    ErrorMessage = "You must specify a valid date within the range of 1/1/1900 and 12/31/8900.";
                    return false;
                }
                return true;
            }
        }

        public bool IsDateEmpty
        {
            get { EnsureChildControls(); return _date.Text.Trim().Length == 0; }
        }

        private string Text
        {
            get { return DateOnly || _time.Text.Trim().Length == 0 ? _date.Text : _date.Text + " " + _time.Text; }
        }

        public DateTime SelectedDate
        {
            get
            {
                EnsureChildControls();
                DateTime parsed;
                return DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out parsed) ? parsed : (_selected ?? DateTime.Now);
            }
            set
            {
                EnsureChildControls();
                _selected = value;
                _date.Text = value.ToString("d", CultureInfo.CurrentCulture);
                _time.Text = value.ToString("t", CultureInfo.CurrentCulture);
            }
        }

        public void ClearSelection()
        {
            EnsureChildControls();
            _date.Text = string.Empty;
            _time.Text = string.Empty;
        }

        protected override void CreateChildControls()
        {
            _date = new TextBox { ID = ID + "Date", CssClass = "ms-input", Columns = 12 };
            _time = new TextBox { ID = ID + "Time", CssClass = "ms-input", Columns = 6 };
            Controls.Add(_date);
            Controls.Add(_time);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            EnsureChildControls();
            _time.Visible = !DateOnly;
            base.Render(writer);
        }
    }

    public class GroupedItemPicker : WebControl, INamingContainer, IPostBackDataHandler
    {
        private readonly List<string[]> _candidates = new List<string[]>();
        private readonly List<string> _selected = new List<string>();

        public string CandidateControlId { get; set; }

        public string ResultControlId { get; set; }

        public string AddButtonId { get; set; }

        public string RemoveButtonId { get; set; }

        public string ButtonUpId { get; set; }

        public string ButtonDownId { get; set; }

        /// <summary>The ids of the selected items, in their order.</summary>
        public IList<string> SelectedIds { get { return _selected; } }

        internal string TextOf(string id)
        {
            string[] candidate = _candidates.Find(c => c[0] == id);
            return candidate == null ? id : candidate[1];
        }

        public void AddItem(string key, string text, string description, string group)
        {
            _candidates.Add(new[] { key, text, description, group });
        }

        public void AddSelectedItem(string key, string text)
        {
            AddSelectedItem(key, text, string.Empty, string.Empty);
        }

        public void AddSelectedItem(string key, string text, string description, string group)
        {
            if (!_selected.Contains(key))
            {
                _selected.Add(key);
            }
            if (!_candidates.Exists(c => c[0] == key))
            {
                AddItem(key, text, description, group);
            }
        }

        public void Clear()
        {
            _candidates.Clear();
            _selected.Clear();
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Page != null)
            {
                Page.RegisterRequiresPostBack(this);
            }
        }

        public bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            string[] values = postCollection.GetValues(UniqueID);
            _selected.Clear();
            if (values != null)
            {
                _selected.AddRange(values);
            }
            return false;
        }

        public void RaisePostDataChangedEvent()
        {
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute("multiple", "multiple");
            writer.AddAttribute(HtmlTextWriterAttribute.Size, "8");
            writer.RenderBeginTag(HtmlTextWriterTag.Select);
            foreach (string[] candidate in _candidates)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Value, candidate[0]);
                if (_selected.Contains(candidate[0]))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
                }
                writer.RenderBeginTag(HtmlTextWriterTag.Option);
                writer.WriteEncodedText(candidate[1]);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }
    }
}
