// Stand-in for SharePoint's picker dialog framework (what Picker.aspx hosts): a query control that
// searches (a text and a column), a result control that lists the rows found, and the entity
// editor of the page that opened it, which turns the chosen rows into entities.
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// Links a picker's query and result controls through the dialog: the constructor gives each a
    /// back reference, and CreateChildControls, forced in OnInit, adds both as children. The query
    /// control's search button, or its first render when the dialog holds no Results, calls
    /// IssueQuery with page 0 and size 100. TableResultControl renders the dialog's Results and
    /// asks the query control's GetEntity for each row's key and text.
    /// </summary>
    public class PickerDialog : WebControl, INamingContainer
    {
        protected PickerDialog(PickerQueryControlBase query, PickerResultControlBase result, EntityEditorWithPicker editor)
        {
            QueryControl = query;
            ResultControl = result;
            EditorControl = editor;
            query.PickerDialog = this;
            result.PickerDialog = this;
        }

        public PickerQueryControlBase QueryControl { get; private set; }

        public PickerResultControlBase ResultControl { get; private set; }

        public EntityEditorWithPicker EditorControl { get; private set; }

        /// <summary>What the opening editor passed (its CustomProperty), from the request.</summary>
        public string CustomProperty
        {
            get { return EditorControl.CustomProperty ?? (Context == null ? null : Context.Request.QueryString["CustomProperty"]); }
            set { EditorControl.CustomProperty = value; }
        }

        public DataTable Results { get; set; }

        protected override void CreateChildControls()
        {
            QueryControl.ID = "queryControl";
            ResultControl.ID = "resultControl";
            Controls.Add(QueryControl);
            Controls.Add(ResultControl);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
        }
    }

    public abstract class PickerQueryControlBase : WebControl, INamingContainer
    {
        public PickerDialog PickerDialog { get; internal set; }

        protected abstract int IssueQuery(string search, string groupName, int pageIndex, int pageSize);

        public abstract PickerEntity GetEntity(DataRow dr);

        internal int Run(string search, string groupName)
        {
            return IssueQuery(search, groupName, 0, 100);
        }
    }

    /// <summary>A search box, a column to search and a search button.</summary>
    public class SimpleQueryControl : PickerQueryControlBase
    {
        private readonly ArrayList _searchColumnNames = new ArrayList();
        private TextBox _text;
        private DropDownList _column;

        public ArrayList SearchColumnNames { get { return _searchColumnNames; } }

        public DropDownList ColumnList { get { EnsureChildControls(); return _column; } }

        protected override int IssueQuery(string search, string groupName, int pageIndex, int pageSize)
        {
            return 0;
        }

        public override PickerEntity GetEntity(DataRow dr)
        {
            return new PickerEntity { Key = Convert.ToString(dr[0]), DisplayText = Convert.ToString(dr[0]), IsResolved = true };
        }

        protected override void CreateChildControls()
        {
            _text = new TextBox { ID = "queryTextBox" };
            _column = new DropDownList { ID = "dropDownList" };
            Button search = new Button { ID = "queryButton", Text = "Search" };
            search.Click += delegate { Run(_text.Text, _column.SelectedValue); };
            Controls.Add(_text);
            Controls.Add(_column);
            Controls.Add(search);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (_column.Items.Count == 0)
            {
                foreach (string name in _searchColumnNames)
                {
                    _column.Items.Add(name);
                }
            }
            if (!Page.IsPostBack && PickerDialog.Results == null)
            {
                Run(string.Empty, _column.SelectedValue);
            }
        }
    }

    public abstract class PickerResultControlBase : WebControl, INamingContainer
    {
        public PickerDialog PickerDialog { get; internal set; }
    }

    /// <summary>The rows found, one per line, with the columns named; a click picks a row's entity.</summary>
    public class TableResultControl : PickerResultControlBase
    {
        private readonly ArrayList _columnDisplayNames = new ArrayList();
        private readonly ArrayList _columnNames = new ArrayList();
        private readonly ArrayList _columnWidths = new ArrayList();

        public ArrayList ColumnDisplayNames { get { return _columnDisplayNames; } }

        public ArrayList ColumnNames { get { return _columnNames; } }

        public ArrayList ColumnWidths { get { return _columnWidths; } }

        protected override void Render(HtmlTextWriter writer)
        {
            DataTable results = PickerDialog.Results;
            writer.Write("<table class=\"ms-pickerresulttable\" id=\"" + ClientID + "\"><tr>");
            foreach (string name in _columnDisplayNames)
            {
                writer.Write("<th>" + HttpUtility.HtmlEncode(name) + "</th>");
            }
            writer.Write("</tr>");
            if (results != null)
            {
                foreach (DataRow row in results.Rows)
                {
                    PickerEntity entity = PickerDialog.QueryControl.GetEntity(row);
                    writer.Write("<tr class=\"ms-pickerresultrow\" data-key=\"" + HttpUtility.HtmlAttributeEncode(entity.Key)
                        + "\" data-text=\"" + HttpUtility.HtmlAttributeEncode(entity.DisplayText) + "\">");
                    foreach (string name in _columnNames)
                    {
                        writer.Write("<td>" + HttpUtility.HtmlEncode(results.Columns.Contains(name) ? Convert.ToString(row[name]) : string.Empty) + "</td>");
                    }
                    writer.Write("</tr>");
                }
            }
            writer.Write("</table>");
        }
    }

    public interface IFieldEditor
    {
        bool DisplayAsNewSection { get; }

        void InitializeWithField(SPField field);

        void OnSaveChange(SPField field, bool isNewField);
    }

    public class SPHtmlSelect : System.Web.UI.HtmlControls.HtmlSelect
    {
        /// <summary>Width in pixels (0: as the browser sizes it).</summary>
        public int Width
        {
            get { int width; return int.TryParse((Style["width"] ?? string.Empty).Replace("px", string.Empty), out width) ? width : 0; }
            set { Style["width"] = value + "px"; }
        }

        public int Height
        {
            get { int height; return int.TryParse((Style["height"] ?? string.Empty).Replace("px", string.Empty), out height) ? height : 0; }
            set { Style["height"] = value + "px"; }
        }
    }
}
