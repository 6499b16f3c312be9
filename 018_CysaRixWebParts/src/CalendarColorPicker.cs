/*
 * A composite web control for choosing an item color: either one fixed color from a color
 * dropdown, or, when its checkbox is ticked, a column whose values decide the color.
 * CreateChildControls lays the parts out in a three-row table: the color picker, the checkbox, and
 * an indented dropdown of columns. The column row is shown or hidden in the browser as the box is
 * clicked, and again on the server in OnPreRender. Every public property calls EnsureChildControls
 * first, so it works before or after Init. The column dropdown is filled by SetColorColumns from a
 * list's choice and calculated fields, or by SetColorSQLColumns from SQL text and char columns;
 * both first call ResetColorColumns.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Drawing;

namespace CysaRix.WebParts
{
    using Resources.RunTime;

    using CysaRix.SharePoint.Common;
    using System.Web.UI;
    using CysaRix.SharePoint.Common.Common;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using Microsoft.SharePoint;

    [CLSCompliant(false)]
    public class CalendarColorPicker : WebControl
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            _color = new ColorDropDownList();
            _color.ID = ID + "_color";

            _check = new CheckBox();
            _check.ID = ID + "_check";
           
            // Used below as rows 0 to 2 with one cell each: row 0 holds the color picker, row 1
            // the checkbox, row 2 the column dropdown.
            _tableRoot = new HtmlTableEx(3, 1);
            _tableRoot.Style[HtmlTextWriterStyle.Width] = "100%";
            _tableRoot.Rows[1].ID = ID + "RowStatic";
            _tableRoot.Rows[2].ID = ID + "RowDynamic";
            
            // The table is added to Controls before the script below reads a row's ClientID, so
            // that ID carries this control's naming prefix.
            Controls.Add(_tableRoot);

            _check.Attributes["class"] = "checkButton";
            _check.Text = CysaRix_ProfessionalCalendar.Text_DynamicGenerateColor;
            // Shows or hides row 2 in the browser as the box is clicked, without a postback.
            _check.Attributes["onclick"] = string.Format("document.getElementById('{0}').style.display= this.checked? '': 'none';", _tableRoot.Rows[2].ClientID);
            _check.Checked = false;

            _color.UserDefinedText = CysaRix_ProfessionalCalendar.Text_UseDefault;
            _color.AllowUserDefinedColor = true;

            _listColumns = new DropDownList();
            _listColumns.ID = ID + "_columns";

            _tableRoot.Rows[0].Cells[0].Controls.Add(_color);
            _tableRoot.Rows[1].Cells[0].Controls.Add(_check);
            _tableRoot.Rows[2].Cells[0].Controls.Add(_listColumns);

            HtmlTableCell cell = _tableRoot.Rows[2].Cells[0];
            cell.Style[HtmlTextWriterStyle.PaddingLeft] = "20px";
            cell.Style[HtmlTextWriterStyle.PaddingTop] = "5px";
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            
            // Matches the server-rendered display of row 2 to the checkbox state, for example
            // after a postback with the box ticked, since the onclick script only runs on later
            // clicks.
            _tableRoot.Rows[2].Style[HtmlTextWriterStyle.Display] = _check.Checked ? "" : "none";
        }

        public bool ShowColumnsList
        {
            get
            {
                EnsureChildControls();
                return _listColumns.Visible;
            }
            set
            {
                EnsureChildControls();
                _listColumns.Visible = value;
                // Turning the column list off also hides the checkbox row and the dynamic row,
                // leaving only the color picker; the getter reports only the dropdown's own
                // visibility.
                _tableRoot.Rows[1].Visible= value;
                _tableRoot.Rows[2].Visible = value;
            }
        }

        public Color StaticColor
        {
            get { EnsureChildControls(); return _color.SelectedColor; }
            set { EnsureChildControls(); _color.SelectedColor = value; }
        }

        public string DynamicColorFieldName
        {
            get
            {
                EnsureChildControls();
                return _listColumns.SelectedValue;
            }
            set
            {
                EnsureChildControls();
                // A shared page helper selects the value rather than setting SelectedValue
                // directly.
                CalendarPickerPage.SetDropDownSelectedValue(_listColumns, value);
            }
        }

        public bool UseColorFromColumns
        {
            get { EnsureChildControls(); return _check.Checked; }
            set { EnsureChildControls(); _check.Checked = value; }
        }

        CheckBox _check;
        ColorDropDownList _color;
        DropDownList _listColumns;
        HtmlTable _tableRoot;

        internal void ResetColorColumns()
        {
            CalendarPickerPage.ResetDropDownColumn(_listColumns, true);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        internal void SetColorColumns(CalendarSourceListOpener opener, String listId)
        {
            ResetColorColumns();
            // Fields are added inside the callback that OpenList receives with the opened list.
            opener.OpenList(listId, list =>
            {
                    foreach (object item in CalendarPickerPage.SortFields(list.Fields, Context))
                    {
                        // A field that is not an SPField becomes null, fails both type tests and
                        // is skipped.
                        SPField fld = item as SPField;
                        if ((fld is SPFieldChoice) ||
                           (fld is SPFieldCalculated))
                        {
                            String name = fld.GetFieldDisplayNameForUser();
                            // The display name is shown and the internal name is kept as the
                            // value, so DynamicColorFieldName returns the internal name.
                            _listColumns.Items.Add(new ListItem(name, fld.InternalName));
                        }
                    }
            });
        }

        internal void SetColorSQLColumns(List<KeyValuePair<String, String>> sqlColumns)
        {
            ResetColorColumns();

            for (int i = 0; i < sqlColumns.Count; i++)
            {
                KeyValuePair<String, String> kp = sqlColumns[i];

                String fieldName = kp.Key;
                String fieldType = kp.Value;
                // This is a case-sensitive substring test on the type name: "nvarchar" and "ntext"
                // match, "int" and "datetime" do not. A null type throws here.
                if ((-1 != fieldType.IndexOf("text")) || (-1 != fieldType.IndexOf("char")))
                {
                    _listColumns.Items.Add(new ListItem(fieldName, fieldName));
                }
            }
        }
    }
}
