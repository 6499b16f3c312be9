/*
 * Runs the shop's PayPal Express Checkout end to end. The constructor saves API credentials and
 * general settings through the admin's page methods. Checkout empties the member's cart, adds one
 * product and presses the PayPal button, keeping the approval page and its URL in _approvalPage
 * and _approval. It then approves the payment with a payer first name and returns the review view.
 * The tests then check the review, or accept or leave unpaid the payment and confirm the order,
 * reading the approval fields Checkout left behind.
 */
using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using CysaRix.Tests.Helpers;
using Xunit;

namespace CysaRix.Tests.Shop
{
    /// <summary>019's PayPal Express Checkout (NVPAPICaller) against the PayPal stand-in, through the host.</summary>
    public class ShopPayPalTests : IClassFixture<ShopSite>
    {
        private readonly ShopSite _site;
        private readonly Browser _bob;

        public ShopPayPalTests(ShopSite site)
        {
            _site = site;
            _bob = site.As("CYSARIX\\bob");
            // Fetches the stored PayPal settings, edits them and saves them back, so any fields
            // not set here keep their stored values.
            var settings = (IDictionary)site.Call(site.Admin, "GetPayPalSettings")["data"];
            settings["APIUsername"] = "shop_api1.cysarix.test";
            settings["APIPassword"] = "StandIn2026";
            settings["APISignature"] = "Stand-in-API-signature";
            site.Call(site.Admin, "SavePayPalSettings", settings);
            // Enables PayPal and stock, and sets the vendor and sender addresses that the mail
            // assertions below expect.
            site.Call(site.Admin, "SaveGeneralSettings", new
            {
                VendorEmail = "vendor@cysarix.test", SendFrom = "shop@cysarix.test", ProductsPerPage = "10", SendEmail = true, SendEmailClient = true,
                SendEmailBidding = true, EnableBidding = true, EnablePayPal = true, EnableStock = true, EnableNewDesign = true
            });
        }

        [Fact]
        public void ThePayPalButtonSendsTheCartsTotalToTheApprovalPageAndTheReviewShowsThePayer()
        {
            string review = Checkout("Globe", 25, 2);
            // 2 at 25.00 gives 50.00 on the approval page, and the review shows the same cart with
            // a total of 50.
            Assert.Contains("<td>Globe</td><td>2 x 25.00</td>", _approvalPage);
            Assert.Contains("Total: <b>50.00 USD</b>", _approvalPage);
            Assert.Contains("view=paypalreview&token=EC-", _bob.Url.Query);
            // The hidden hdnPayPalInfo field holds HTML-encoded JSON of Title/Key/Value entries
            // for the payer. It is decoded first so the raw JSON can be matched.
            string payer = WebUtility.HtmlDecode(Regex.Match(review, "hdnPayPalInfo\" value=\"([^\"]*)\"").Groups[1].Value);
            Assert.Contains("{\"Title\":\"First name\",\"Key\":\"FIRSTNAME\",\"Value\":\"Pat\"", payer);
            Assert.Contains("{\"Title\":\"Address\",\"Key\":\"ADDRESS\",\"Value\":\"1 Main St\"", payer);
            Assert.Contains("{\"Title\":\"Amount\",\"Key\":\"AMOUNT\",\"Value\":\"50.00\"", payer);
            Assert.Equal(new[] { "Globe" }, ShopSite.Titles(review));
            Assert.Contains("Total: <span class=\"redcol\">50</span>", review);
            Assert.Contains("data-action=\"payPalConfirm\"", review);
        }

        [Fact]
        public void AnAcceptedPaymentSavesTheOrderWithItsTransactionAndMailsIt()
        {
            Checkout("Atlas", 40, 1);
            string token = Regex.Match(_bob.Url.Query, "token=([^&]+)").Groups[1].Value;
            // Posts the token from the review URL to the accept path on the approval page's host.
            // The payment is then accepted before ConfirmOrder completes the order.
            Assert.Equal("accepted", _bob.Send(_approval.GetLeftPart(UriPartial.Authority) + "/stand-in/accept", Encoding.ASCII.GetBytes("token=" + token), "application/x-www-form-urlencoded"));
            int before = _site.Mail.Length;
            Assert.Equal("The order has been sent. ", _site.Call(_bob, "ConfirmOrder", new { PayPalPayment = true })["success"]);
            // Exactly two mails follow the count taken before confirming, the vendor's first and
            // then the member's. Only each mail's To: header is compared.
            Assert.Equal(new[] { "To: vendor@cysarix.test", "To: bob.member@cysarix.test" },
                _site.Mail.Skip(before).Select(m => Regex.Match(m, "^To: .*$", RegexOptions.Multiline).Value.TrimEnd()).ToArray());

            string history = _site.View(_bob, "history");
            Assert.Equal(new[] { "Atlas" }, ShopSite.Titles(history));
            // The newest order is taken as the highest option value on the member's history page.
            int order = Regex.Matches(history, "<option[^>]* value=\"(\\d+)\"").Cast<Match>().Max(m => int.Parse(m.Groups[1].Value));
            string detail = _site.View(_site.Admin, "order&pid=" + order);
            Assert.Equal(new[] { "Atlas" }, ShopSite.Titles(detail));
            // The transaction ID must be 17 uppercase letters or digits, followed by the payer
            // details.
            Assert.Matches("Paid with PayPal \\(Transaction ID [A-Z0-9]{17}\\)<br><br>First name: Pat", detail);
            Assert.Contains("<option selected=\"selected\" value=\"Saved\">", detail);
        }

        [Fact]
        public void AnUnpaidPaymentShowsTheErrorViewAndCompletesNoOrder()
        {
            // Stock is 1, and no accept is posted for this payment.
            int id = Product("Compass", 12, 1);
            Checkout(id, 1);
            int before = _site.Mail.Length;
            // ConfirmOrder returns an error string that begins with the error code. That string is
            // then appended to the paypalerror view's query to render its message.
            string error = (string)_site.Call(_bob, "ConfirmOrder", new { PayPalPayment = true })["error"];
            Assert.StartsWith("ErrorCode=10486&Desc=", error);
            Assert.Contains("class=\"sc-error\">This transaction couldn&#39;t be completed.</div>", _site.View(_bob, "paypalerror&" + error));

            // The failed payment leaves stock at 1, keeps the item in the cart and sends no mail.
            // The order stays at Initialize with no PayPal line.
            Assert.Equal("1", ((IDictionary)_site.Call(_bob, "GetProductPrice", new { ProductId = id })["data"])["stock"]);
            Assert.Equal(1, ShopSite.CartCount(_site.View(_bob, "cart")));
            Assert.Equal(before, _site.Mail.Length);
            string history = _site.View(_bob, "history");
            int order = Regex.Matches(history, "<option[^>]* value=\"(\\d+)\"").Cast<Match>().Max(m => int.Parse(m.Groups[1].Value));
            string detail = _site.View(_site.Admin, "order&pid=" + order);
            Assert.Contains("Compass", detail);
            Assert.Contains("<option selected=\"selected\" value=\"Initialize\">", detail);
            Assert.DoesNotContain("Paid with PayPal (", detail);
        }

        private Uri _approval;
        private string _approvalPage;

        private int Product(string title, double price, int stock)
        {
            return _site.AddProduct(title, price, stock);
        }

        private string Checkout(string title, double price, int amount)
        {
            // Stock 5 covers the amounts these tests put in the cart.
            return Checkout(Product(title, price, 5), amount);
        }

        /// <summary>Puts the product into Bob's (emptied) cart, clicks the PayPal button and approves the payment as Pat; gives the review view.</summary>
        private string Checkout(int product, int amount)
        {
            _site.EmptyCart(_bob);
            _site.Call(_bob, "AddToCart", new { ProductId = product, Amount = amount });
            string cart = _site.View(_bob, "cart");
            // The button's full form name is found by its btnPayPal suffix, since the container
            // prefix isn't fixed here.
            string approval = _bob.Submit(cart, Regex.Match(cart, "name=\"([^\"]*btnPayPal)\"").Groups[1].Value, "PayPal");
            _approval = _bob.Url;
            _approvalPage = approval;
            Assert.Equal("/cgi-bin/webscr", _approval.AbsolutePath);
            // The approval page must come from a different port than the site, so the button
            // really sent the browser to the payment host.
            Assert.NotEqual(new Uri(_site.Session.Host.SiteUrl).Port, _approval.Port);
            // Posting the approval form with a first name returns to the shop's review view, which
            // is the page Checkout returns.
            return _bob.Submit(approval, "FIRSTNAME", "Pat", "approve", "Continue");
        }
    }
}
