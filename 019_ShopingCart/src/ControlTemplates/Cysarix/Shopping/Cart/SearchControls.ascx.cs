/*
 * A search bar user control that turns the chosen category, subcategory, filter text and sort
 * order into a SearchParameters object, and can also load such an object back into its controls.
 * OnInit fills the sort and category lists on the first request only. On a postback the host calls
 * Init, which reads the controls, reloads the subcategory list when the category changed, and
 * builds SearchParameters. FillSearchControls goes the other way, from saved parameters back to
 * the controls. OnPreRender then marks the active sort button. Ctx must be set before OnInit, and
 * Init must run before IsEmptySearchParameters or OnPreRender rely on what it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using RunTime = ShopingCart.Resource.RunTime;

namespace ShopingCart.ControlTemplates.Cysarix.Shopping.Cart
{
    public class SearchControls : UserControl
    {

        #region Controls

        /// <summary>
        /// List values are category ids as strings; the first item has the value "0" and stands for
        /// all categories.
        /// </summary>
        protected DropDownList lstCategories;
        protected DropDownList lstSubCategories;
        protected TextBox txtFilter;
        protected PlaceHolder phTxtFilterParts;
        protected DropDownList lstPriceSort;
        protected HtmlAnchor btnSortPriceAsc;
        protected HtmlAnchor btnSortPriceDesc;
        protected HtmlAnchor btnSortDateAsc;
        protected HtmlAnchor btnSortDateDesc;

        #endregion
        
        #region Props

        /// <summary>
        /// Must be assigned before the control's Init phase, because InitFilters loads categories
        /// through it on the first request.
        /// </summary>
        public HelperFactory Ctx { get; set; }

        /// <summary>
        /// Parses the selected list value, so the "0" item gives 0, meaning no category filter.
        /// </summary>
        public int Category
        {
            get
            {
                return lstCategories.SelectedValue.ParseAsInt();
            }
        }

        public int Subcategory
        {
            get
            {
                return lstSubCategories.SelectedValue.ParseAsInt();
            }
        }

        /// <summary>
        /// Set only by Init: the filter text split into single words.
        /// </summary>
        public List<string> SearchPatterns { get; set; }

        public OrderBy OrderBy { get; set; }

        public SearchParameters SearchParameters { get; set; }

        #endregion
         
        #region Page Events

        /// <summary>
        /// The lists are filled before base.OnInit so that they already hold items when the base
        /// class's init processing runs.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitFilters();
            base.OnInit(e);
        }

        /// <summary>
        /// The button highlighting applies only when the new design is on. OrderBy.None matches no
        /// case, so every button keeps its markup class.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            if (Ctx.Settings.IsNewDesignEnabled)
            {
                switch (this.OrderBy)
                {
                    case OrderBy.Asc:
                        // The active button keeps its markup class and gets " selected" added. The
                        // other three are reset to "gencol", which clears any earlier " selected".
                        btnSortPriceAsc.Attributes["class"] += " selected";
                        btnSortPriceDesc.Attributes["class"] = "gencol";
                        btnSortDateAsc.Attributes["class"] = "gencol";
                        btnSortDateDesc.Attributes["class"] = "gencol";
                        break;
                    case OrderBy.Desc:
                        btnSortPriceAsc.Attributes["class"] = "gencol";
                        btnSortPriceDesc.Attributes["class"] += " selected";
                        btnSortDateAsc.Attributes["class"] = "gencol";
                        btnSortDateDesc.Attributes["class"] = "gencol";
                        break;
                    case OrderBy.AscDate:
                        btnSortPriceAsc.Attributes["class"] = "gencol";
                        btnSortPriceDesc.Attributes["class"] = "gencol";
                        btnSortDateAsc.Attributes["class"] += " selected";
                        btnSortDateDesc.Attributes["class"] = "gencol";
                        break;
                    case OrderBy.DescDate:
                        btnSortPriceAsc.Attributes["class"] = "gencol";
                        btnSortPriceDesc.Attributes["class"] = "gencol";
                        btnSortDateAsc.Attributes["class"] = "gencol";
                        btnSortDateDesc.Attributes["class"] += " selected";
                        break;
                }
            }
            base.OnPreRender(e);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the posted control values and builds SearchParameters. The host must call it after
        /// postback data is loaded, because it reads Text and SelectedValue.
        /// </summary>
        public void Init()
        {
            // Splits on spaces and drops empty entries, so "red  shoe " gives ["red", "shoe"].
            // Trim then removes any other surrounding whitespace.
            var patterns = txtFilter.Text.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            SearchPatterns = patterns.Select(s => s.Trim()).ToList();
            // The sort list stores enum names as values (see InitFilters), so the selected value
            // parses back to OrderBy.
            this.OrderBy = lstPriceSort.SelectedValue.ToEnum<OrderBy>();

            // Each word is added to the markup as a hidden span, so it is present in the page
            // without being shown.
            SearchPatterns.ForEach(p =>
            {
               var l = new HtmlGenericControl("span");
               l.InnerText = p;
               l.Attributes["class"] = "hidden";
               phTxtFilterParts.Controls.Add(l);
            });

            // ViewState["cat"] holds the category whose subcategories are loaded now. The list is
            // rebuilt only when the category changes, so a subcategory picked under the same
            // category survives the postback. On the first postback the entry is null, so the list
            // is always built.
            if ((string)ViewState["cat"] != lstCategories.SelectedValue)
            {
                ViewState["cat"] = lstCategories.SelectedValue;

                lstSubCategories.Items.Clear();
                lstSubCategories.Items.Add(new ListItem(RunTime.CysaRix_ShopingCart.lstAllCategories, "0"));

                lstSubCategories.Items.AddRange(Ctx.Subcategory.GetSubCategories(lstCategories.SelectedValue.ParseAsInt())
                    .Select(c => new ListItem(c.Title, c.Id.ToString())).ToArray());
            }

            this.SearchParameters = new SearchParameters();
            // The raw filter text is passed, not the split words, and the sort is stored as the
            // enum's int value.
            this.SearchParameters.Init(this.Category, this.Subcategory, txtFilter.Text, (int)this.OrderBy);

        }

        /// <summary>
        /// Runs only on the first request. On postbacks the list items come back from view state,
        /// so adding them again would duplicate them.
        /// </summary>
        private void InitFilters()
        {
            if (!this.Page.IsPostBack)
            {
                lstPriceSort.Items.Add(new ListItem(RunTime.CysaRix_ShopingCart.LstSortNo, OrderBy.None.ToString()));
                lstPriceSort.Items.Add(new ListItem(RunTime.CysaRix_ShopingCart.LstSortPriceAsc, OrderBy.Asc.ToString()));
                lstPriceSort.Items.Add(new ListItem(RunTime.CysaRix_ShopingCart.LstSortPriceDesc, OrderBy.Desc.ToString()));
                lstPriceSort.Items.Add(new ListItem(RunTime.CysaRix_ShopingCart_v1.LstSortDateAsc, OrderBy.AscDate.ToString()));
                lstPriceSort.Items.Add(new ListItem(RunTime.CysaRix_ShopingCart_v1.LstSortDateDesc, OrderBy.DescDate.ToString()));

                lstCategories.Items.Add(new ListItem(RunTime.CysaRix_ShopingCart.lstAllCategories, "0"));

                lstCategories.Items.AddRange(Ctx.Category.GetCategories().Select(c => new ListItem(c.Title, c.Id.ToString())).ToArray());
            }
        }

        /// <summary>
        /// A null argument leaves the controls untouched. The subcategory list is rebuilt for the
        /// restored category, and ViewState["cat"] is updated so that a later Init does not rebuild
        /// it again and lose the restored subcategory.
        /// </summary>
        public void FillSearchControls(SearchParameters searchParameters)
        {
            if (searchParameters != null)
            {
                // The lists hold ids as values: the category is chosen by its id, and its
                // subcategories are listed (as Init would) so that the subcategory can be too.
                lstCategories.SelectValueSafe(searchParameters.CategoryId.ToString(), true);
                ViewState["cat"] = lstCategories.SelectedValue;
                lstSubCategories.Items.Clear();
                lstSubCategories.Items.Add(new ListItem(RunTime.CysaRix_ShopingCart.lstAllCategories, "0"));
                lstSubCategories.Items.AddRange(Ctx.Subcategory.GetSubCategories(lstCategories.SelectedValue.ParseAsInt())
                    .Select(c => new ListItem(c.Title, c.Id.ToString())).ToArray());
                lstSubCategories.SelectValueSafe(searchParameters.SubCategoryId.ToString(), true);
                txtFilter.Text = searchParameters.SearchPattern == null ? "" : searchParameters.SearchPattern;
                // OrderById is used as a list index. It selects the matching sort entry only where
                // OrderBy's numeric values follow the order in which InitFilters adds the items:
                // None, Asc, Desc, AscDate, DescDate.
                lstPriceSort.SelectedIndex = searchParameters.OrderById == null ? default(int) : searchParameters.OrderById;
            }
        }

        /// <summary>
        /// An empty string gives null, and any other string is parsed by
        /// SearchParameters.ToSearchParameters.
        /// </summary>
        public SearchParameters GetSearchParameters(string searchParametersSerialized)
        {
            if (searchParametersSerialized != string.Empty)
            {
                return SearchParameters.ToSearchParameters(searchParametersSerialized);
            }
            return null;
        }

        /// <summary>
        /// True only when nothing is filtered or sorted: both ids are 0, OrderBy is None and the
        /// pattern is exactly empty. It reads SearchParameters, so Init must have run first.
        /// </summary>
        public bool IsEmptySearchParameters()
        {
            return this.SearchParameters.CategoryId == (int)default(int)
                    && this.SearchParameters.SubCategoryId == (int)default(int)
                    && this.OrderBy == OrderBy.None
                    && this.SearchParameters.SearchPattern == string.Empty;
        }

        #endregion
    }
}
