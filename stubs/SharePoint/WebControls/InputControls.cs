// Stand-in for SharePoint's input controls: a date and time picker (plain text inputs) and the
// two-list item picker (a multi-select list of candidates and one of the selected items).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Web;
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

        /// <summary>
        /// Builds two plain text boxes, one for the date and one for the time. SharePoint's
        /// DateTimeControl instead shows a date box with a calendar button and drop-downs for the
        /// hour and the minute.
        /// </summary>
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

    /// <summary>
    /// SharePoint's two-list picker: the candidates and the selected items in two selects (the
    /// controls named by CandidateControlId and ResultControlId, or its own), moved by groupeditempicker.js.
    /// The choices and the selection go to the browser and back in three hidden inputs.
    /// </summary>
    public class GroupedItemPicker : WebControl, INamingContainer, IPostBackDataHandler
    {
        private readonly List<string[]> _choices = new List<string[]>();
        private readonly List<string[]> _selected = new List<string[]>();
        private bool _posted;

        public string CandidateControlId { get; set; }

        public string ResultControlId { get; set; }

        public string AddButtonId { get; set; }

        public string RemoveButtonId { get; set; }

        public string GroupControlId { get; set; }

        public string DescriptionControlId { get; set; }

        /// <summary>Whether the selection came from the posted form.</summary>
        internal bool Posted { get { return _posted; } }

        /// <summary>The ids of the selected items, in their order.</summary>
        public List<string> SelectedIds
        {
            get { return _selected.ConvertAll(item => item[0]); }
        }

        internal string TextOf(string id)
        {
            string[] item = _choices.Find(c => c[0] == id) ?? _selected.Find(c => c[0] == id);
            return item == null ? id : item[1];
        }

        public void AddItem(string key, string text, string description, string group)
        {
            _choices.Add(new[] { key, text, description ?? string.Empty, group ?? string.Empty });
        }

        public void AddSelectedItem(string key, string text)
        {
            AddSelectedItem(key, text, string.Empty, string.Empty);
        }

        public void AddSelectedItem(string key, string text, string description, string group)
        {
            if (!_posted && !_selected.Exists(item => item[0] == key))
            {
                _selected.Add(new[] { key, text });
            }
        }

        /// <summary>Empties the candidates; a posted selection stays where it is a candidate again.</summary>
        public void Clear()
        {
            _choices.Clear();
            if (!_posted)
            {
                _selected.Clear();
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Page != null)
            {
                Page.RegisterRequiresPostBack(this);
            }
        }

        protected override void CreateChildControls()
        {
            if (string.IsNullOrEmpty(CandidateControlId))
            {
                // Its own lists and buttons, when the page gives none.
                Controls.Add(new SPHtmlSelect { ID = "Candidates", Multiple = true, Size = 8, Width = 143 });
                Controls.Add(new System.Web.UI.HtmlControls.HtmlButton { ID = "Add", InnerText = "Add >" });
                Controls.Add(new System.Web.UI.HtmlControls.HtmlButton { ID = "Remove", InnerText = "< Remove" });
                Controls.Add(new SPHtmlSelect { ID = "Selected", Multiple = true, Size = 8, Width = 143 });
                CandidateControlId = "Candidates";
                ResultControlId = "Selected";
                AddButtonId = "Add";
                RemoveButtonId = "Remove";
            }
        }

        private Control Find(string id)
        {
            EnsureChildControls();
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            for (Control scope = this; scope != null; scope = scope.NamingContainer)
            {
                Control found = scope.FindControl(id);
                if (found != null)
                {
                    return found;
                }
                if (scope.NamingContainer == scope)
                {
                    break;
                }
            }
            return null;
        }

        public bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            string current = postCollection[UniqueID];
            // Choices the page does not add again come back in the data field they were rendered in.
            List<string> data = _choices.Count == 0 ? Tokens(postCollection[UniqueID + "$data"]) : new List<string>();
            for (int i = 0; i + 3 < data.Count; i += 4)
            {
                _choices.Add(data.GetRange(i, 4).ToArray());
            }
            if (current != null)
            {
                _selected.Clear();
                List<string> tokens = Tokens(current);
                for (int i = 0; i + 1 < tokens.Count; i += 2)
                {
                    _selected.Add(new[] { tokens[i], tokens[i + 1] });
                }
                _posted = true;
            }
            return false;
        }

        public void RaisePostDataChangedEvent()
        {
        }

        private static List<string> Tokens(string text)
        {
            List<string> tokens = new List<string>();
            if (string.IsNullOrEmpty(text))
            {
                return tokens;
            }
            StringBuilder token = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '|' && i + 1 < text.Length && text[i + 1] == 't')
                {
                    tokens.Add(token.ToString());
                    token.Length = 0;
                    i++;
                }
                else if (text[i] == '|' && i + 1 < text.Length && text[i + 1] == '|')
                {
                    token.Append('|');
                    i++;
                }
                else
                {
                    token.Append(text[i]);
                }
            }
            tokens.Add(token.ToString());
            return tokens;
        }

        private static string Join(IEnumerable<string> tokens)
        {
            List<string> escaped = new List<string>();
            foreach (string token in tokens)
            {
                escaped.Add((token ?? string.Empty).Replace("|", "||"));
            }
            return string.Join("|t", escaped.ToArray());
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Control candidate = Find(CandidateControlId), result = Find(ResultControlId), add = Find(AddButtonId), remove = Find(RemoveButtonId);
            Control group = Find(GroupControlId), description = Find(DescriptionControlId);
            if (candidate == null || result == null || add == null || remove == null)
            {
                return;
            }
            ScriptLink.Register(Page, "groupeditempicker.js", false);
            string m = ClientID + "_m";
            Page.ClientScript.RegisterClientScriptBlock(typeof(GroupedItemPicker), ClientID + "_cs", "var " + m + " = new Object();", true);
            Page.ClientScript.RegisterStartupScript(typeof(GroupedItemPicker), ClientID + "_startup", string.Format(
                "GipInitializeGroup({0},\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\",\"{7}_data\",\"{7}_initial\",\"{7}\",0,true,{8});",
                m, group == null ? string.Empty : group.ClientID, candidate.ClientID, result.ClientID, description == null ? string.Empty : description.ClientID,
                add.ClientID, remove.ClientID, ClientID, _posted ? "false" : "true"), true);
            SetAttribute(group, "onchange", "GipRefreshGroup(" + m + ");");
            SetAttribute(candidate, "onchange", "GipSelectCandidateItems(" + m + ");");
            SetAttribute(candidate, "ondblclick", "GipAddSelectedItems(" + m + "); return false");
            SetAttribute(add, "onclick", "GipAddSelectedItems(" + m + "); return false");
            SetAttribute(result, "onchange", "GipSelectResultItems(" + m + ");");
            SetAttribute(result, "ondblclick", "GipRemoveSelectedItems(" + m + "); return false");
            SetAttribute(remove, "onclick", "GipRemoveSelectedItems(" + m + "); return false");
        }

        private static void SetAttribute(Control control, string name, string script)
        {
            IAttributeAccessor accessor = control as IAttributeAccessor;
            if (accessor != null)
            {
                accessor.SetAttribute(name, script);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            List<string> data = new List<string>();
            foreach (string[] choice in _choices)
            {
                data.AddRange(choice);
            }
            if (_posted)
            {
                _selected.RemoveAll(item => !_choices.Exists(choice => choice[0] == item[0]));
            }
            List<string> selected = new List<string>();
            foreach (string[] item in _selected)
            {
                selected.AddRange(item);
            }
            string current = Join(selected);
            writer.Write("<input type=\"hidden\" id=\"" + ClientID + "\" name=\"" + UniqueID + "\" value=\"" + HttpUtility.HtmlAttributeEncode(current) + "\" />");
            writer.Write("<input type=\"hidden\" id=\"" + ClientID + "_data\" name=\"" + UniqueID + "$data\" value=\"" + HttpUtility.HtmlAttributeEncode(Join(data)) + "\" />");
            writer.Write("<input type=\"hidden\" id=\"" + ClientID + "_initial\" name=\"" + UniqueID + "$initial\" value=\"" + HttpUtility.HtmlAttributeEncode(current) + "\" />");
            RenderChildren(writer);
        }
    }
}
