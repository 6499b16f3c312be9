/*
 * Turns templates into HTML. $KEY$ placeholders in the email template are filled from order form
 * values, the product template is repeated once per product, and prices pass through a price
 * template containing $PRICE$. It also parses the order form definition into OrderFormItem objects
 * and checks submitted values against required fields. Items built by ParseOrderFormTemplate are
 * what later come back as receivedOrderFormItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Collections;
using System.Web.UI.WebControls;
using ShopingCart.Controls.Helpers;
using ShopingCart.Resource.RunTime;

namespace ShopingCart
{
    public static class Formatter
    {
        /// <summary>
        /// Placeholder inside the price template.
        /// </summary>
        const string KeyPrice = "$PRICE$";

        private static string ProductsKey = "$PRODUCT_LIST$";
        private static string ProductNameKey = "$PRODUCT_NAME$";
        private static string ProductPriceKey = "$PRODUCT_PRICE$";
        private static string ProductCountKey = "$PRODUCT_COUNT$";
        private static string ProductSizeKey = "$PRODUCT_SIZE$";
        private static string ProductTypeKey = "$PRODUCT_TYPE$";
        private static string TotalKey = "$TOTAL$";

        public static string ReplaceHtmlBreaks(this string source)
        {
            // Strips the three common spellings of a line break tag so the price fragment stays on
            // one line.
            return source.Replace("<br />", "").Replace("<br/>", "").Replace("<br>", "");
        }

        public static string ReplaceDivs(this string source)
        {
            // Turns div into span so the price fragment stays inline inside a product line.
            return source.Replace("<div", "<span").Replace("</div>", "</span>");
        }

        public static string ReplaceEnvironmentBreaks(this string source)
        {
            // Environment.NewLine is replaced first so "\r\n" becomes one break rather than two;
            // lone \r or \n follow.
            return source.Replace(Environment.NewLine, "<br>").Replace("\r", "<br>").Replace("\n", "<br>");
        }

        public static string AddZeroToPrice(this double price)
        {
            // Example: 5 gives "5.00" and 3.456 gives "3.46".
            return string.Format("{0:0.00}", price);
        }

        /// <summary>
        /// Example: format "Price: $PRICE$" with 5 gives "Price: &lt;span
        /// class='price-number-cont'&gt;5.00&lt;/span&gt;". A null format returns price.ToString()
        /// without the fixed two decimals.
        /// </summary>
        public static string FormatPrice(string format, double price)
        {
            if(format!=null)
                return format.Replace(KeyPrice, "<span class='price-number-cont'>" + Formatter.AddZeroToPrice(price) + "</span>");
            return price.ToString();
        }

        public static string FormatEmail(string emailFormat, string productFormat, string priceFormat, IEnumerable<ProductsItem> products, double total, List<OrderFormItem> receivedOrderFormItems)
        {
            foreach (var item in receivedOrderFormItems)
            {
                // Values are HTML-encoded before line breaks become <br>, so markup typed into the
                // form shows as text while its line breaks still render.
                emailFormat = emailFormat.Replace("$" + item.Key + "$", HttpUtility.HtmlEncode(item.Value).ReplaceEnvironmentBreaks());
            }

            string productsStr = "";
            foreach (var product in products)
            {
                // Product titles, sizes and types go in as they are, unlike form values, which are
                // encoded.
                productsStr += productFormat.Replace(ProductNameKey, product.Title)
                                           .Replace(ProductPriceKey, FormatPrice(priceFormat, product.Price).ReplaceHtmlBreaks().ReplaceDivs())
                                           .Replace(ProductCountKey, product.Quantity.ToString())
                                           .Replace(ProductSizeKey, product.Size)
                                           .Replace(ProductTypeKey, product.Type) + Environment.NewLine;
            }

            // Form placeholders were filled before this step, so $KEY$ text inside a product line
            // is not filled from the form.
            emailFormat = emailFormat.Replace(ProductsKey, productsStr)
                                     .Replace(TotalKey, FormatPrice(priceFormat, total).ReplaceHtmlBreaks());
            return emailFormat;
        }

        /// <summary>
        /// Returns the resource message at the first required field that is missing or empty,
        /// otherwise "", which means valid.
        /// </summary>
        public static string ValidateOrderForm(List<OrderFormItem> orderFormItems, List<OrderFormItem> receivedOrderFormItems)
        {
            foreach (var item in orderFormItems)
            {
                if (item.Required)
                {
                    var matchingReceivedfield = receivedOrderFormItems.FirstOrDefault(i => i.Key == item.Key);
                    if (matchingReceivedfield == null || String.IsNullOrEmpty(matchingReceivedfield.Value))
                    {
                        return CysaRix_ShopingCart.FormFillRequired;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Each template line reads "Label $KEY$[flags][a|b|c]". The first bracket holds
        /// space-separated flags: "*" required, "M" multiline, "D" dropdown. The second holds
        /// options separated by |.
        /// </summary>
        public static List<OrderFormItem> ParseOrderFormTemplate(HelperFactory helpers, string template, string userName, string userEmail)
        {
            var orderFormItems = new List<OrderFormItem>();

            var lines = template.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                var splittedByDollar = line.Split('$');
                // Lines with fewer than two $ signs are skipped.
                if (splittedByDollar.Length >= 3)
                {
                    var key = splittedByDollar[1].Trim();
                    bool required = false;
                    bool multiline = false;
                    bool dropdown = false;
                    // Example: "Size $SIZE$[* D][S|M|L]" splits by $ into "Size ", "SIZE", "[*
                    // D][S|M|L]", then into "* D" and "S|M|L". Any text between the closing $ and
                    // the first [, even a space, becomes the first part and is read as the flags.
                    var specParameters = splittedByDollar[2].Split(new string[] { "[", "]" }, StringSplitOptions.RemoveEmptyEntries);
                    if (specParameters.Count() > 0)
                    {
                        var settings = specParameters[0].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var setting in settings)
                        {
                            var settingStr = setting.Trim();
                            if (settingStr == "*")
                            {
                                required = true;
                            }
                            else if (settingStr == "M")
                            {
                                multiline = true;
                            }
                            else if (settingStr == "D")
                            {
                                dropdown = true;
                            }
                        }
                    }

                    OrderFormItem item = new OrderFormItem { Title = splittedByDollar[0].Trim().ReplaceHtmlBreaks(), Key = key, Required = required, Multiline = multiline };
                    // Options apply only with the D flag and a second bracket.
                    if (dropdown && specParameters.Count() > 1)
                    {
                        var dropdownItems = specParameters[1].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                        item.DropdownItems = dropdownItems.Select(i => new ListItem(i, i)).ToList();
                    }
                    orderFormItems.Add(item);

                    // NAME and EMAIL are prefilled with the caller's values. For APPROVERS the
                    // options are replaced by the approver list, and the value is the approver id
                    // that ConfirmOrder parses.
                    if (key == "NAME")
                    {
                        item.Value = userName;
                    }
                    else if (key == "EMAIL")
                    {
                        item.Value = userEmail;
                    }
                    else if (key == "APPROVERS")
                    {
                        item.DropdownItems = new List<ListItem>();
                        // The empty value makes "---" count as unfilled in ValidateOrderForm when
                        // the field is required; in ConfirmOrder it fails to parse and the id
                        // stays 0.
                        item.DropdownItems.Add(new ListItem("---", ""));
                        var approvers = helpers.ApproverHelper.GetApprovers();
                        if (approvers != null && approvers.Count > 0)
                        {
                            item.DropdownItems.AddRange(approvers.Select(i => new ListItem(i.Title, i.Id.ToString())));
                        }
                    }
                }
            }

            return orderFormItems;
        }
    }
}
