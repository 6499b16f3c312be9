/*
 * Renders an editable grid of categories inside a div, keeping the category list in view state and
 * rebuilding the grid from it on every request. On load, EnsureChildControls builds the grid from
 * the stored list so that posted values land in controls with matching IDs. Each button handler
 * first copies the posted names and colors back into the list, then changes the list. OnPreRender
 * redraws the grid from the changed list. Grid rows and list entries correspond by position, with
 * the header row offset by one. The Add and Delete controls exist only while AllowCategoriesAdding
 * is true.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.UI.Design;
using CysaRix.SharePoint.Common;
using CysaRix.SiteColumns.Resources.RunTime;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.SiteColumns
{
    public class CategoryTable:WebControl
    {

        private Table m_Table = null;

        /// <summary>
        /// Per-request flag, not kept in view state; once set, non-forced loads skip re-reading the
        /// grid.
        /// </summary>
        private bool _categoryLoaded = false;

        public List<CategoryElement> Categories
        {
            get
            {
                return GetCategories(false);
            }
        }

        /// <summary>
        /// Only syncs from the grid when the list is non-empty, so an empty list is returned
        /// without building child controls. With force false, the grid is read at most once per
        /// request.
        /// </summary>
        public List<CategoryElement> GetCategories(bool force)
        {
            if (CategoriesInternal.Count > 0)
            {

                EnsureLoadCategoriesFromTable(force);
            }
            return CategoriesInternal;
        }

        /// <summary>
        /// Defaults to true and writes that default into view state on first read, so later reads
        /// are stable across postbacks.
        /// </summary>
        public bool AllowCategoriesAdding
        {
            get
            {
                if (ViewState["AllowCategoriesAdding"] == null)
                {
                    ViewState["AllowCategoriesAdding"] = true;
                }

                return (bool)ViewState["AllowCategoriesAdding"];
            }
            set
            {
                ViewState["AllowCategoriesAdding"] = value;
            }
        }
        /// <summary>
        /// Hides this property of the base class and only sets CSS display. The control still
        /// renders and posts its fields back, unlike setting the server-side Visible to false.
        /// </summary>
        public new bool Visible
        {
            set
            {
                if (value)
                {
                    this.Style.Add(HtmlTextWriterStyle.Display, "block");
                }
                else
                {
                    this.Style.Add(HtmlTextWriterStyle.Display, "none");
                }
            }
        }

        /// <summary>
        /// Created lazily with capacity 4; this list is the single source for both rendering and
        /// the values returned to callers.
        /// </summary>
        private List<CategoryElement> CategoriesInternal
        {
            get
            {
                if (ViewState["Categories"] == null)
                {
                    ViewState["Categories"] = new List<CategoryElement>(4);
                }
                return (List<CategoryElement>)ViewState["Categories"];
            }
            set
            {
                ViewState["Categories"] = value;
            }
        }

        public CategoryTable()
        {

        }
        /// <summary>
        /// The forced load must run before the add, or text typed into existing rows since the last
        /// postback would be lost when PreRender redraws from the list.
        /// </summary>
        void btnAddNewCategory_Click(object sender, System.EventArgs e)
        {
            EnsureLoadCategoriesFromTable(true);
            CategoryElement newCategoryElement = new CategoryElement("Type category");
            AddCategory(newCategoryElement);
        }
        /// <summary>
        /// CommandArgument carries the category Id set in AddRow, not a row index, so the match
        /// stays correct after reordering. Only the first matching entry is removed.
        /// </summary>
        void btnDelete_Click(object sender, System.EventArgs e)
        {
            EnsureLoadCategoriesFromTable(true);
            LinkButton button = sender as LinkButton;
            for (int i = 0; i < CategoriesInternal.Count; i++)
            {
                if (CategoriesInternal[i].Id == button.CommandArgument)
                {
                    CategoriesInternal.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// CommandArgument is the row index at render time. For example, index 0 with "Up" gives
        /// -1, which fails the range test, so nothing moves. Index 1 with "Down" in a three-item
        /// list gives 2 and swaps entries 1 and 2. Any other command name leaves toIndex equal and
        /// does nothing.
        /// </summary>
        void BtnUpDown_Click(object sender, CommandEventArgs e)
        {
            EnsureLoadCategoriesFromTable(true);
            string action = e.CommandName;
            int categoryIndex;

            if (Int32.TryParse(e.CommandArgument.ToString(), out categoryIndex))
            {
                if (0 <= categoryIndex && categoryIndex < CategoriesInternal.Count)
                {
                    int toIndex = categoryIndex;
                    switch (action)
                    {
                        case "Up":
                            toIndex--;
                            break;
                        case "Down":
                            toIndex++;
                            break;
                    }

                    if (toIndex != categoryIndex && 0 <= toIndex && toIndex < CategoriesInternal.Count)
                    {
                        CategoryElement temp = CategoriesInternal[categoryIndex];
                        CategoryElement temp2 = CategoriesInternal[toIndex];
                        CategoriesInternal[categoryIndex] = temp2;
                        CategoriesInternal[toIndex] = temp;
                    }
                }
            }
        }
        #region - Overrides -

        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Div;
            }
        }

        /// <summary>
        /// Building child controls here recreates the grid from view state before postback events
        /// fire, so the clicked buttons exist and their handlers can run.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            EnsureChildControls();
        }

        /// <summary>
        /// RenderContentTable must run first because it creates m_Table, which RenderTable fills.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            RenderContentTable();
            RenderTable();
        }

        /// <summary>
        /// Redraws the grid after event handlers have changed the list, so additions, deletions and
        /// swaps show in this response. The onsubmit statement calls a client-side IsFormValid
        /// function. The hidden field name tells client script which mode the grid's client ID
        /// belongs to.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            RenderTable();

            Page.ClientScript.RegisterOnSubmitStatement(GetType(), "onsubmit", "if (!IsFormValid()) return false;");

            if (AllowCategoriesAdding)
            {
                Page.ClientScript.RegisterHiddenField("CategoriesTableID", m_Table.ClientID);
            }
            else
            {
                Page.ClientScript.RegisterHiddenField("FillInTableID", m_Table.ClientID);
            }
        }
        #endregion

        #region - Helper functions -
        public void AddCategory(CategoryElement categoryElement)
        {
            CategoriesInternal.Add(categoryElement);
        }
        public void AddCategory(string categoryName)
        {
            CategoryElement newCategoryElement = new CategoryElement(categoryName);
            AddCategory(newCategoryElement);
        }

        public void AddCategory(string categoryName, Color categoryColor)
        {
            CategoryElement newCategoryElement = new CategoryElement(categoryName, categoryColor);
            AddCategory(newCategoryElement);
        }

        /// <summary>
        /// Reads through Categories, so posted edits are applied before matching. Returns null when
        /// no entry's Id equals categoryID.
        /// </summary>
        public CategoryElement GetCategoryByID(string categoryID)
        {
            CategoryElement result = null;
            List<CategoryElement> currentCategories = Categories;
            for (int i = 0; i < currentCategories.Count; i++)
            {
                CategoryElement curCategory = currentCategories[i];
                if (!string.IsNullOrEmpty(curCategory.Id) && curCategory.Id.Equals(categoryID))
                {
                    result = curCategory;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Matching uses case-sensitive ordinal equality on the stored name, which has already been
        /// trimmed. A null or empty argument matches the first entry whose name is empty. Returns
        /// null if nothing matches.
        /// </summary>
        public CategoryElement GetCategoryByName(string categoryName)
        {
            CategoryElement result = null;
            List<CategoryElement> currentCategories = Categories;
            for (int i = 0; i < currentCategories.Count; i++)
            {
                CategoryElement curCategory = currentCategories[i];
                if ((string.IsNullOrEmpty(curCategory.Name) && string.IsNullOrEmpty(categoryName))
                    || (!string.IsNullOrEmpty(curCategory.Name) && curCategory.Name.Equals(categoryName)))
                {
                    result = curCategory;
                    break;
                }
            }
            return result;
        }
        #endregion

        #region - Render -
        /// <summary>
        /// Adds six header cells, one over each of the six cells that AddRow creates. The leading
        /// blank cell sits above the Up/Down buttons.
        /// </summary>
        private void RenderHeader()
        {
            TableHeaderRow headerRow = new TableHeaderRow();
            TableHeaderCell leftHeaderCell = new TableHeaderCell();
            TableHeaderCell imageCell = new TableHeaderCell();
            TableHeaderCell name = new TableHeaderCell();
            TableHeaderCell htmlColor = new TableHeaderCell();
            TableHeaderCell colorCell = new TableHeaderCell();
           
            headerRow.Cells.Add(leftHeaderCell);
            headerRow.Cells.Add(imageCell);
            headerRow.Cells.Add(name);
            headerRow.Cells.Add(htmlColor);
            headerRow.Cells.Add(colorCell);
           

            m_Table.Rows.Add(headerRow);
            leftHeaderCell.Text = "";
            leftHeaderCell.CssClass = "ms-vh2";
            leftHeaderCell.Width = new Unit("30px");

            imageCell.Text = CysaRix_Category.txt_Header_Image;
            imageCell.CssClass = "ms-vh2";
            imageCell.Width = new Unit("30px");

            name.Text = CysaRix_Category.txt_Header_CategoryName;
            name.CssClass = "ms-vh2";
            name.Width = new Unit("140px");

            htmlColor.Text = CysaRix_Category.txt_Header_ColorHex;
            htmlColor.CssClass = "ms-vh2";
            htmlColor.Width = new Unit("70px");

            colorCell.Text = CysaRix_Category.txt_Header_Color;
            colorCell.CssClass = "ms-vh2";
            colorCell.Width = new Unit("150px");

            TableHeaderCell lastCeil = new TableHeaderCell();
            headerRow.Cells.Add(lastCeil);
            lastCeil.CssClass = "ms-vh2";
            lastCeil.Width = new Unit("1px");                  
        }

        /// <summary>
        /// Rows.Clear drops the controls built in CreateChildControls. New ones are made with the
        /// same category-based IDs, so the next postback's rebuild finds them again. The first row
        /// hides Up and the last hides Down.
        /// </summary>
        private void RenderTable()
        {
            m_Table.Rows.Clear();
            RenderHeader();
            for (int i = 0; i < CategoriesInternal.Count; i++)
            {
                AddRow(CategoriesInternal[i], i, i == 0, i == (CategoriesInternal.Count - 1));
            }
        }

        /// <summary>
        /// In adding mode, the grid sits in the top cell of a wrapper table, with the add link and
        /// its icon in the bottom cell. In that mode the wrapper, not m_Table, is the direct child.
        /// </summary>
        private void RenderContentTable()
        {
            m_Table = new Table();
            m_Table.Width = new Unit("510px");
            m_Table.CellPadding = 0;
            m_Table.CellSpacing = 0;

            if (AllowCategoriesAdding)
            {
                Table wrapperTable = new Table();
                TableRow topRow = new TableRow();
                TableRow bottomRow = new TableRow();
                TableCell topCell = new TableCell();
                TableCell bottomCell = new TableCell();
                LinkButton addNewButton = new LinkButton();
                HtmlImage addNewButtonImg = new HtmlImage();
                topRow.Cells.Add(topCell);
                bottomRow.Cells.Add(bottomCell);
                wrapperTable.Rows.Add(topRow);
                wrapperTable.Rows.Add(bottomRow);
                topCell.Controls.Add(m_Table);
                bottomCell.Controls.Add(addNewButtonImg);
                bottomCell.Controls.Add(addNewButton);
                Controls.Add(wrapperTable);
                addNewButton.ID = "CysaRix_AddNewCategory";
                addNewButton.CausesValidation = false;
                addNewButton.Text = CysaRix_Category.txt_Table_AddNewCategory;
                addNewButton.Click += new EventHandler(btnAddNewCategory_Click);
                wrapperTable.CellPadding = 0;
                wrapperTable.CellSpacing = 0;
                bottomCell.CssClass = "ms-vb2";
                bottomCell.Style.Add(HtmlTextWriterStyle.PaddingTop, "3px");
                addNewButtonImg.Src = "/_layouts/images/rect.gif";
                addNewButtonImg.Style.Add(HtmlTextWriterStyle.MarginRight, "5px");
            }
            else
            {
                Controls.Add(m_Table);
            }
        }

        /// <summary>
        /// Cell order is fixed and is relied on by EnsureLoadCategoriesFromTable. Cell 2 holds the
        /// name box, cell 3 holds the '#' label at Controls[0] and the hex box at Controls[1], and
        /// cell 4 holds the color picker. Reordering these breaks the read-back.
        /// </summary>
        private void AddRow(CategoryElement category, int index, bool firstRow, bool lastRow)
        {
            string cssClass = "ms-vb2";

            // Even indexes (0, 2, 4, ...) get the alternating style, so the first data row is
            // shaded.
            if (index % 2 == 0)
                cssClass += " ms-alternating";

            TableRow row = new TableRow();
            TableCell imageCell = new TableCell();
            TableCell colorIndicatorCell = new TableCell();
            TableCell nameCell = new TableCell();
            TableCell htmlCell = new TableCell();
            TableCell colorPickerCell = new TableCell();
            TableCell deleteCell = new TableCell();

            Label spanColorHTML = new Label();
            TextBox textbox = new TextBox();
            TextBox textboxHTML = new TextBox();
           
            CategoryIndicator colorIndicator = new CategoryIndicator();
            ColorDropDownList colorPicker = new ColorDropDownList();

            imageCell.CssClass = cssClass;

            imageCell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
            imageCell.Style.Add(HtmlTextWriterStyle.VerticalAlign, "middle");
            imageCell.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");

            // Up/Down IDs use the position, while the other controls use the category Id, so the
            // text boxes and picker keep their values bound to the same category after a swap.
            ImageButton Up = new ImageButton();
            Up.ID = "Up_" + index;
            Up.CommandName = "Up";
            Up.CommandArgument = index.ToString();
            Up.ImageUrl = "/_layouts/images/CysaRix.SiteColumns/Category/action_up.gif";
            Up.Command += new CommandEventHandler(BtnUpDown_Click);
            Up.CausesValidation = false;
            Up.Visible = !firstRow;
            imageCell.Controls.Add(Up);

            ImageButton Down = new ImageButton();
            Down.ID = "Down_" + index;
            Down.CommandName = "Down";
            Down.CommandArgument = index.ToString();
            Down.ImageUrl = "/_layouts/images/CysaRix.SiteColumns/Category/action_down.gif";
            Down.Command += new CommandEventHandler(BtnUpDown_Click);
            Down.CausesValidation = false;
            Down.Visible = !lastRow;
            imageCell.Controls.Add(Down);

            colorIndicatorCell.CssClass = cssClass;
            colorIndicatorCell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
            colorIndicatorCell.Style.Add(HtmlTextWriterStyle.VerticalAlign, "middle");


            nameCell.CssClass = cssClass;

            htmlCell.CssClass = cssClass;
            htmlCell.Attributes.Add("noWrap", "nowrap");

            colorPickerCell.CssClass = cssClass;

            deleteCell.CssClass = cssClass;

            textbox.ID = "CatName_TXT_" + category.Id;
            textbox.Text = category.Name;
            textbox.CssClass = "ms-input";
            textbox.MaxLength = 128;
            textbox.Attributes["onblur"] = "Category_OnNameChanged(this);";
            textbox.Attributes["CategoryID"] = category.Id;
            textbox.Width = new Unit("100%");

            // In fill-in mode the name is shown but cannot be edited.
            if (!AllowCategoriesAdding) textbox.Enabled = false;
            textboxHTML.ID = "CatColor_TXT_" + category.Id;
            textboxHTML.Text = category.ColorHex;
            textboxHTML.CssClass = "ms-input";
            textboxHTML.Width = new Unit("100%");
            // Six characters hold an RRGGBB value; the '#' is a separate label and is added back
            // when the value is parsed.
            textboxHTML.MaxLength = 6;

            spanColorHTML.Text = "#";
            spanColorHTML.Font.Size = new FontUnit("14px");
            colorIndicator.ID = "CatInicator_IND_" + category.Id;
            colorIndicator.IndicatedColor = category.Color;

            colorPicker.ID = "CatColor_DDL_" + category.Id;
            colorPicker.AllowUserDefinedColor = true;
            colorPicker.Width = new Unit("100%");
            colorPicker.SelectedColor = category.Color;
            colorIndicatorCell.Controls.Add(colorIndicator);

            nameCell.Controls.Add(textbox);
            htmlCell.Controls.Add(spanColorHTML);
            htmlCell.Controls.Add(textboxHTML);
            colorPickerCell.Controls.Add(colorPicker);

            row.Cells.Add(imageCell);
            row.Cells.Add(colorIndicatorCell);
            row.Cells.Add(nameCell);
            row.Cells.Add(htmlCell);
            row.Cells.Add(colorPickerCell);
            row.Cells.Add(deleteCell);

            if (AllowCategoriesAdding)
            {
                LinkButton btnDelete = new LinkButton();
                deleteCell.Controls.Add(btnDelete);
                btnDelete.ID = "ButtonDelete_" + category.Id;
                btnDelete.CausesValidation = false;
                // The link text is raw image markup, with the localized delete text used for both
                // alt and title.
                string deleteText = String.Format("<img src='IMAGES/CysaRix.SiteColumns/Category/Delete.gif' alt='{0}' title='{0}' border='' />"
                    , CysaRix_Category.txt_DeleteCategory);
                btnDelete.Text = deleteText;
                btnDelete.CommandArgument = category.Id;
                btnDelete.Click += new EventHandler(btnDelete_Click);
            }
            else
            {
                deleteCell.Text = "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;";
            }

            // The row is attached before ClientID is read below, so the IDs passed to the client
            // scripts include the prefixes of the naming containers the row now sits in.
            m_Table.Rows.Add(row);

            colorPicker.Attributes.Add("onchange", "ChangeIconAndText(this,'" + colorIndicator.ClientID + "','" + textboxHTML.ClientID + "');");
            textboxHTML.Attributes.Add("onblur", "TextBoxBlur(this,'" + colorIndicator.ClientID + "','" + colorPicker.ClientID + "');");
            textboxHTML.Attributes.Add("onkeypress", "TextBoxKeyPressed(event, this,'" + colorIndicator.ClientID + "','" + colorPicker.ClientID + "');");
        }

        /// <summary>
        /// Copies posted values from the grid into the list entries in place. Row i maps to list
        /// entry i - 1, so the grid must have been built from this same list: a row without a
        /// matching entry throws.
        /// </summary>
        private void EnsureLoadCategoriesFromTable(bool force)
        {
            if (!_categoryLoaded || force)
            {
                EnsureChildControls();
                // Skip header row
                for (int i = 1; i < m_Table.Rows.Count; i++)
                {
                    TextBox textbox = m_Table.Rows[i].Cells[2].Controls[0] as TextBox;
                    // Goes through the Name setter, so the posted text is trimmed and stripped of
                    // ';' and '|'.
                    CategoriesInternal[i - 1].Name = textbox.Text;

                    TextBox textboxHTML = m_Table.Rows[i].Cells[3].Controls[1] as TextBox;
                    ColorDropDownList colorCombo = m_Table.Rows[i].Cells[4].Controls[0] as ColorDropDownList;
                    Color parsedColor;
                    try
                    {
                        // The hex box, not the drop-down's posted choice, decides the color. For
                        // example, "FF0000" becomes "#FF0000" and parses to red. If parsing
                        // throws, the entry keeps its previous color.
                        parsedColor = System.Drawing.ColorTranslator.FromHtml("#" + textboxHTML.Text);
                    }
                    catch (Exception)
                    {
                        parsedColor = CategoriesInternal[i - 1].Color;
                    }
                    // The picker is reset to the parsed color so that it agrees with the hex box
                    // when the grid is not redrawn.
                    colorCombo.SelectedColor = parsedColor;
                    CategoriesInternal[i - 1].Color = parsedColor;

                }

                _categoryLoaded = true;
            }
        }
        #endregion      
    
    }
}
