/*
 * Loads templates and settings once, in the constructor, from the Templates and Settings lists
 * into public fields, which HistoryHelper and Formatter then read. Rows with other titles are
 * ignored. If a title appears twice, the last row read wins, and a missing row leaves its field
 * empty.
 */
using System;
using System.Web;
using Microsoft.SharePoint.Linq;

namespace ShopingCart.Controls.Helpers
{
    public class SettingsHelper : ListHelper
    {
        public HelperFactory HelperFactory { get; set; }

        /// <summary>
        /// Empty defaults mean a missing list row yields "" rather than null.
        /// </summary>
        public string EmailTemplate = "";
        public string ProductTemplate = "";
        public string OrderNowTemplate = "";
        public string PriceTemplate = "";
        public string VendorEmail = "";
        public string EmailFrom = "";

        public SettingsHelper(EntitiesDataContext entityContext, HelperFactory helperFactory)
            : base(entityContext)
        {
            HelperFactory = helperFactory;

            foreach (var item in EntityContext.Templates)
            {
                switch (item.Title)
                {
                    case "EmailTemplate":
                        EmailTemplate = item.Value;
                        break;
                    case "ProductTemplate":
                        ProductTemplate = item.Value;
                        break;
                    case "PriceTemplate":
                        PriceTemplate = item.Value;
                        break;
                }
            }

            foreach (var item in EntityContext.Settings)
            {
                switch (item.Title)
                {
                    case "OrderNowTemplate":
                        OrderNowTemplate = item.Value;
                        break;
                    case "VendorEmail":
                        // Surrounding whitespace is trimmed because this value becomes a mail
                        // recipient, and EmailFrom below becomes the sender.
                        VendorEmail = item.Value.Trim();
                        break;
                    case "EmailFrom":
                        EmailFrom = item.Value.Trim();
                        break;
                }
            }
        }
    }
}
