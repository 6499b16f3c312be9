using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using CysaRix.Tests.Helpers;

namespace CysaRix.Tests.WebParts
{
    /// <summary>
    /// A host with the Professional Calendar's lists (Events here, Milestones in the second site
    /// collection), Ada Admin's browser on it, and the steps of 018's pages as a browser takes them
    /// (the form's current values posted, scripts' postbacks made by hand).
    /// </summary>
    public sealed class CalendarSite : IDisposable
    {
        public const string Main = SiteSession.Main;
        public const string Dialog = "ctl00$PlaceHolderDialogBodyMainSection$";
        public const string Tool = Main + "ToolPane$ToolPart0$";
        public const string Picker = "_layouts/cysarix.webparts/ProfessionalCalendarPickerPage.aspx";
        public const string Daily = "<recurrence><rule><firstDayOfWeek>su</firstDayOfWeek><repeat><daily dayFrequency=\"1\" /></repeat><repeatInstances>5</repeatInstances></rule></recurrence>";
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        public CalendarSite()
        {
            Session = new SiteSession();
            CreateList("", "Events");
            CreateList("sites/projects/", "Milestones");
        }

        public SiteSession Session { get; private set; }

        public Browser Browser { get { return Session.Browser; } }

        public string Url(string relative)
        {
            return Session.Host.SiteUrl + relative.TrimStart('/');
        }

        public string Get(string relative)
        {
            return Browser.Get(Url(relative));
        }

        public Browser As(string account)
        {
            Browser browser = new Browser();
            browser.SignInAs(Session.Host.SiteUrl, account);
            return browser;
        }

        public void CreateList(string web, string title)
        {
            Post(Get(web + "_layouts/create.aspx"), Main + "ListTitle", title, Main + "Template", "Events", Main + "CreateButton", "Create");
        }

        /// <summary>Adds an event on the list's new form (start and end as "yyyy-MM-dd HH:mm").</summary>
        public void AddEvent(string list, string title, string start, string end, string location = "", bool allDay = false, string recurrence = null, string description = "")
        {
            List<string> fields = new List<string> { Main + "ff_Title$ctl00$TextField", title, Main + "ff_Location$ctl00$TextField", location, Main + "ff_Description$ctl00$TextField", description };
            foreach (string[] date in new[] { new[] { "EventDate", start }, new[] { "EndDate", end } })
            {
                fields.AddRange(new[] { Main + "ff_" + date[0] + "$ctl00$DateTimeField$DateTimeFieldDate", date[1].Split(' ')[0], Main + "ff_" + date[0] + "$ctl00$DateTimeField$DateTimeFieldTime", date[1].Split(' ')[1] });
            }
            if (allDay)
            {
                fields.AddRange(new[] { Main + "ff_fAllDayEvent$ctl00$BooleanField", "on" });
            }
            if (recurrence != null)
            {
                fields.AddRange(new[] { Main + "ff_fRecurrence$ctl00$BooleanField", "on", Main + "ff_RecurrenceData$ctl00$TextField", recurrence });
            }
            fields.AddRange(new[] { Main + "SaveButton", "Save" });
            Post(Get(list + "/NewForm.aspx"), fields.ToArray());
        }

        /// <summary>A web part page with the calendar web part from the gallery; gives its URL.</summary>
        public string AddCalendarPage(string name)
        {
            string page = Post(Get("_layouts/spcf.aspx"), Main + "PageName", name, Main + "CreateButton", "Create");
            Post(page, Main + "Gallery", "ProfessionalCalendarWebPart.webpart", Main + "Zone", "Left", Main + "AddButton", "Add");
            return "SitePages/" + name + ".aspx";
        }

        /// <summary>
        /// Takes the source picker through a list (of a web of this site collection, or of the web at
        /// the URL): the list, its Calendar view, then the fields given (column, colour, visibility...) and
        /// OK; gives the value the dialog returns to the tool part, or null with the page in LastPage.
        /// </summary>
        public string Pick(string query, string webUrl, string list, params string[] fields)
        {
            string page = Get(Picker + query);
            if (webUrl != null)
            {
                page = PostBack(page, Dialog + "RadioTypeWebURL", string.Empty, Dialog + "Site", "RadioTypeWebURL");
                page = Post(page, Dialog + "textWebUrl", webUrl, Dialog + "BtnResolveWeb", "Resolve");
            }
            if (list != null)
            {
                page = PostBack(page, Dialog + "DDLList", string.Empty, Dialog + "DDLList", Options(page, Dialog + "DDLList").First(o => o.Value == list).Key);
                page = PostBack(page, Dialog + "DDLView", string.Empty, Dialog + "DDLView", Options(page, Dialog + "DDLView").First(o => o.Value == "Calendar").Key);
            }
            LastPage = Post(page, SiteSession.Append(fields, "ctl00$OkButton", "OK"));
            return Result(LastPage);
        }

        /// <summary>The value the picker dialog returns to the tool part on this page (null: none, the dialog stays).</summary>
        public static string Result(string page)
        {
            Match result = Regex.Match(page, "var  result ='(.*?)';");
            return result.Success ? Regex.Unescape(result.Groups[1].Value) : null;
        }

        public string LastPage { get; private set; }

        /// <summary>The picker on SQL Server (the host's stand-in) with this login: the page after Resolve.</summary>
        public string PickSqlServer(string user, string password)
        {
            string page = PostBack(Get(Picker), Dialog + "RadioDataSourceSQL", string.Empty, Dialog + "DataSource", "RadioDataSourceSQL");
            return Post(page, Dialog + "TxtSQLServerName", "127.0.0.1," + Session.Host.SqlServerPort, Dialog + "SQLLogon", "RadioSQLLogon",
                Dialog + "TxtSQLUser", user, Dialog + "TxtSQLPassword", password, Dialog + "BtnSQLRefresh", "Resolve");
        }

        /// <summary>The SQL picker's database and table chosen after Resolve: the page with the table's columns.</summary>
        public string PickSqlTable(string page, string database, string table)
        {
            page = PostBack(page, Dialog + "ListSQLDatabases", string.Empty, Dialog + "ListSQLDatabases", database);
            return PostBack(page, Dialog + "ListSQLDatatables", string.Empty, Dialog + "ListSQLDatatables", table);
        }

        /// <summary>Opens the tool pane of the page's calendar.</summary>
        public string ToolPane(string pageUrl)
        {
            string page = Get(pageUrl + "?DisplayMode=Design");
            return Browser.Get(Url(WebUtility.HtmlDecode(Regex.Match(page, "href=\"/([^\"]*DisplayMode=Edit[^\"]*)\"").Groups[1].Value)));
        }

        /// <summary>Sends a command to the page's calendar (as its scripts do); gives the page after it.</summary>
        public string Command(Browser browser, string pageUrl, string argument)
        {
            string page = browser.Get(Url(pageUrl));
            return PostBack(browser, page, (string)Descriptor(page)["name"], argument);
        }

        public string Post(string page, params string[] fields)
        {
            return Post(Browser, page, fields);
        }

        /// <summary>Posts the page's form as a browser does: each field's current value, then these (null: not posted, a box unchecked).</summary>
        public static string Post(Browser browser, string page, params string[] fields)
        {
            Dictionary<string, string> values = FormValues(page);
            for (int i = 0; i < fields.Length; i += 2)
            {
                values[fields[i]] = fields[i + 1];
            }
            return browser.Submit(page, values.SelectMany(v => new[] { v.Key, v.Value }).ToArray());
        }

        public string PostBack(string page, string target, string argument, params string[] fields)
        {
            return PostBack(Browser, page, target, argument, fields);
        }

        public static string PostBack(Browser browser, string page, string target, string argument, params string[] fields)
        {
            return Post(browser, page, SiteSession.Append(fields, "__EVENTTARGET", target, "__EVENTARGUMENT", argument));
        }

        public static Dictionary<string, string> FormValues(string page)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(page, "<input([^>]*)>"))
            {
                string name = Attribute(input.Value, "name"), type = Attribute(input.Value, "type") ?? "text", value = Attribute(input.Value, "value") ?? string.Empty;
                if (name == null || type == "submit" || type == "button" || ((type == "radio" || type == "checkbox") && !input.Value.Contains("checked=\"checked\"")))
                {
                    continue;
                }
                values[name] = type == "checkbox" ? "on" : value;
            }
            foreach (Match select in Regex.Matches(page, "<select([^>]*)>(.*?)</select>", RegexOptions.Singleline))
            {
                Match option = Regex.Match(select.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
                option = option.Success ? option : Regex.Match(select.Groups[2].Value, "<option[^>]*value=\"([^\"]*)\"");
                if (option.Success && Attribute(select.Value, "name") != null)
                {
                    values[Attribute(select.Value, "name")] = WebUtility.HtmlDecode(option.Groups[1].Value);
                }
            }
            return values;
        }

        private static string Attribute(string tag, string name)
        {
            Match match = Regex.Match(tag, " " + name + "=\"([^\"]*)\"");
            return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value) : null;
        }

        /// <summary>The options (value, text) of the page's select of that name.</summary>
        public static List<KeyValuePair<string, string>> Options(string page, string name)
        {
            string select = Regex.Match(page, "<select[^>]*name=\"" + Regex.Escape(name) + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline).Groups[1].Value;
            return Regex.Matches(select, "<option[^>]*value=\"([^\"]*)\"[^>]*>([^<]*)").Cast<Match>()
                .Select(m => new KeyValuePair<string, string>(WebUtility.HtmlDecode(m.Groups[1].Value), WebUtility.HtmlDecode(m.Groups[2].Value))).ToList();
        }

        /// <summary>The properties the calendar's container gives its client control.</summary>
        public static Dictionary<string, object> Descriptor(string page)
        {
            return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(Regex.Match(page, "\\$create\\(CysaRix.WebParts.Calendar, (\\{.*?\\}), null, null").Groups[1].Value);
        }

        /// <summary>The calendar view's startup data (its days and items).</summary>
        public static Dictionary<string, object> View(string page)
        {
            return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(Regex.Match(page, "CalendarContainerFactory\\.create\\(document\\.getElementById\\('[^']*'\\),\\{.*?\\},'\\w+','[^']*',(\\{.*?\\})\\); \\r\\n").Groups[1].Value);
        }

        /// <summary>The items of the view: "title start-end" (the title the container marked read back), in order.</summary>
        public static List<string> Items(string page)
        {
            List<string> items = new List<string>();
            foreach (Dictionary<string, object> item in ((System.Collections.ArrayList)View(page)["Items"]).Cast<Dictionary<string, object>>())
            {
                string title = (string)item["Title"];
                for (int i = 0, pos = title.IndexOf('|'); i < 2; i++)
                {
                    int bar = title.IndexOf('|', pos + 1);
                    pos = bar + 1 + int.Parse(title.Substring(pos + 1, bar - pos - 1));
                    if (i == 1)
                    {
                        title = title.Substring(pos);
                    }
                }
                items.Add(title + " " + item["Start"].ToString().Replace("T", " ").Substring(5, 11) + "-" + item["End"].ToString().Substring(11, 5));
            }
            return items;
        }

        /// <summary>
        /// Runs the scripts the page loads as script resources (in node, with no document), then this code with
        /// "calendar", the calendar's client control made with the page's descriptor, and "view", the view's
        /// startup data; gives the texts the code shows with confirm.
        /// </summary>
        public string RunScripts(string page, string code)
        {
            return PageScripts.Run(new[] { "var navigator = { userAgent: '' }, document = {}, confirm = function (text) { console.log(text); };" }
                .Concat(Regex.Matches(page, "<script src=\"/(ScriptResource\\.axd[^\"]*)\"").Cast<Match>().Select(m => Get(WebUtility.HtmlDecode(m.Groups[1].Value))))
                .Concat(new[] { "var view = " + Json.Serialize(View(page)) + ", d = " + Json.Serialize(Descriptor(page)) +
                    ", calendar = Object.create(CysaRix.WebParts.CalendarBase.prototype);\nfor (var k in d) { calendar['_p_' + k] = d[k]; }\n" + code }).ToArray());
        }

        public void Dispose()
        {
            Session.Dispose();
        }
    }
}
