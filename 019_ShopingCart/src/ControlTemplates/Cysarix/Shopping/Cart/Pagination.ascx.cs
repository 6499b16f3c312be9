/*
 * Renders a pager with first, previous, numbered, next and last links, each a URL carrying the
 * page number and the search parameters. Init stores the page state in ViewState-backed
 * properties. OnLoad then builds the URLs and the window of numbered links and enables the arrows,
 * and OnPreRender turns that enabled state into CSS classes. The new design drops the first link,
 * shows five numbers instead of three, and uses the last link as a page number with a dots marker.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace ShopingCart.ControlTemplates.Cysarix.Shopping.Cart
{
    //ascx class
    public class Pagination : UserControl
    {
        protected HyperLink lbtnFirst;
        protected HyperLink lbtnPrevious;
        protected Repeater repeaterNumbers;
        protected HyperLink lbtnNext;
        protected HyperLink lbtnLast;
        protected HtmlGenericControl divDots;
        protected HtmlGenericControl lastPage;

        public HelperFactory Ctx { get; set; }
        // Safe page count
        public int TotalPages
        {
            get
            {
                // An unset value falls back to its default and is written back, so later reads and
                // the next postback see the same value.
                if (ViewState["TotalPages"] == null)
                    ViewState["TotalPages"] = 0;
                return Convert.ToInt32(ViewState["TotalPages"]);
            }
            set { ViewState["TotalPages"] = value; }
        }

        // Safe page numbers
        public int NumberOfPages
        {
            get
            {
                if (ViewState["NumberOfPages"] == null)
                {
                    // The window size follows the design setting only until it is first stored; an
                    // explicit set overrides it.
                    if (Ctx.Settings.IsNewDesignEnabled) ViewState["NumberOfPages"] = 5;
                    else ViewState["NumberOfPages"] = 3;
                }
                return Convert.ToInt32(ViewState["NumberOfPages"]);
            }
            set { ViewState["NumberOfPages"] = value; }
        }

        // Safe current page number
        public int CurrentPageNumber
        {
            get
            {
                if (ViewState["CurrentPageNumber"] == null)
                    ViewState["CurrentPageNumber"] = 1;
                return Convert.ToInt32(ViewState["CurrentPageNumber"]);
            }
            set { ViewState["CurrentPageNumber"] = value; }
        }

        // Safe result number
        public int PageSize
        {
            get
            {
                if (ViewState["PageSize"] == null)
                    ViewState["PageSize"] = 10;
                return Convert.ToInt32(ViewState["PageSize"]);
            }
            set { ViewState["PageSize"] = value; }
        }

        public string SearchParameters { get; set; }

        // Check if page iteration is the current page
        protected bool IsCurrentPage(int pageNumber)
        {
            return pageNumber == CurrentPageNumber;
        }

        protected override void OnLoad(EventArgs e)
        {
            // OnLoad reads the properties, so Init must run before it for this request's values to
            // be used. On page 1 previous points to page 0, and on the last page next points past
            // the end, but GenerateLinks disables both in those cases.
            if (!Ctx.Settings.IsNewDesignEnabled) lbtnFirst.NavigateUrl = HelperUrl.GetPaginationUrl(Request.Url, 1, SearchParameters);
            lbtnPrevious.NavigateUrl = HelperUrl.GetPaginationUrl(Request.Url, CurrentPageNumber - 1, SearchParameters);
            lbtnNext.NavigateUrl = HelperUrl.GetPaginationUrl(Request.Url, CurrentPageNumber + 1, SearchParameters);
            lbtnLast.NavigateUrl = HelperUrl.GetPaginationUrl(Request.Url, TotalPages, SearchParameters);
            GenerateLinks();
        }

        protected override void OnPreRender(EventArgs e)
        {

            if (!Ctx.Settings.IsNewDesignEnabled)
            {
                if (!lbtnFirst.Enabled)
                {
                    // Assigning here replaces any other class on the link, while the enabled
                    // branch strips the marker and adds " gencol".
                    lbtnFirst.CssClass = " disabled-page";
                }
                else
                {
                    lbtnFirst.CssClass = lbtnFirst.CssClass.Replace(" disabled-page", "");
                    lbtnFirst.CssClass += " gencol";
                }
            }

            if (!lbtnPrevious.Enabled)
            {
                lbtnPrevious.CssClass = " disabled-page";
            }
            else
            {
                lbtnPrevious.CssClass = lbtnPrevious.CssClass.Replace(" disabled-page", "");
                lbtnPrevious.CssClass += " gencol";
            }
            if (!lbtnNext.Enabled)
            {
                lbtnNext.CssClass = " disabled-page";
            }
            else
            {
                lbtnNext.CssClass = lbtnNext.CssClass.Replace(" disabled-page", "");
                lbtnNext.CssClass += " gencol";
            }
            if (!lbtnLast.Enabled)
            {
                lbtnLast.CssClass = " disabled-page";
                if (Ctx.Settings.IsNewDesignEnabled)
                {
                    lastPage.Attributes["class"] = "hidden";
                }
            }
            else
            {
                lbtnLast.CssClass = lbtnLast.CssClass.Replace(" disabled-page", "");
                lbtnLast.CssClass += " gencol";
                if (Ctx.Settings.IsNewDesignEnabled)
                {
                    // In the new design the last link shows the total page count, and the dots and
                    // last-page block appear only when there are more than five pages.
                    lbtnLast.Text = TotalPages.ToString();
                    divDots.InnerText = "...";
                    if (TotalPages > 5)
                    {
                        divDots.Attributes["class"] = "dots";
                        lastPage.Attributes["class"] = "";
                    }
                    else
                    {
                        divDots.Attributes["class"] = "dots hidden";
                        lastPage.Attributes["class"] = "hidden";
                    }
                }
            }
        }

        // Set current search state to control state
        public void Init(int currentPageNumber,
                                         int pageSize,
                                         int totalPages,
                                         string searchParameters)
        {
            TotalPages = totalPages;
            CurrentPageNumber = currentPageNumber;
            PageSize = pageSize;
            SearchParameters = searchParameters;
        }

        // Generate pagination links
        public void GenerateLinks()
        {
            var pages = new List<int>();

            int lowerBound;
            int upperBound;
            CalculateBoundry(NumberOfPages, TotalPages, CurrentPageNumber, out lowerBound, out upperBound);
            for (var i = lowerBound; i <= upperBound; i++) pages.Add(i);

            // Populate number HyperLinks
            repeaterNumbers.DataSource = pages;
            // The handler sets each number's URL and marks the current page with " current-page"
            // and the others with " gencol". It must be attached before DataBind to run for these
            // items.
            repeaterNumbers.ItemDataBound += (s, e) => {
                var lbtnNumber = e.Item.FindControl("lbtnNumber");
                if (e.Item.DataItem != null)
                {
                    ((HyperLink)lbtnNumber).NavigateUrl = HelperUrl.GetPaginationUrl(Request.Url, (int) e.Item.DataItem, SearchParameters);
                    if ((int)e.Item.DataItem == CurrentPageNumber)
                    {
                        ((HyperLink)lbtnNumber).CssClass += " current-page";
                    }
                    else ((HyperLink)lbtnNumber).CssClass += " gencol";
                }
            };
            repeaterNumbers.DataBind();

            // Disable previous, last, first if on 1st page
            // Disable next, last, first if on last
            var visible = (TotalPages > 0);
            if (!Ctx.Settings.IsNewDesignEnabled)
            {
                lbtnFirst.Visible = visible;
                lbtnFirst.Enabled = (CurrentPageNumber > 1);
            }

            lbtnPrevious.Visible = visible;
            lbtnNext.Visible = visible;
            lbtnLast.Visible = visible;

            lbtnPrevious.Enabled = (CurrentPageNumber > 1);
            // Next and last are enabled only before the final page, and previous only after the
            // first.
            lbtnNext.Enabled = (CurrentPageNumber < TotalPages);
            lbtnLast.Enabled = (CurrentPageNumber < TotalPages);
        }

        // Calculate upper and lower boundry
        private static void CalculateBoundry(int maximumPages,
                                             int totalPages,
                                             int currentPage,
                                             out int lowerBound,
                                             out int upperBound)
        {
            // With fewer pages than the window, all pages are shown: 3 pages with a window of 5
            // gives 1..3, and 0 pages gives an empty range.
            if (totalPages < maximumPages)
            {
                lowerBound = 1;
                upperBound = totalPages;
                return;
            }

            // Otherwise the window is centred on the current page. A negative lower bound is added
            // to the upper bound, and any overshoot past the last page is shifted to the lower
            // end. With a window of 5 and 10 pages: page 1 gives 1..5; page 5 gives 3..7 (lower 2,
            // upper 7, lower becomes 2+1); page 10 gives 6..10 (upper 12, excess 2, lower 7-2+1).
            int lowerSize = maximumPages / 2;
            int upperSize = maximumPages - lowerSize;
            lowerBound = currentPage - upperSize;
            int diff = -lowerBound;
            upperBound = currentPage + lowerSize + ((diff > 0) ? diff : 0);
            int excess = (upperBound > totalPages) ? upperBound - totalPages : 0;
            upperBound = (totalPages - upperBound > 0) ? upperBound : totalPages;
            lowerBound = (lowerBound > 0) ? ((lowerBound + lowerBound > excess) ? lowerBound - excess + 1 : 1) : 1;
        }
    }
}
