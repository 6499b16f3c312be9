using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using CysaRix.Tests.Helpers;

namespace CysaRix.Tests.Shop
{
    /// <summary>
    /// A host with a web part page holding the shop web part (its first load has made the shop's
    /// lists), Ada Admin's browser on it, and the steps of 019's views, page methods and list forms.
    /// </summary>
    public sealed class ShopSite : IDisposable
    {
        public const string Main = SiteSession.Main;
        public const string Page = "SitePages/Shop.aspx";
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        public ShopSite()
        {
            Session = new SiteSession();
            string page = Admin.Submit(Session.Get("_layouts/spcf.aspx"), Main + "PageName", "Shop", Main + "CreateButton", "Create");
            Admin.Submit(page, Main + "Gallery", "ShopingCartWebpart.webpart", Main + "Zone", "Left", Main + "AddButton", "Add");
            FirstLoad = View(Admin, "products");
        }

        public SiteSession Session { get; private set; }

        public Browser Admin { get { return Session.Browser; } }

        /// <summary>The products view as the web part's first load gave it.</summary>
        public string FirstLoad { get; private set; }

        public Browser As(string account)
        {
            Browser browser = new Browser();
            browser.SignInAs(Session.Host.SiteUrl, account);
            return browser;
        }

        /// <summary>The shop page with this query (after "?view=").</summary>
        public string View(Browser browser, string query)
        {
            return browser.Get(Session.Host.SiteUrl + Page + "?view=" + query);
        }

        /// <summary>Calls a page method as the script does; gives its answer (success, error, redirectUrl, data).</summary>
        public Dictionary<string, object> Call(Browser browser, string method, object model = null)
        {
            Dictionary<string, object> values = Json.Deserialize<Dictionary<string, object>>(Json.Serialize(model ?? new object()));
            values["WebUrl"] = Session.Host.SiteUrl;
            values["PageUrl"] = Session.Host.SiteUrl + Page + "?view=products";
            string answer = browser.Send(Session.Host.SiteUrl + "_layouts/Cysarix.ShopingCart/WebMethods.aspx/" + method,
                Encoding.UTF8.GetBytes(Json.Serialize(new { model = values })), "application/json; charset=utf-8");
            return Json.Deserialize<Dictionary<string, object>>((string)Json.Deserialize<Dictionary<string, object>>(answer)["d"]);
        }

        public static object Data(Dictionary<string, object> answer, string name)
        {
            return ((IDictionary)answer["data"])[name];
        }

        /// <summary>Submits a list item's edit form with these fields (name after "ff_", value).</summary>
        public string EditItem(string listUrl, int id, params string[] fields)
        {
            return Admin.Submit(Session.Get(listUrl + "/EditForm.aspx?ID=" + id), Form(fields));
        }

        public string NewItem(string listUrl, params string[] fields)
        {
            return Admin.Submit(Session.Get(listUrl + "/NewForm.aspx"), Form(fields));
        }

        private static string[] Form(string[] fields)
        {
            List<string> form = new List<string>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                form.Add(Main + "ff_" + fields[i]);
                form.Add(fields[i + 1]);
            }
            form.Add(Main + "SaveButton");
            form.Add("Save");
            return form.ToArray();
        }

        /// <summary>Adds a category; gives its id.</summary>
        public int AddCategory(string title)
        {
            NewItem("Lists/Category", "Title$ctl00$TextField", title);
            return LastId("Lists/Category");
        }

        public int AddSubcategory(string title, int category)
        {
            NewItem("Lists/Subcategory", "Title$ctl00$TextField", title, "Category$Lookup", category.ToString());
            return LastId("Lists/Subcategory");
        }

        private int LastId(string listUrl)
        {
            return Regex.Matches(Session.Get(listUrl + "/AllItems.aspx"), "DispForm.aspx\\?ID=(\\d+)").Cast<Match>().Max(m => int.Parse(m.Groups[1].Value));
        }

        /// <summary>
        /// Adds a visible product as the administrator does (a new product, its item's form, its
        /// prices): a general price and stock, and for each of "size/type=price/stock" its own.
        /// </summary>
        public int AddProduct(string title, double price, int stock, int category = 0, int subcategory = 0, params string[] prices)
        {
            string redirect = (string)Call(Admin, "AddNewProduct")["redirectUrl"];
            int id = int.Parse(Regex.Match(redirect, "pid=(\\d+)").Groups[1].Value);
            EditItem("Lists/Products", id, "Title$ctl00$TextField", title, "Visible$ctl00$BooleanField", "on",
                "Description$ctl00$TextField", "<p>" + title + "</p>", "Description_x0020__x0028_For_x00$ctl00$TextField", title + " description",
                "Category$Lookup", category.ToString(), "SubCategory$Lookup", subcategory.ToString());
            List<object> list = new List<object>();
            foreach (string p in prices)
            {
                string[] parts = p.Split('/', '=');
                list.Add(new { Size = parts[0], Type = parts[1], Price = double.Parse(parts[2], CultureInfo.InvariantCulture), Stock = int.Parse(parts[3]), StockOld = -1 });
            }
            Call(Admin, "SavePrices", new
            {
                ProductId = id, Price = price, Stock = stock, StockOld = -1, Prices = list,
                Sizes = prices.Select(p => p.Split('/')[0]).Distinct().ToList(), Types = prices.Select(p => p.Split('/', '=')[1]).Distinct().ToList()
            });
            return id;
        }

        /// <summary>Takes everything out of the user's cart (as the cart view lists it).</summary>
        public void EmptyCart(Browser browser)
        {
            foreach (Match product in Regex.Matches(View(browser, "cart"), "data-pid=\"(\\d+)\" data-size=\"([^\"]*)\" data-type=\"([^\"]*)\" data-quantity=\"(\\d+)\""))
            {
                Call(browser, "RemoveAllFromCart", new
                {
                    ProductId = int.Parse(product.Groups[1].Value), Size = WebUtility.HtmlDecode(product.Groups[2].Value),
                    Type = WebUtility.HtmlDecode(product.Groups[3].Value), Amount = int.Parse(product.Groups[4].Value)
                });
            }
        }

        /// <summary>The count the menu shows for the cart.</summary>
        public static int CartCount(string view)
        {
            return int.Parse(Regex.Match(view, "data-role=\"cart-count\">(\\d+)<").Groups[1].Value);
        }

        /// <summary>The products a view shows (those its style sheet's "hidden" class does not hide), by title, in order.</summary>
        public static string[] Titles(string view)
        {
            return Regex.Matches(view, "<div class=\"product ([^\"]*)\" data-role=\"product\"[^>]*>\\s*<a class=\"image\".*\\s*<div class=\"info\">\\s*<h3 class=\"title\"><a[^>]*>([^<]*)</a>")
                .Cast<Match>().Where(m => !m.Groups[1].Value.Split(' ').Contains("hidden")).Select(m => WebUtility.HtmlDecode(m.Groups[2].Value)).ToArray();
        }

        /// <summary>What the page collected as errors while building the view.</summary>
        public static string Errors(string view)
        {
            return WebUtility.HtmlDecode(Regex.Match(view, "id=\"[^\"]*hdnError\" name=\"[^\"]*\"(?: value=\"([^\"]*)\")?").Groups[1].Value);
        }

        /// <summary>The messages the farm's mail server has received so far (their headers and decoded bodies).</summary>
        public string[] Mail
        {
            get
            {
                string folder = Path.Combine(Session.DataFile + ".mail", "new");
                return Directory.Exists(folder)
                    ? Directory.GetFiles(folder).OrderBy(File.GetLastWriteTimeUtc).ThenBy(f => f).Select(Decode).ToArray()
                    : new string[0];
            }
        }

        private static string Decode(string file)
        {
            string text = File.ReadAllText(file);
            int body = text.IndexOf("\n\n", StringComparison.Ordinal);
            return body < 0 || !text.Contains("base64") ? text
                : text.Substring(0, body) + "\n\n" + Encoding.UTF8.GetString(Convert.FromBase64String(text.Substring(body + 2).Trim()));
        }

        public void Dispose()
        {
            Session.Dispose();
        }
    }
}
