/*
 * Renders the conversion UI. When the helper has no field, it shows a drop-down of the list's
 * convertible columns and a button; otherwise it shows the button alone. The browser asks for
 * confirmation on click, then the chosen column goes to ConvertToCysaRixColumn, or the helper's
 * field goes to ConvertToCustomColumn. Child controls are built in OnLoad, and OnPreRender keeps
 * the button disabled until a real column is picked.
 */
namespace CysaRix.SharePoint.Common;
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using System.Web.UI.WebControls;
using System.Web.UI;
using Microsoft.SharePoint.WebControls;
using System.Web;

internal class FieldConverter : WebControl
{
    private Button _btnConvert;
    private DropDownList _columns;
    private System.Web.UI.HtmlControls.HtmlTable _table;

    private ConvertFieldHelper _params;

    public FieldConverter(ConvertFieldHelper convertParams)
    {
        _params = convertParams;
    }

    protected override HtmlTextWriterTag TagKey
    {
        get
        {
            return HtmlTextWriterTag.Div;
        }
    }

    protected override void OnLoad(EventArgs e)
    {
        // Builds the children before the base OnLoad, so the posted selection and button click
        // reach controls that already exist.
        this.EnsureChildControls();
        base.OnLoad(e);
    }

    protected override void CreateChildControls()
    {
        base.CreateChildControls();

        TryCatch.Run(delegate
        {
            _table = new System.Web.UI.HtmlControls.HtmlTable();
            _table.ID = this.ID + "_tbl";
            _table.Attributes["class"] = "ms-authoringcontrols";
            _table.CellPadding = 1;
            _table.CellSpacing = 1;

            if (this.IsNewField)
            {
                System.Web.UI.HtmlControls.HtmlTableCell cell0 = this.AddRowWithCell();
                this._columns = new DropDownList();
                this._columns.CssClass = "ms-input";
                // Index 0 is a prompt with no column behind it; later code treats only a
                // SelectedIndex above 0 as a real choice.
                this._columns.Items.Add(this._params.Convert_ListColumns_SelectColumn);
                Utility.GoToAllFields(_params.List.Fields, delegate(SPField field)
                {
                    // Keeps only fields the helper accepts for conversion. The option value is the
                    // internal name used to look the field up again on click.
                    if (null != field && _params.CanFieldBeConvertedToCysaRixColumn(field))
                    {
                        ListItem selColOption = new ListItem(field.Title, field.InternalName);
                        this._columns.Items.Add(selColOption);
                    }
                });

                cell0.Controls.Add(this._columns);
            }

            // When choosing a column, the button becomes a second cell in the drop-down's row;
            // otherwise it gets a row of its own.
            System.Web.UI.HtmlControls.HtmlTableCell cell = ( this.IsNewField ) ? this.AddCell(this._table.Rows[0]) : this.AddRowWithCell();
            this._btnConvert = new Button();
            this._btnConvert.ID = "BtnConvert";
            this._btnConvert.Text = this._params.Convert_ButtonText;
            this._btnConvert.CausesValidation = false;
            this._btnConvert.CssClass = "ms-ButtonHeightWidth2";
            this._btnConvert.Click += new EventHandler(this.BtnConvert_Click);
            // The message is JavaScript-encoded. Cancelling the confirm returns false, which stops
            // the postback.
            this._btnConvert.Attributes["onclick"] = string.Format("return confirm('{0}')", SPHttpUtility.EcmaScriptStringLiteralEncode(this._params.Convert_ConfirmMessage));

            cell.Controls.Add(this._btnConvert);

            this.Controls.Add(this._table);
        });
    }

    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        TryCatch.Run(delegate
        {
            if (null == _params.Field)
            {
                // The rendered state matches the selection: with the prompt (index 0) selected the
                // button is disabled, and any later item enables it.
                if ( 0 < this._columns.SelectedIndex ) this._btnConvert.Attributes.Remove("disabled"); else this._btnConvert.Attributes["disabled"] = "disabled";
                // Client script repeats the same rule on each change, so the button toggles
                // without a postback.
                this._columns.Attributes["onchange"] = string.Format("document.getElementById('{0}').disabled = ( 0 < this.selectedIndex ) ? '' : 'disabled';", this._btnConvert.ClientID);
            }
        });
    }

    #region Private
    
    void BtnConvert_Click(object sender, EventArgs e)
    {
        TryCatch.Run(delegate
        {
            if (this.IsNewField)
            {
                // The prompt, or a column name that no longer resolves to a field, leads to no
                // conversion.
                if (0 < this._columns.SelectedIndex)
                {
                    string selColName = this._columns.SelectedValue;
                    SPField field = Utility.GetFieldByInternalName(this._params.List.Fields, selColName);

                    if (null != field)
                    {
                        _params.ConvertToCysaRixColumn(field);
                    }
                }
            }
            else
            {
                this._params.ConvertToCustomColumn(this._params.Field);
            }
        });
    }

    /// <summary>
    /// True when the helper has no field, which switches the control into column-picking mode.
    /// </summary>
    bool IsNewField
    {
        get
        {
            return null == _params.Field;
        }
    }
    

    System.Web.UI.HtmlControls.HtmlTableCell AddRowWithCell()
    {
        System.Web.UI.HtmlControls.HtmlTableRow row = new System.Web.UI.HtmlControls.HtmlTableRow();
        this._table.Rows.Add(row);
        return this.AddCell(row);
    }

    System.Web.UI.HtmlControls.HtmlTableCell AddCell(System.Web.UI.HtmlControls.HtmlTableRow row)
    {
        System.Web.UI.HtmlControls.HtmlTableCell cell = new System.Web.UI.HtmlControls.HtmlTableCell();
        cell.Attributes["class"] = "ms-authoringcontrols";
        row.Cells.Add(cell);
        return cell;
    }
    
    
    #endregion
}
