/*
 * Drives the shop's web part views through a hosted site and a scripted browser, checking the
 * rendered HTML and the JSON returned by the page's service calls. The tests in ShopViewTests
 * share one ShopSite fixture, so settings, products and carts that one test leaves behind are seen
 * by the others. Each test therefore clears the cart it uses and builds its own products first.
 * ShopLicenceTests builds and disposes a site of its own because it restarts that site's session
 * with a changed farm property.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using CysaRix.Tests.Helpers;
using Xunit;

namespace CysaRix.Tests.Shop
{
    /// <summary>019's views on the web part page, through the host.</summary>
    public class ShopViewTests : IClassFixture<ShopSite>
    {
        /// <summary>
        /// One ShopSite instance that xUnit shares across every test in this class.
        /// </summary>
        private readonly ShopSite _site;

        public ShopViewTests(ShopSite site)
        {
            _site = site;
        }

        [Fact]
        public void TheProductsViewSearchesSortsAndPagesAndAProductShowsItsPriceAndStockPerSizeAndType()
        {
            // Two products per page, so the three Garden products below need two pages.
            Settings(2);
            int garden = _site.AddCategory("Garden"), tools = _site.AddSubcategory("Tools", garden);
            _site.AddCategory("Kitchen");
            _site.AddProduct("Rake", 15, 4, garden, tools);
            _site.AddProduct("Hoe", 9, 4, garden);
            // Each variant string carries size, type, price and stock, so size S of type Steel
            // costs 20 with 2 in stock, and size L costs 24 with none.
            int spade = _site.AddProduct("Spade", 20, -1, garden, tools, "S/Steel=20/2", "L/Steel=24/0");

            string page = Products("{CategoryId=" + garden + "}");
            Assert.Equal(new[] { "Hoe", "Rake" }, ShopSite.Titles(page));
            // The page-2 link is taken from the first page's HTML and decoded, because its query
            // string's ampersands are written as &amp; in the href.
            string next = WebUtility.HtmlDecode(Regex.Match(page, "href=\"/(SitePages/Shop\\.aspx\\?view=products[^\"]*page=2[^\"]*)\"").Groups[1].Value);
            Assert.Equal(new[] { "Spade" }, ShopSite.Titles(_site.Session.Get(next)));
            Assert.Equal(new[] { "Rake", "Spade" }, ShopSite.Titles(Products("{CategoryId=" + garden + ",SubCategoryId=" + tools + "}")));
            // With two per page this ordering puts Spade (20) and Rake (15) on the first page, so
            // Hoe (9) falls to the second.
            Assert.Equal(new[] { "Spade", "Rake" }, ShopSite.Titles(Products("{CategoryId=" + garden + ",OrderById=2}")));
            Assert.Equal(new[] { "Hoe" }, ShopSite.Titles(Products("{SearchPattern=hoe}")));

            // A search typed in the view (a postback) starts again at its first page.
            page = _site.View(_site.Admin, "products");
            // The text box's full form name carries the naming-container prefix, so it is read
            // from the page rather than hard-coded.
            string filter = Regex.Match(page, "name=\"([^\"]*txtFilter)\"").Groups[1].Value;
            Assert.Equal(new[] { "Spade" }, ShopSite.Titles(_site.Admin.Submit(page, filter, "spade")));

            string product = _site.View(_site.Admin, "product&pid=" + spade);
            Assert.Equal(new[] { "Spade" }, ShopSite.Titles(product));
            Assert.Contains("<div class=\"description\"><p>Spade</p></div>", product);
            // The first size, S, is preselected, so the price and stock shown below are those of S
            // (20 and 2).
            Assert.Matches("<option selected=\"selected\" value=\"S\">S</option>\\s*<option value=\"L\">L</option>", product);
            Assert.Contains("<div class=\"price\" data-role=\"price\">20</div>", product);
            Assert.Contains("<span class=\"number in-stock\" data-role=\"stock\">2</span>", product);
            // The Call result holds the payload under "data"; it is read as an IDictionary to
            // reach the price, stock and CSS class of size L.
            var large = (IDictionary)_site.Call(_site.Admin, "GetProductPrice", new { ProductId = spade, Size = "L", Type = "Steel" })["data"];
            Assert.Equal(new object[] { "24", "0", "out-of-stock" }, new[] { large["price"], large["stock"], large["cssClass"] });
            // Goes back to ten per page so the other tests on the shared fixture do not see their
            // product lists cut at two.
            Settings(10);
        }

        [Fact]
        public void TheCartViewShowsWhatIsAddedChangedAndRemovedWithItsTotalAndTheMenuCountsIt()
        {
            Browser bob = _site.As("CYSARIX\\bob");
            // The fixture is shared, so the cart may still hold items from another test and must
            // be emptied before counting.
            _site.EmptyCart(bob);
            int cup = _site.AddProduct("Teacup", 4, 10);
            Assert.Contains("data-action=\"addToCart\">Add to cart</button>", _site.View(bob, "product&pid=" + cup));
            _site.Call(bob, "AddToCart", new { ProductId = cup, Amount = 2 });
            _site.Call(bob, "AddToCart", new { ProductId = cup, Amount = 3 });
            // 2 + 3 - 1 leaves 4 Teacups at 4 each, which gives the quantity of 4 and the total of
            // 16 checked below.
            _site.Call(bob, "RemoveFromCart", new { ProductId = cup, Amount = 1 });

            string cart = _site.View(bob, "cart");
            Assert.Equal(4, ShopSite.CartCount(cart));
            Assert.Equal(new[] { "Teacup" }, ShopSite.Titles(cart));
            Assert.Contains("Quantity: <span class=\"quantity\">4</span>", cart);
            Assert.Contains("<span class=\"total\">Total: 16</span>", cart);
            Assert.Contains("Total: <span class=\"redcol\">16</span>", cart);
            Assert.Contains("data-action=\"removeFromCart\"", cart);
            Assert.Contains("data-form=\"cartRemove\"", cart);
            Assert.Contains("value=\"Order without payment\"", cart);

            // Removes the whole line at once, after which the menu count falls to 0 and the
            // empty-cart text shows.
            _site.Call(bob, "RemoveAllFromCart", new { ProductId = cup, Amount = 4 });
            cart = _site.View(bob, "cart");
            Assert.Equal(0, ShopSite.CartCount(cart));
            Assert.Contains("The cart is empty.", cart);
        }

        [Fact]
        public void AnOrderFromTheCartGoesToThePickedApproverAndShowsInTheHistory()
        {
            Browser bob = _site.As("CYSARIX\\bob");
            _site.EmptyCart(bob);
            // Defines the order form with a required Name text field and a required Approver
            // picker; Order fills in the same NAME and APPROVERS_PP keys.
            _site.Call(_site.Admin, "SaveOrderNowTemplate", new
            {
                TextFields = new[] { new { Title = "Name", Key = "NAME", Required = true, DisplayIndex = 0 } },
                MultiTextFields = new object[0], DropdownFields = new object[0],
                PickerFields = new[] { new { Title = "Approver", Key = "APPROVERS_PP", Required = true, DisplayIndex = 1 } }
            });
            int clock = _site.AddProduct("Clock", 30, 5);
            _site.Call(bob, "AddToCart", new { ProductId = clock, Amount = 1 });

            string cart = _site.View(bob, "cart");
            Assert.Contains("data-form=\"orderNow\"", cart);
            Assert.Matches("id=\"[^\"]*_APPROVERS_PP\"", cart);
            // With no approver the picker's Items are empty, so the required check on Approver
            // fails before anything is sent.
            Assert.Equal("Approver is required.", _site.Call(bob, "ConfirmOrder", Order(null))["error"]);
            // The mail count is taken first so that the first message after it is the one this
            // order sent.
            int before = _site.Mail.Length;
            Assert.Equal("The order has been sent. ", _site.Call(bob, "ConfirmOrder", Order("CYSARIX\\vera"))["success"]);
            // The mail goes to the approver picked in the order.
            Assert.Contains("To: vera.visitor@cysarix.test", _site.Mail.Skip(before).First());

            string history = _site.View(bob, "history");
            Assert.Equal(new[] { "Clock" }, ShopSite.Titles(history));
            Assert.Contains("Total: <span class=\"redcol\">30</span>", history);
            Assert.Contains("data-action=\"reorder\"", history);
        }

        [Fact]
        public void TheAdministratorHasTheNewProductPricesSettingsAndOrderFormDesignerAndAUserNot()
        {
            // AddNewProduct answers with a redirect to the new product's page, which carries the
            // new id as pid.
            string redirect = (string)_site.Call(_site.Admin, "AddNewProduct")["redirectUrl"];
            // The leading slash is trimmed so the path joins the site URL without a doubled slash.
            string product = _site.Admin.Get(_site.Session.Host.SiteUrl + redirect.TrimStart('/'));
            int id = int.Parse(Regex.Match(redirect, "pid=(\\d+)").Groups[1].Value);
            Assert.Contains("data-pid=\"" + id + "\"", product);
            Assert.Contains("/Lists/Products/EditForm.aspx?ID=" + id + "\">Edit product</a>", product);
            Assert.Contains("data-action=\"editPrices\"", product);
            // Each admin dialog form must be on the page for the administrator.
            foreach (string form in new[] { "editPrices", "generalSettings", "orderNowEdit", "payPalSettings" })
            {
                Assert.Contains("data-form=\"" + form + "\"", product);
            }
            Assert.Contains("data-field=\"VendorEmail\"", product);
            Assert.Contains("data-action=\"addProduct\"", product);

            // The same product list seen by a plain user must have none of the admin forms,
            // actions or edit links.
            string user = _site.View(_site.As("CYSARIX\\bob"), "products");
            Assert.DoesNotContain("data-form=\"generalSettings\"", user);
            Assert.DoesNotContain("data-action=\"addProduct\"", user);
            Assert.DoesNotContain("Edit product", user);
        }

        [Fact]
        public void ABiddingProductIsBidOnFromItsPage()
        {
            int id = _site.AddProduct("Sculpture", 100, -1);
            // NewBiddingInfo creates the bidding item and returns its id, which EditItem then
            // fills in.
            int info = Convert.ToInt32(ShopSite.Data(_site.Call(_site.Admin, "NewBiddingInfo", new { ProductId = id.ToString() }), "id"));
            // The start is a day ago and the end two days ahead, so bidding is open when the page
            // is viewed; the dates use the invariant M/d/yyyy form.
            _site.EditItem("Lists/BiddingInfo", info, "Product$Lookup", id.ToString(),
                "StartDate$ctl00$DateTimeField$DateTimeFieldDate", DateTime.Now.AddDays(-1).ToString("M/d/yyyy", CultureInfo.InvariantCulture), "StartDate$ctl00$DateTimeField$DateTimeFieldTime", "00:00",
                "EndDate$ctl00$DateTimeField$DateTimeFieldDate", DateTime.Now.AddDays(2).ToString("M/d/yyyy", CultureInfo.InvariantCulture), "EndDate$ctl00$DateTimeField$DateTimeFieldTime", "00:00",
                "InitialPrice$ctl00$TextField", "100", "CurrentPrice$ctl00$TextField", "100");
            Browser bob = _site.As("CYSARIX\\bob");

            string page = _site.View(bob, "product&pid=" + id);
            Assert.Contains("Last bid: 100", page);
            Assert.Matches("<button type=\"button\" class=\"gencol\" data-action=\"lcaBid\"\\s*>Place bid</button>", page);
            Assert.Contains("data-form=\"makeBid\"", page);
            // A product open for bidding offers a bid button in place of add to cart.
            Assert.DoesNotContain("data-action=\"addToCart\"", page);
            // A bid of 120 replaces the last bid of 100 and is shown both on the product page and
            // in the product list.
            Assert.Equal("Last bid: 120", ShopSite.Data(_site.Call(bob, "DoMakeBid", new { ProductId = id.ToString(), Amount = "120" }), "lastBid"));
            Assert.Contains("Last bid: 120", _site.View(bob, "product&pid=" + id));
            Assert.Contains("Last bid: 120", _site.View(bob, "products"));
        }

        private string Products(string searchParameters)
        {
            // The braced search parameters are escaped so that commas, braces and equals signs
            // survive the query string.
            return _site.View(_site.Admin, "products&searchParameters=" + Uri.EscapeDataString(searchParameters));
        }

        private void Settings(int productsPerPage)
        {
            // Every feature flag is switched on, and the page size is sent as a string.
            _site.Call(_site.Admin, "SaveGeneralSettings", new
            {
                VendorEmail = "vendor@cysarix.test", SendFrom = "shop@cysarix.test", ProductsPerPage = productsPerPage.ToString(), SendEmail = true, SendEmailClient = true,
                SendEmailBidding = true, EnableBidding = true, EnablePayPal = true, EnableStock = true, EnableNewDesign = true
            });
        }

        private static object Order(string approver)
        {
            // With a null approver the picker is sent with no Items, which ConfirmOrder rejects as
            // a missing approver.
            return new
            {
                TextFields = new[] { new { Key = "NAME", Title = "Name", Value = "Bob Member" } },
                PickerFields = new[] { new { Key = "APPROVERS_PP", Title = "Approver", Items = approver == null ? new object[0] : new object[] { new { Name = approver, LoginName = approver } } } }
            };
        }
    }

    /// <summary>019 once its trial is over.</summary>
    public class ShopLicenceTests
    {
        [Fact]
        public void OnceTheTrialIsOverTheViewsShowTheNoticeOnly()
        {
            // Its own site, disposed at the end, so the restart below leaves the shared fixture
            // untouched.
            using (ShopSite site = new ShopSite())
            {
                site.AddProduct("Chair", 40, 1);
                Assert.Equal(new[] { "Chair" }, ShopSite.Titles(site.View(site.Admin, "products")));
                // Restarts the session with the named farm property rewritten to a tick count four
                // days in the past, after which the views show only the licence notice.
                site.Session.Restart(farm => farm.Root.Element("Properties").Elements("Property")
                    .Single(p => (string)p.Attribute("Name") == "Solution_b7d39338-a6f4-4e27-af89-cbbd22adfc4b_ProductData").Value = DateTime.Now.AddDays(-4).Ticks.ToString());
                // Every view must show the notice and no titles, menu, forms or search controls.
                foreach (string view in new[] { "products", "cart", "history" })
                {
                    string page = site.View(site.Admin, view);
                    Assert.Contains("License for CysaRix Shopping Cart v1.0.0.0 is not provided.", page);
                    Assert.Empty(ShopSite.Titles(page));
                    Assert.DoesNotContain("class=\"menu", page);
                    Assert.DoesNotContain("data-form=", page);
                    Assert.DoesNotContain("search-controls", page);
                }
            }
        }
    }
}
