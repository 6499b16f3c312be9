/*
 * Exercises the shop's SharePoint lists and its WebMethods page methods through the host. Methods
 * are called as the admin or as member users, and their JSON results are read as dictionaries.
 * Tests cover the first load, products with size/type prices and stock, the cart, orders with mail
 * and history, bidding, settings and the order-form template, and the refusal of admin methods to
 * members. All tests share one ShopSite fixture. So every test that relies on cart or settings
 * state first empties the cart or saves settings again through OrderForm, and each adds its own
 * product.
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
    /// <summary>019's lists, settings and page methods (WebMethods.aspx), through the host.</summary>
    public class ShopTests : IClassFixture<ShopSite>
    {
        private readonly ShopSite _site;

        public ShopTests(ShopSite site)
        {
            _site = site;
        }

        [Fact]
        public void TheFirstLoadMakesTheListsAndSeedsTheSettings()
        {
            // The first load must report no errors and leave each of the twelve lists with an
            // AllItems page that renders a heading.
            Assert.Equal(string.Empty, ShopSite.Errors(_site.FirstLoad));
            foreach (string list in new[] { "Products", "Category", "Subcategory", "Bidding", "BiddingInfo", "Cart", "Settings", "Templates", "Approvers", "History", "PayPal", "Stock" })
            {
                Assert.Contains("<h1", _site.Session.Get("Lists/" + list + "/AllItems.aspx"));
            }
            var settings = (IDictionary)_site.Call(_site.Admin, "GetGeneralSettings")["data"];
            Assert.Equal("10", settings["ProductsPerPage"]);
            // These are the seeded defaults, read before any test in this class saves settings of
            // its own.
            Assert.True((bool)settings["EnableBidding"] && (bool)settings["EnableStock"] && (bool)settings["EnableNewDesign"] && (bool)settings["SendEmail"]);
            string settingsView = _site.Session.Get("Lists/Settings/AllItems.aspx");
            Assert.Contains("Usage", settingsView);
            Assert.Contains("Products per page", settingsView);
            // Usage is shown in the forms; the prices the shop's own editor keeps are not.
            Assert.Contains("ff_Usage", _site.Session.Get("Lists/Settings/NewForm.aspx"));
            // The Settings form shows Usage, while the Products form hides Prices.
            Assert.DoesNotContain("ff_Prices", _site.Session.Get("Lists/Products/NewForm.aspx"));
        }

        [Fact]
        public void AnAdministratorAddsEditsAndDeletesAProductWithItsPricesAndStock()
        {
            // Base price 20 with stock 4. The strings give per-variant price and stock as
            // Size/Type=price/stock, so Large/Red costs 25 with none in stock and is flagged
            // out-of-stock.
            int id = _site.AddProduct("Lamp", 20, 4, 0, 0, "Small/Red=21/2", "Large/Red=25/0");
            var prices = (IDictionary)_site.Call(_site.Admin, "GetPrices", new { ProductId = id })["data"];
            Assert.Equal(20, Convert.ToDouble(prices["Price"], CultureInfo.InvariantCulture));
            // GetPrices returns Stock1 as a number, while GetProductPrice returns price and stock
            // as strings.
            Assert.Equal(4, prices["Stock1"]);
            Assert.Equal(new object[] { "Small", "Large" }, ((ArrayList)prices["Sizes"]).ToArray());
            var price = (IDictionary)_site.Call(_site.Admin, "GetProductPrice", new { ProductId = id, Size = "Large", Type = "Red" })["data"];
            Assert.Equal("25", price["price"]);
            Assert.Equal("0", price["stock"]);
            Assert.Equal("out-of-stock", price["cssClass"]);

            // An edit made on stock the editor saw as it was is kept; one on stock changed meanwhile is refused.
            var saved = _site.Call(_site.Admin, "SavePrices", new
            {
                ProductId = id, Price = 19.5, Stock = 7, StockOld = 4,
                Prices = new[] { new { Size = "Small", Type = "Red", Price = 22.0, Stock = 5, StockOld = 2 }, new { Size = "Large", Type = "Red", Price = 26.0, Stock = 1, StockOld = 9 } },
                Sizes = new[] { "Small", "Large" }, Types = new[] { "Red" }
            });
            // StockOld 4 and Small/Red's StockOld 2 match the stored stock, so those edits are
            // kept. Large/Red claims StockOld 9 against a stored 0, so it alone is refused and
            // keeps stock 0, as the reads below show.
            Assert.Contains("Size: Large Type: Red - stock value changed", (string)saved["error"]);
            price = (IDictionary)_site.Call(_site.Admin, "GetProductPrice", new { ProductId = id, Size = "Small", Type = "Red" })["data"];
            Assert.Equal("22", price["price"]);
            Assert.Equal("5", price["stock"]);
            Assert.Equal("0", ((IDictionary)_site.Call(_site.Admin, "GetProductPrice", new { ProductId = id, Size = "Large", Type = "Red" })["data"])["stock"]);

            // Deleting returns a redirect to the products view. Afterwards, GetPrices reports that
            // the product no longer exists.
            Assert.EndsWith(ShopSite.Page + "?view=products", (string)_site.Call(_site.Admin, "DeleteProduct", new { ProductId = id })["redirectUrl"]);
            Assert.Equal("Product does not exist.", _site.Call(_site.Admin, "GetPrices", new { ProductId = id })["error"]);
        }

        [Fact]
        public void TheCartTakesChangesAndRemovesItemsWithinTheStock()
        {
            Browser bob = _site.As("CYSARIX\\bob");
            _site.EmptyCart(bob);
            int id = _site.AddProduct("Cup", 3, 5);
            // Adds 2, then 2 more, for 4 in the cart. A third 2 would make 6 against stock 5, so
            // it is refused with the stock count, and the cart stays at 4.
            Assert.Equal(2, ShopSite.Data(_site.Call(bob, "AddToCart", new { ProductId = id, Amount = 2 }), "amount"));
            _site.Call(bob, "AddToCart", new { ProductId = id, Amount = 2 });
            Assert.Equal("Only 5 left in stock.", _site.Call(bob, "AddToCart", new { ProductId = id, Amount = 2 })["error"]);
            // A size the product doesn't have is refused with its own message, and the cart keeps
            // 4.
            Assert.Equal("This size and type is not available.", _site.Call(bob, "AddToCart", new { ProductId = id, Size = "XL", Amount = 1 })["error"]);
            Assert.Equal(4, ShopSite.CartCount(_site.View(bob, "cart")));

            // Removing 9 of the 4 is refused. Removing 3 leaves one cup at price 3, so the total
            // is 3. RemoveAllFromCart then empties the cart.
            Assert.Equal("Wrong value.", _site.Call(bob, "RemoveFromCart", new { ProductId = id, Amount = 9 })["error"]);
            _site.Call(bob, "RemoveFromCart", new { ProductId = id, Amount = 3 });
            string cart = _site.View(bob, "cart");
            Assert.Equal(1, ShopSite.CartCount(cart));
            Assert.Contains("Total: <span class=\"redcol\">3</span>", cart);
            _site.Call(bob, "RemoveAllFromCart", new { ProductId = id, Amount = 1 });
            Assert.Contains("The cart is empty.", _site.View(bob, "cart"));
        }

        [Fact]
        public void AnOrderWithoutPaymentIsCheckedSavedTakenFromStockMailedAndEmptiesTheCart()
        {
            Browser bob = _site.As("CYSARIX\\bob");
            _site.EmptyCart(bob);
            // OrderForm sets the vendor address and the three-field order template. The three
            // templates below are the vendor mail, the client mail and the product line, with
            // their $…$ placeholders.
            OrderForm();
            _site.NewItem("Lists/Templates", "Title$ctl00$TextField", "EmailTemplate", "Value$ctl00$TextField", "$NAME$ ordered: $PRODUCT_LIST$ Total $TOTAL$ to $ADDRESS$");
            _site.NewItem("Lists/Templates", "Title$ctl00$TextField", "EmailClientTemplate", "Value$ctl00$TextField", "Sent to $ADDRESS$");
            _site.NewItem("Lists/Templates", "Title$ctl00$TextField", "ProductTemplate", "Value$ctl00$TextField", "$PRODUCT_COUNT$ x $PRODUCT_NAME$ ($PRODUCT_SIZE$)");
            // No base stock. The Tall/Blue variant costs 15 with stock 3, so 2 of them total 30
            // and leave 1.
            int id = _site.AddProduct("Vase", 10, 0, 0, 0, "Tall/Blue=15/3");
            _site.Call(bob, "AddToCart", new { ProductId = id, Size = "Tall", Type = "Blue", Amount = 2 });

            var form = (IDictionary)_site.Call(bob, "GetOrderForm")["data"];
            Assert.Equal("30", form["total"]);
            var fields = ((ArrayList)form["fields"]).Cast<IDictionary>().ToList();
            // The form lists the template's fields in order, with NAME already filled from the
            // member's profile name.
            Assert.Equal(new object[] { "NAME", "ADDRESS", "DELIVERY" }, fields.Select(f => f["Key"]).ToArray());
            Assert.Equal("Bob Member", fields[0]["Value"]);
            // An empty address is refused with the required-field message.
            Assert.Equal("Address is required.", _site.Call(bob, "ConfirmOrder", Order("Bob Member", ""))["error"]);

            int before = _site.Mail.Length;
            // The address's newline comes out as <br> and its & as &amp; in both mails. The vendor
            // mail carries an order link and the filled templates: "2 x Vase (Tall)" and total 30.
            Assert.Equal("The order has been sent. ", _site.Call(bob, "ConfirmOrder", Order("Bob Member", "Main Street 1\nSmith & Sons"))["success"]);
            string[] mail = _site.Mail.Skip(before).ToArray();
            Assert.Equal(2, mail.Length);
            Assert.Contains("To: vendor@cysarix.test", mail[0]);
            Assert.Contains("Subject: New order from Bob Member", mail[0]);
            Assert.Matches("http://127\\.0\\.0\\.1:\\d+/SitePages/Shop\\.aspx\\?view=order&pid=\\d+<br><br>Bob Member ordered: 2 x Vase \\(Tall\\)\\s+Total 30", mail[0]);
            Assert.Contains("To: bob.member@cysarix.test", mail[1]);
            Assert.Contains("Subject: Your order", mail[1]);
            Assert.All(mail, m => Assert.Contains("to Main Street 1<br>Smith &amp; Sons", m));
            // Stock falls from 3 to 1. The emptied cart makes GetOrderForm return an error, and
            // the History list holds the address.
            Assert.Equal("1", ((IDictionary)_site.Call(bob, "GetProductPrice", new { ProductId = id, Size = "Tall", Type = "Blue" })["data"])["stock"]);
            Assert.Equal("The cart is empty.", _site.Call(bob, "GetOrderForm")["error"]);
            Assert.Contains("Main Street 1", _site.Session.Get("Lists/History/AllItems.aspx"));
        }

        [Fact]
        public void HistoryShowsTheOrdersAndReorderFillsTheCartAndTheAdministratorSetsTheStatus()
        {
            Browser bob = _site.As("CYSARIX\\bob");
            _site.EmptyCart(bob);
            OrderForm();
            int id = _site.AddProduct("Kettle", 8, 10);
            _site.Call(bob, "AddToCart", new { ProductId = id, Amount = 3 });
            _site.Call(bob, "ConfirmOrder", Order("Bob Member", "Side Street 2"));

            string history = _site.View(bob, "history");
            // Takes the order just placed as the highest order ID among the history's options.
            int order = Regex.Matches(history, "<option[^>]* value=\"(\\d+)\"").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).Max();
            Assert.Equal(new[] { "Kettle" }, ShopSite.Titles(history));
            // ResendOrder refills the cart with the order's 3 kettles at 8 each, for a total of
            // 24, and redirects to the cart view. The cart is then emptied again so later tests
            // start without it.
            Assert.Equal(ShopSite.Page + "?view=cart", ((string)_site.Call(bob, "ResendOrder", new { OrderId = order })["redirectUrl"]).TrimStart('/'));
            string cart = _site.View(bob, "cart");
            Assert.Equal(3, ShopSite.CartCount(cart));
            Assert.Contains("Total: <span class=\"redcol\">24</span>", cart);
            _site.EmptyCart(bob);

            string detail = _site.View(_site.Admin, "order&pid=" + order);
            Assert.Equal(new[] { "Kettle" }, ShopSite.Titles(detail));
            // The admin's order view shows the submitted fields and the initial Saved status.
            Assert.Contains("<td>Name: Bob Member<br>Address: Side Street 2<br>Delivery: Post</td>", detail);
            Assert.Contains("<option selected=\"selected\" value=\"Saved\">", detail);
            // Finds the status list's form name and derives the save button's name from it by
            // swapping the control ID.
            string status = Regex.Match(detail, "name=\"([^\"]*lstStatuses)\"").Groups[1].Value;
            detail = _site.Admin.Submit(detail, status, "Completed", status.Replace("lstStatuses", "btnSave"), "Save");
            Assert.Contains("<option selected=\"selected\" value=\"Completed\">", _site.View(_site.Admin, "order&pid=" + order));
            // The member's view of the same order has no order controls.
            Assert.DoesNotContain("order-controls", _site.View(bob, "order&pid=" + order));
        }

        [Fact]
        public void AHigherBidIsTakenAndTheOutbidUserMailedWhileALowerOrLateBidIsRefused()
        {
            int id = _site.AddProduct("Painting", 50, -1);
            // NewBiddingInfo creates the bidding item for the product and returns its ID. Bidding
            // then sets the item to run from yesterday to tomorrow, starting at 50.
            int info = Convert.ToInt32(ShopSite.Data(_site.Call(_site.Admin, "NewBiddingInfo", new { ProductId = id.ToString() }), "id"));
            Bidding(info, id, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1));
            Browser bob = _site.As("CYSARIX\\bob"), vera = _site.As("CYSARIX\\vera");

            Assert.Equal("Last bid: 60", ShopSite.Data(_site.Call(bob, "DoMakeBid", new { ProductId = id.ToString(), Amount = "60" }), "lastBid"));
            // A bid must exceed the current one: 55 against 60 is refused. The bid of 70 is taken
            // and mails only the outbid member.
            Assert.Equal("The bid must be more than the current bid of 60.", _site.Call(vera, "DoMakeBid", new { ProductId = id.ToString(), Amount = "55" })["error"]);
            int before = _site.Mail.Length;
            Assert.Equal("Last bid: 70", ShopSite.Data(_site.Call(vera, "DoMakeBid", new { ProductId = id.ToString(), Amount = "70" }), "lastBid"));
            string mail = _site.Mail.Skip(before).Single();
            Assert.Contains("To: bob.member@cysarix.test", mail);
            Assert.Contains("New bid for Painting.", mail);
            // A product under bidding can't be added to the cart.
            Assert.Equal("You cannot purchase this product.", _site.Call(bob, "AddToCart", new { ProductId = id, Amount = 1 })["error"]);

            // Moving the bidding window into the past makes any further bid fail as ended.
            Bidding(info, id, DateTime.Now.AddDays(-3), DateTime.Now.AddDays(-2));
            Assert.StartsWith("Bidding ended on ", (string)_site.Call(bob, "DoMakeBid", new { ProductId = id.ToString(), Amount = "90" })["error"]);
        }

        [Fact]
        public void SettingsAndTheOrderFormTemplateAreSavedAndReadBack()
        {
            // EnableStock false is saved and read back. OrderForm then saves the settings the
            // other tests expect.
            _site.Call(_site.Admin, "SaveGeneralSettings", new
            {
                VendorEmail = "sales@cysarix.test", SendFrom = "shop@cysarix.test", ProductsPerPage = "10", SendEmail = true, SendEmailClient = true,
                SendEmailBidding = true, EnableBidding = true, EnablePayPal = true, EnableStock = false, EnableNewDesign = true
            });
            var settings = (IDictionary)_site.Call(_site.Admin, "GetGeneralSettings")["data"];
            Assert.Equal("sales@cysarix.test", settings["VendorEmail"]);
            Assert.Equal("shop@cysarix.test", settings["SendFrom"]);
            Assert.False((bool)settings["EnableStock"]);
            Assert.True((bool)settings["EnableNewDesign"]);
            OrderForm();

            // Fields come in four groups, each with a DisplayIndex. GetOrderNowEdit returns them
            // in one list ordered by that index, so NOTES (0) comes before PHONE (1), COLOUR (2)
            // and APPROVERS_PP (3).
            _site.Call(_site.Admin, "SaveOrderNowTemplate", new
            {
                TextFields = new[] { new { Title = "Phone", Key = "PHONE", Required = false, DisplayIndex = 1 } },
                MultiTextFields = new[] { new { Title = "Notes", Key = "NOTES", Required = false, RowCount = 4, DisplayIndex = 0 } },
                DropdownFields = new[] { new { Title = "Colour", Key = "COLOUR", Required = true, DisplayIndex = 2, Items = new[] { new { Key = "Red", Value = "Red" }, new { Key = "Blue", Value = "Blue" } } } },
                PickerFields = new[] { new { Title = "Approver", Key = "APPROVERS_PP", Required = true, DisplayIndex = 3 } }
            });
            var fields = ((ArrayList)ShopSite.Data(_site.Call(_site.Admin, "GetOrderNowEdit"), "fields")).Cast<IDictionary>().ToList();
            Assert.Equal(new object[] { "NOTES", "PHONE", "COLOUR", "APPROVERS_PP" }, fields.Select(f => f["Key"]).ToArray());
            // RowCount, Required and the dropdown items survive the round trip on each field.
            Assert.Equal(4, fields[0]["RowCount"]);
            Assert.Equal(new object[] { false, false, true, true }, fields.Select(f => f["Required"]).ToArray());
            Assert.Equal(new object[] { "Red", "Blue" }, ((ArrayList)fields[2]["Items"]).Cast<IDictionary>().Select(i => i["Key"]).ToArray());
            Assert.Equal(4, fields[3]["Type"]);
        }

        [Fact]
        public void AUserCallingAnAdministratorsMethodIsRefused()
        {
            Browser bob = _site.As("CYSARIX\\bob");
            // Every admin method called by a member returns "Forbidden.". The same ProductId
            // argument is sent to all of them, whether or not the method uses it.
            foreach (string method in new[] { "AddNewProduct", "GetGeneralSettings", "GetPayPalSettings", "GetOrderNowEdit", "GetPrices", "NewBiddingInfo" })
            {
                Assert.Equal("Forbidden.", _site.Call(bob, method, new { ProductId = "1" })["error"]);
            }
        }

        /// <summary>The order form: name, a required address and a choice of delivery; mails to the vendor and the client.</summary>
        private void OrderForm()
        {
            // These are the same settings the PayPal tests' constructor saves, so the mail
            // addresses match in both classes.
            _site.Call(_site.Admin, "SaveGeneralSettings", new
            {
                VendorEmail = "vendor@cysarix.test", SendFrom = "shop@cysarix.test", ProductsPerPage = "10", SendEmail = true, SendEmailClient = true,
                SendEmailBidding = true, EnableBidding = true, EnablePayPal = true, EnableStock = true, EnableNewDesign = true
            });
            // NAME and ADDRESS are required, and DELIVERY is optional with the single item Post.
            // There are no picker fields.
            _site.Call(_site.Admin, "SaveOrderNowTemplate", new
            {
                TextFields = new[] { new { Title = "Name", Key = "NAME", Required = true, DisplayIndex = 0 } },
                MultiTextFields = new[] { new { Title = "Address", Key = "ADDRESS", Required = true, RowCount = 3, DisplayIndex = 1 } },
                DropdownFields = new[] { new { Title = "Delivery", Key = "DELIVERY", Required = false, DisplayIndex = 2, Items = new[] { new { Key = "Post", Value = "Post" } } } },
                PickerFields = new object[0]
            });
        }

        private static object Order(string name, string address)
        {
            // All values are sent as text fields keyed like the template, with DELIVERY always
            // Post.
            return new
            {
                TextFields = new[] { new { Key = "NAME", Title = "Name", Value = name }, new { Key = "ADDRESS", Title = "Address", Value = address }, new { Key = "DELIVERY", Title = "Delivery", Value = "Post" } }
            };
        }

        /// <summary>Saves the item's edit form with the bidder the form shows (the last bidder's name), as a browser posts it.</summary>
        private void Bidding(int info, int product, DateTime start, DateTime end)
        {
            // Reads the edit form's current Bidder value and posts it back HTML-decoded, so saving
            // the dates keeps the last bidder and doesn't encode it twice.
            string bidder = Regex.Match(_site.Session.Get("Lists/BiddingInfo/EditForm.aspx?ID=" + info), "<input[^>]*value=\"([^\"]*)\"[^>]*name=\"[^\"]*Bidder\\$").Groups[1].Value;
            // Dates are posted as M/d/yyyy and times as HH:mm in the invariant culture, one box
            // for the date and one for the time. Initial and current price are both reset to 50.
            _site.EditItem("Lists/BiddingInfo", info, "Bidder$ctl00$TextField", WebUtility.HtmlDecode(bidder), "Product$Lookup", product.ToString(),
                "StartDate$ctl00$DateTimeField$DateTimeFieldDate", start.ToString("M/d/yyyy", CultureInfo.InvariantCulture), "StartDate$ctl00$DateTimeField$DateTimeFieldTime", start.ToString("HH:mm", CultureInfo.InvariantCulture),
                "EndDate$ctl00$DateTimeField$DateTimeFieldDate", end.ToString("M/d/yyyy", CultureInfo.InvariantCulture), "EndDate$ctl00$DateTimeField$DateTimeFieldTime", end.ToString("HH:mm", CultureInfo.InvariantCulture),
                "InitialPrice$ctl00$TextField", "50", "CurrentPrice$ctl00$TextField", "50");
        }
    }
}
