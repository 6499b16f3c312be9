/*
 * Fills text templates for prices, bid labels and order emails by replacing $KEY$ placeholders.
 * FormatPrice is the base step, and the other methods call it for each product price and for the
 * total. Order emails work in three stages. First each client field's HTML-encoded value, with
 * line breaks turned into <br>, goes into its own $Key$ placeholder. Then one product line per
 * product is built from a product template. Last the product list and the total are inserted. The
 * extension methods at the end convert line breaks and strip or rewrite HTML tags in these
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Web;
using ShopingCart.ControlTemplates;
using ShopingCart.Controls.Helpers;
using RJ = ShopingCart.Controls.ListHelpers;

namespace ShopingCart.Controls.ListHelpers
{
    public class HelperFormatter
    {
        #region Variables, Properties

        private const string KeyPrice = "$PRICE$";

        private static string ProductsKey = "$PRODUCT_LIST$";
        private static string ProductNameKey = "$PRODUCT_NAME$";
        private static string ProductPriceKey = "$PRODUCT_PRICE$";
        private static string ProductCountKey = "$PRODUCT_COUNT$";
        private static string ProductSizeKey = "$PRODUCT_SIZE$";
        private static string ProductTypeKey = "$PRODUCT_TYPE$";
        private static string TotalKey = "$TOTAL$";

        private readonly HelperFactory _helperFactory;

        #endregion

        public HelperFormatter(HelperFactory helperFactory)
        {
            _helperFactory = helperFactory;
        }

        #region Methods

        /// <summary>
        /// With no price template the raw double string is returned. Otherwise $PRICE$ becomes the
        /// price with two decimals, e.g. 5 in "$PRICE$ USD" gives "5.00 USD", with the decimal
        /// separator following the current culture. A negative price replaces the key with an empty
        /// string.
        /// </summary>
        public string FormatPrice(double price)
        {
            var priceTemplate = _helperFactory.Settings.PriceTemplate;
            return string.IsNullOrEmpty(priceTemplate)
                       ? price.ToString()
                       : priceTemplate.Replace(KeyPrice, price >= 0 ? AddZeroToPrice(price) : "");
        }

        /// <summary>
        /// Puts the formatted price into the lblBidLast resource text as its {0} argument.
        /// </summary>
        public string FormatLastBid(double price)
        {
            return
                String.Format(
                    Resource.RunTime.CysaRix_ShopingCart_v1.lblBidLast,
                    FormatPrice(price));
        }

        public string FormatOrderNowEmail(string orderUrl, string emailFormat, string productFormat, string priceFormat,
                                          IEnumerable<ProductsEntity> products, double total,
                                          List<OrderFormItem> clientFields)
        {
            // Client values are inserted before the product and total keys are replaced, so those
            // later replacements also apply to the inserted text.
            foreach (var item in clientFields)
            {
                emailFormat =
                    emailFormat.Replace("$" + item.Key + "$",
                                        HttpContext.Current.Server.HtmlEncode(item.Value).ReplaceEnvironmentBreaks());
            }

            var productsFormat = "";
            foreach (var entity in products)
            {
                // Each product gets its own copy of productFormat followed by a newline. In the
                // price, break tags are removed and divs become spans. An empty product list
                // replaces $PRODUCT_LIST$ with an empty string.
                productsFormat +=
                    productFormat.Replace(ProductNameKey, entity.Title)
                                 .Replace(ProductPriceKey,
                                          FormatPrice(entity.Price).ReplaceHtmlBreaks().ReplaceDivs())
                                 .Replace(ProductCountKey, entity.Quantity.ToString())
                                 .Replace(ProductSizeKey, entity.Size)
                                 .Replace(ProductTypeKey, entity.Type) + Environment.NewLine;
            }

            // The total's price has its break tags removed, but unlike product prices its divs are
            // kept.
            emailFormat =
                emailFormat.Replace(ProductsKey, productsFormat).Replace(TotalKey,
                                                                         FormatPrice(total).ReplaceHtmlBreaks());
            // The order URL and two <br> tags are placed before the filled template.
            return orderUrl + "<br><br>" + emailFormat;
        }

        /// <summary>
        /// Follows the same steps as FormatOrderNowEmail but returns the filled template alone,
        /// with no order URL prefix.
        /// </summary>
        public string FormatOrderNowClientEmail(string emailFormat, string productFormat, string priceFormat,
                                                IEnumerable<ProductsEntity> products, double total,
                                                List<OrderFormItem> clientFields)
        {
            foreach (var item in clientFields)
            {
                emailFormat =
                    emailFormat.Replace("$" + item.Key + "$",
                                        HttpContext.Current.Server.HtmlEncode(item.Value).ReplaceEnvironmentBreaks());
            }

            var productsFormat = "";
            foreach (var entity in products)
            {
                productsFormat +=
                    productFormat.Replace(ProductNameKey, entity.Title)
                                 .Replace(ProductPriceKey,
                                          FormatPrice(entity.Price).ReplaceHtmlBreaks().ReplaceDivs())
                                 .Replace(ProductCountKey, entity.Quantity.ToString())
                                 .Replace(ProductSizeKey, entity.Size)
                                 .Replace(ProductTypeKey, entity.Type) + Environment.NewLine;
            }

            emailFormat =
                emailFormat.Replace(ProductsKey, productsFormat).Replace(TotalKey,
                                                                         FormatPrice(total).ReplaceHtmlBreaks());
            return emailFormat;
        }

        public string FormatBiddingEmail(string emailFormat, string product)
        {
            // Only $PRODUCT$ is replaced, and the product text is inserted as given.
            return emailFormat.Replace("$PRODUCT$", product);
        }

        private static string AddZeroToPrice(double price)
        {
            return String.Format("{0:0.00}", price);
        }

        #endregion
    }

    internal static class FormatterExtentions
    {
        /// <summary>
        /// Environment.NewLine is replaced first, so where it is "\r\n" the pair becomes one
        /// &lt;br&gt; rather than two.
        /// </summary>
        internal static string ReplaceEnvironmentBreaks(this string source)
        {
            return
                source.Replace(Environment.NewLine, "<br>").Replace("\r", "<br>").Replace("\n", "<br>");
        }

        internal static string ReplaceHtmlBreaks(this string source)
        {
            // Removes only these three spellings of the break tag; forms such as <BR> remain.
            return source.Replace("<br />", "").Replace("<br/>", "").Replace("<br>", "");
        }

        internal static string ReplaceDivs(this string source)
        {
            // Only "<div" is matched, so opening tags keep their attributes when they become
            // spans.
            return source.Replace("<div", "<span").Replace("</div>", "</span>");
        }
    }
}
