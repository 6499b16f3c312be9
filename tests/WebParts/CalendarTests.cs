/*
 * Tests for a calendar web part, all run against one CalendarSite fixture that xUnit shares across
 * the facts of the first class. A source is built in the picker dialog, which returns it as a
 * serialized string. That string is posted back into the page's tool pane, and Apply saves it
 * together with the view and permission settings. The rendered pages are then read back through
 * the fixture's helpers: Items for the shown entries, Descriptor and View for the script data, and
 * Options and FormValues for form state. Each fact makes its own page under a distinct name, so
 * facts sharing the host don't reuse a page. The licence test builds and disposes its own site,
 * because it restarts the host with a changed farm file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using CysaRix.Tests.Helpers;
using Xunit;
using static CysaRix.Tests.WebParts.CalendarSite;

namespace CysaRix.Tests.WebParts
{
    /// <summary>018's Professional Calendar in the host: its tool pane and source picker, its views and the commands of its items.</summary>
    public class CalendarTests : IClassFixture<CalendarSite>
    {
        /// <summary>
        /// The one fixture instance given to every fact in this class; lists and pages created
        /// through it belong to the shared host.
        /// </summary>
        private readonly CalendarSite _site;

        public CalendarTests(CalendarSite site)
        {
            _site = site;
        }

        /// <summary>Adds the sources to the page's calendar through its tool pane (as the picker's callback posts them), then applies these fields.</summary>
        private string Configure(string pageUrl, string[] sources, params string[] fields)
        {
            // Each source is posted back into the pane, and the pane returned by each postback
            // feeds the next one. A first Apply saves the sources. The fields are then applied on
            // a freshly fetched pane, so the form sent is the one rendered after the sources were
            // saved. The result of that second Apply is returned.
            string pane = _site.ToolPane(pageUrl);
            foreach (string source in sources)
            {
                // The postback target is the tool part's own name, which is the Tool prefix
                // without its trailing separator.
                pane = _site.PostBack(pane, Tool.TrimEnd('$'), source);
            }
            _site.Post(pane, Main + "ToolPane$ApplyButton", "Apply");
            // The fields are name/value pairs, with the Apply button appended after them.
            return _site.Post(_site.ToolPane(pageUrl), SiteSession.Append(fields, Main + "ToolPane$ApplyButton", "Apply"));
        }

        private string TeamEvents(string color)
        {
            // Picks the Events list of the current site (a null web URL), naming the source and
            // setting its tooltip column and background colour. Other facts pass an empty colour.
            return _site.Pick("", null, "Events", Dialog + "TextCalendarName", "Team events", Dialog + "DDLColumnTooltip", "Description", Dialog + "BackColorPicker_color", color);
        }

        [Fact]
        public void TheToolPaneAddsEditsAndDeletesSourcesAndKeepsItsSettings()
        {
            string url = _site.AddCalendarPage("Settings");
            // With no name and an empty start-date column the picker gives no source, and the page
            // left behind carries the validation message.
            Assert.Null(_site.Pick("", null, "Events", Dialog + "DDLColumnStartDate", ""));
            Assert.Contains("Calendar name must be specified.", _site.LastPage);
            string team = TeamEvents("FF0000");
            Assert.Contains("<TooltipFieldName>Description</TooltipFieldName>", team);
            // Only the tooltip column was chosen, so the start, end, title and location columns
            // are the defaults the picker filled in.
            Assert.Contains("<StartDateFieldName>EventDate</StartDateFieldName><EndDateFieldName>EndDate</EndDateFieldName><TitleFieldName>Title</TitleFieldName><LocationFieldName>Location</LocationFieldName>", team);
            string projects = _site.Pick("", _site.Url("sites/projects"), "Milestones", Dialog + "TextCalendarName", "Milestones",
                Dialog + "Tooltip", "RadioTooltipExtended", Dialog + "SelectPicker$PickerShowFieldsPicker", "Location|tLocation|tDescription|tDescription",
                Dialog + "TextColorPicker_color", "0000FF", Dialog + "Visibility", "RadioVisiblitySpecified", Dialog + "PeopleEditor1$hiddenSpanData", "CYSARIX\\bob");
            Assert.Contains("<WebURL>" + _site.Url("sites/projects").TrimEnd('/') + "</WebURL>", projects);
            // Each name is length-prefixed: 8 is the length of "Location" and 11 the length of
            // "Description". They come from the field picker's value, which pairs each internal
            // name with its display name.
            Assert.Contains("<TooltipsFieldNames>|8|Location|11|Description</TooltipsFieldNames>", projects);
            Assert.Contains("<VisibleForAll>false</VisibleForAll><Accounts><string>CYSARIX\\bob</string></Accounts>", projects);

            // Posting an empty choice for the add-item source makes the pane report the portal
            // error. The next two steps pick a real option and apply again.
            string pane = Configure(url, new[] { team, projects }, Tool + "radioDefScope", "1", Tool + "radioAddItem", "on", Tool + "radioDragItem", "on",
                Tool + "ToolPart0listAddCalendars", "");
            Assert.Contains("An error occurred on setting portal site properties", pane);
            // Options pairs each option's value (Key) with its shown text (Value), so the key of
            // "Team events" is what the form must send.
            string target = Options(pane, Tool + "ToolPart0listAddCalendars").Single(o => o.Value == "Team events").Key;
            Configure(url, new string[0], Tool + "radioDefScope", "1", Tool + "radioAddItem", "on", Tool + "radioResizeItem", null, Tool + "ToolPart0listAddCalendars", target);

            // Edit the first source (its index and config in the picker's query), then delete the second.
            pane = _site.ToolPane(url);
            // The pane is decoded before matching, so the picker call and its quoted argument read
            // as plain text.
            string edit = Regex.Match(SiteSession.Decode(pane), "OpenCalendarPicker\\('([^']+)'\\)").Groups[1].Value;
            string edited = _site.Pick("?calendar=" + edit, null, null, Dialog + "TextCalendarName", "Team calendar");
            // The edited source starts with the same length-prefixed encoding: 4 is the length of
            // "edit" and 1 the length of "0".
            Assert.StartsWith("|4|edit|1|0|", edited);
            pane = _site.PostBack(_site.ToolPane(url), Tool.TrimEnd('$'), edited);
            pane = _site.PostBack(pane, Tool + "ToolPart01DeleteButton", string.Empty);
            // Without this Apply, the edit and the deletion stay in the posted pane and are not
            // saved.
            pane = _site.Post(pane, Main + "ToolPane$ApplyButton", "Apply");

            pane = _site.ToolPane(url);
            Assert.Contains(">Team calendar</div>", pane);
            Assert.DoesNotContain(">Milestones</div>", pane);
            // The drag option was not among the second Configure's fields, yet the test expects
            // its "on" from the first configuration to remain.
            Assert.Equal("1", FormValues(pane)[Tool + "radioDefScope"]);
            Assert.Equal("on", FormValues(pane)[Tool + "radioAddItem"]);
            Assert.Equal("on", FormValues(pane)[Tool + "radioDragItem"]);
            Assert.False(FormValues(pane).ContainsKey(Tool + "radioResizeItem"));
            Assert.Equal("Team calendar", Options(pane, Tool + "ToolPart0listAddCalendars").Single(o => o.Key == FormValues(pane)[Tool + "ToolPart0listAddCalendars"]).Value);
            // A default scope of "1" gives a week view here, while the views fact sets "0" and
            // gets a month view.
            Assert.Equal("week", Descriptor(_site.Get(url))["viewType"]);
        }

        [Fact]
        public void TheToolPanesListsShowEachOptionOnceAtEveryApply()
        {
            string pane = _site.ToolPane(_site.AddCalendarPage("Options"));
            // Three Applies in a row; the counts below must match those of a single Apply, so
            // repeated saves must not add inputs or options.
            for (int i = 0; i < 3; i++)
            {
                pane = _site.Post(pane, Main + "ToolPane$ApplyButton", "Apply");
            }
            // The counts are of inputs carrying each radio group's full name: three choices for
            // the scope and two each for the add and edit modes.
            Assert.Equal(new[] { 3, 2, 2 }, new[] { "radioDefScope", "radioAddMode", "radioEditMode" }.Select(n => Regex.Matches(pane, "name=\"" + Regex.Escape(Tool + n) + "\"").Count));
            Assert.Equal(3, Options(pane, Tool + "dropAJAXType").Count);
        }

        [Fact]
        public void ThePickersTooltipColumnsAreStillOfferedOnceTheViewIsChosen()
        {
            string page = _site.Get(Picker);
            // Posts back on the list drop-down with its value set to the option shown as Events.
            // The view is chosen the same way on the next line, and each postback rebuilds the
            // dependent controls.
            page = _site.PostBack(page, Dialog + "DDLList", string.Empty, Dialog + "DDLList", Options(page, Dialog + "DDLList").First(o => o.Value == "Events").Key);
            page = _site.PostBack(page, Dialog + "DDLView", string.Empty, Dialog + "DDLView", Options(page, Dialog + "DDLView").First(o => o.Value == "Calendar").Key);
            // The hidden data of the field picker must still list Description after the view is
            // chosen.
            Assert.Contains("|tDescription|tDescription|tDescription|t", FormValues(page)[Dialog + "SelectPicker$PickerShowFieldsPicker$data"]);
        }

        [Fact]
        public void DeletingAnItemAsksWithItsTitle()
        {
            _site.AddEvent("Lists/Events", "Budget review", "2024-08-05 10:00", "2024-08-05 11:00");
            string url = _site.AddCalendarPage("Delete");
            Configure(url, new[] { TeamEvents("") }, Tool + "radioDeleteItem", "on");
            string page = _site.Get(url + "?CalendarDate=8/5/2024");
            // RunScripts runs the page's scripts and then this snippet. The string it returns is
            // expected to be the deletion prompt, quoting the item's title.
            Assert.Equal("Are you sure you want to delete the item \"Budget review\"?", _site.RunScripts(page,
                "calendar.deleteItem(calendar.findItem(view.Items[0].Title));"));
        }

        [Fact]
        public void TheViewsShowEachSourcesItemsInItsColourWithRecurrencesExpandedAndFollowNavigationAndFilter()
        {
            // A daily recurring event with a description, which the source uses as its tooltip
            // column.
            _site.AddEvent("Lists/Events", "Standup", "2024-05-06 09:00", "2024-05-06 09:30", "Room 1", recurrence: Daily, description: "Daily");
            _site.AddEvent("Lists/Events", "Review", "2024-05-07 14:00", "2024-05-07 15:00", "Room 2");
            _site.AddEvent("sites/projects/Lists/Milestones", "Release", "2024-05-08 00:00", "2024-05-08 23:59", allDay: true);
            string url = _site.AddCalendarPage("Views");
            string projects = _site.Pick("", _site.Url("sites/projects"), "Milestones", Dialog + "TextCalendarName", "Milestones", Dialog + "TextColorPicker_color", "0000FF");
            Configure(url, new[] { TeamEvents("FF0000"), projects }, Tool + "radioDefScope", "0");

            string page = _site.Get(url + "?CalendarDate=5/6/2024");
            // Items lists entries in start order. The recurrence is expanded into one entry per
            // day, and the all-day milestone spans from midnight to 23:59.
            Assert.Equal(new[] { "Standup 05-06 09:00-09:30", "Standup 05-07 09:00-09:30", "Review 05-07 14:00-15:00", "Release 05-08 00:00-23:59", "Standup 05-08 09:00-09:30", "Standup 05-09 09:00-09:30", "Standup 05-10 09:00-09:30" }, Items(page));
            Assert.Equal("month", View(page)["ViewType"]);
            // The first source set a background colour and shows up in the item colour class. The
            // second source set a text colour and shows up in the text class.
            Assert.Contains(".ms-acal-item.abitem_colorFF0000", page);
            Assert.Contains(".abitem_text0000FF,", page);
            // The descriptor's items are keyed by source, one entry each, and each source holds
            // its own Items map. The first source's first item carries the description as its
            // tooltip.
            Dictionary<string, object> items = (Dictionary<string, object>)Descriptor(page)["items"];
            Assert.Equal(2, items.Count);
            Dictionary<string, object> standup = (Dictionary<string, object>)((Dictionary<string, object>)items.Values.First())["Items"];
            Assert.Equal("Daily", ((Dictionary<string, object>)standup.Values.First())["Tooltip"]);

            // The moveview command shows the day view of the next day, which holds only that day's
            // two entries.
            page = _site.Command(_site.Browser, url + "?CalendarDate=5/6/2024", "moveview,5/7/2024,day");
            Assert.Equal(new[] { "Standup 05-07 09:00-09:30", "Review 05-07 14:00-15:00" }, Items(page));
            // The filter holds one digit per source in configured order. "01" hides the first
            // source and keeps the milestones, while "10" on the next line keeps only the events.
            page = _site.Command(_site.Browser, url + "?CalendarDate=5/6/2024&CalendarPeriod=week", "filter,01");
            Assert.Equal(new[] { "Release 05-08 00:00-23:59" }, Items(page));
            Assert.Equal(new[] { "Standup 05-06 09:00-09:30", "Standup 05-07 09:00-09:30", "Review 05-07 14:00-15:00", "Standup 05-08 09:00-09:30", "Standup 05-09 09:00-09:30", "Standup 05-10 09:00-09:30" },
                Items(_site.Get(url + "?CalendarDate=5/8/2024&CalendarPeriod=week&CalendarFilter=10")));
        }

        [Fact]
        public void FromTheCalendarItemsAreAddedRetitledMovedResizedAndDeletedInTheList()
        {
            _site.AddEvent("Lists/Events", "Sync", "2024-06-03 10:00", "2024-06-03 10:30", recurrence: Daily);
            _site.AddEvent("Lists/Events", "Planning", "2024-06-04 13:00", "2024-06-04 14:00");
            string url = _site.AddCalendarPage("Commands");
            Configure(url, new[] { TeamEvents("") }, Tool + "radioDefScope", "1");
            string pane = _site.ToolPane(url);
            // Reposts the pane with every edit permission on and the second add-item option
            // chosen; this is what makes allowAddItem true.
            _site.Post(pane, Tool + "radioDefScope", "1", Tool + "radioAddItem", "on", Tool + "radioEditItem", "on", Tool + "radioDragItem", "on",
                Tool + "radioResizeItem", "on", Tool + "radioDeleteItem", "on", Tool + "ToolPart0listAddCalendars", Options(pane, Tool + "ToolPart0listAddCalendars")[1].Key, Main + "ToolPane$ApplyButton", "Apply");
            string week = url + "?CalendarDate=6/3/2024";
            Dictionary<string, object> descriptor = Descriptor(_site.Get(week));
            Assert.Equal(true, descriptor["allowAddItem"]);
            string source = ((Dictionary<string, object>)descriptor["items"]).Keys.Single();
            Dictionary<string, object> sourceItems = (Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)descriptor["items"])[source])["Items"];
            // Keys of recurring occurrences contain dots, and their first segment is the series
            // id; the single plain key is the one-off event.
            string planning = sourceItems.Keys.Single(k => !k.Contains("."));
            string sync = sourceItems.Keys.First(k => k.Contains(".")).Split('.')[0];

            // The title follows the fixed fields and keeps its comma, as the expected list shows.
            _site.Command(_site.Browser, week, "add,2024,6,5,11,0,0,Lunch, team");
            _site.Command(_site.Browser, week, "edit," + planning + "," + source + ",Planning, round 2");
            _site.Command(_site.Browser, week, "drag," + planning + "," + source + ",2,1,0,0");
            _site.Command(_site.Browser, week, "resize," + planning + "," + source + ",1,bottom");
            // An occurrence is addressed by series id, a 0, and its UTC start, and the source key
            // follows. Deleting it removes that day's Sync from the expected list.
            _site.Command(_site.Browser, week, "delete," + sync + ".0.2024-06-04T10:00:00Z," + source);
            // Dragging one occurrence moves only that day's Sync an hour earlier; the other
            // occurrences keep their time.
            string page = _site.Command(_site.Browser, week, "drag," + sync + ".0.2024-06-06T10:00:00Z," + source + ",-2,0,0,0");
            // The one-hour Planning ends up retitled, moved a day later and lengthened to ninety
            // minutes.
            Assert.Equal(new[] { "Sync 06-03 10:00-10:30", "Sync 06-05 10:00-10:30", "Lunch, team 06-05 11:00-11:30", "Planning, round 2 06-05 14:00-15:30", "Sync 06-06 09:00-09:30", "Sync 06-07 10:00-10:30" }, Items(page));

            string list = _site.Get("Lists/Events/AllItems.aspx");
            Assert.Contains("Lunch, team", list);
            Assert.Contains("Planning, round 2", list);
            Assert.Contains("Deleted: Sync", list);
            // The item with the highest ID in the list's display links is taken as the one most
            // recently written, which is expected to be the moved occurrence at its new time.
            string exception = _site.Get("Lists/Events/DispForm.aspx?ID=" + Regex.Matches(list, "DispForm.aspx\\?ID=(\\d+)").Cast<Match>().Max(m => int.Parse(m.Groups[1].Value)));
            Assert.Contains("Sync", exception);
            Assert.Contains("6/6/2024 9:00 AM", exception);
        }

        [Fact]
        public void TheSqlPickerListsTheDatabasesTablesAndColumnsOfTheServerAndRefusesAWrongLogin()
        {
            // A wrong password leaves the login failure message in the decoded dialog.
            string page = _site.PickSqlServer("calendar", "wrong");
            Assert.Contains(">Login failed for user 'calendar'.</span>", SiteSession.Decode(page));
            page = _site.PickSqlServer("calendar", "Cal3ndar!");
            // Each list starts with an empty option, followed by the server's names in
            // alphabetical order.
            Assert.Equal(new[] { "", "Archive", "Facilities", "master" }, Options(page, Dialog + "ListSQLDatabases").Select(o => o.Key));
            page = _site.PostBack(page, Dialog + "ListSQLDatabases", string.Empty, Dialog + "ListSQLDatabases", "Facilities");
            Assert.Equal(new[] { "", "Bookings", "Rooms" }, Options(page, Dialog + "ListSQLDatatables").Select(o => o.Key));
            page = _site.PostBack(page, Dialog + "ListSQLDatatables", string.Empty, Dialog + "ListSQLDatatables", "Bookings");
            // The start-date list offers only two of the table's columns, the title and tooltip
            // lists offer all six, and the colour list offers three.
            Assert.Equal(new[] { "", "EndsAt", "StartsAt" }, Options(page, Dialog + "DDLColumnStartDate").Select(o => o.Key));
            Assert.All(new[] { "DDLColumnTitle", "DDLColumnTooltip" }, list => Assert.Equal(new[] { "", "Colour", "EndsAt", "Room", "Seats", "StartsAt", "Subject" }, Options(page, Dialog + list).Select(o => o.Key)));
            Assert.Equal(new[] { "", "Colour", "Room", "Subject" }, Options(page, Dialog + "BackColorPicker_columns").Select(o => o.Key));
        }

        [Fact]
        public void ASqlSourcesEventsShowInTheViewsRangeReadOnlyInItsColour()
        {
            string url = _site.AddCalendarPage("Bookings");
            string page = _site.PickSqlTable(_site.PickSqlServer("calendar", "Cal3ndar!"), "Facilities", "Bookings");
            // Result takes the serialized source from the dialog's response to OK.
            string bookings = Result(_site.Post(page, Dialog + "TextCalendarName", "Bookings", Dialog + "DDLColumnStartDate", "StartsAt", Dialog + "DDLColumnEndDate", "EndsAt",
                Dialog + "DDLColumnTitle", "Subject", Dialog + "DDLColumnLocation", "Room", Dialog + "TextColorPicker_color", "800000", "ctl00$OkButton", "OK"));
            // The saved source names the database, the table and the login name, and it doesn't
            // use a trusted connection.
            Assert.Contains("<DatabaseName>Facilities</DatabaseName><DataTable>Bookings</DataTable><UseTrustedConection>false</UseTrustedConection><UserName>calendar</UserName>", bookings);
            Configure(url, new[] { bookings }, Tool + "radioDefScope", "1");

            page = _site.Get(url + "?CalendarDate=5/6/2024");
            Assert.Equal(new[] { "Board meeting 05-07 08:00-10:00", "Fire drill 05-09 13:00-13:30" }, Items(page));
            Assert.Contains(".abitem_text800000,", page);
            KeyValuePair<string, object> source = ((Dictionary<string, object>)Descriptor(page)["items"]).Single();
            Dictionary<string, object> data = (Dictionary<string, object>)source.Value;
            // A database source is read-only: dragging and title editing are off for the whole
            // source, and every item has deletion disabled.
            Assert.Equal(true, data["DisableDrag"]);
            Assert.Equal(true, data["DisableTitleEditing"]);
            Assert.All(((Dictionary<string, object>)data["Items"]).Values, item => Assert.Equal("true", ((Dictionary<string, object>)item)["DeleteDisabled"]));
            page = _site.Command(_site.Browser, url + "?CalendarDate=5/6/2024", "delete,0," + source.Key);
            // The delete command leaves both bookings in place.
            Assert.Equal(new[] { "Board meeting 05-07 08:00-10:00", "Fire drill 05-09 13:00-13:30" }, Items(page));
            // A booking outside the first range appears once the calendar date moves to its own
            // period.
            Assert.Equal(new[] { "Offsite 06-12 00:00-00:00" }, Items(_site.Get(url + "?CalendarDate=6/12/2024")));
        }

        [Fact]
        public void ASourceForSomeAccountsIsHiddenFromOthersAndOnceExpiredOnlyTheNoticeShows()
        {
            _site.AddEvent("sites/projects/Lists/Milestones", "Launch", "2024-07-10 00:00", "2024-07-10 23:59", allDay: true);
            _site.AddEvent("Lists/Events", "Retro", "2024-07-11 15:00", "2024-07-11 16:00");
            string url = _site.AddCalendarPage("Private");
            string projects = _site.Pick("", _site.Url("sites/projects"), "Milestones", Dialog + "TextCalendarName", "Milestones",
                Dialog + "Visibility", "RadioVisiblitySpecified", Dialog + "PeopleEditor1$hiddenSpanData", "CYSARIX\\bob");
            Configure(url, new[] { TeamEvents(""), projects });
            string month = url + "?CalendarDate=7/1/2024";
            // The milestones are visible only to the account named in the picker. That account
            // sees both sources, while another account and the default browser see only the
            // events.
            Assert.Equal(new[] { "Launch 07-10 00:00-23:59", "Retro 07-11 15:00-16:00" }, Items(_site.As("CYSARIX\\bob").Get(_site.Url(month))));
            Assert.Equal(new[] { "Retro 07-11 15:00-16:00" }, Items(_site.As("CYSARIX\\vera").Get(_site.Url(month))));
            Assert.Equal(new[] { "Retro 07-11 15:00-16:00" }, Items(_site.Get(month)));
        }
    }
}

namespace CysaRix.Tests.WebParts
{
    /// <summary>018's calendar once its trial is over.</summary>
    public class CalendarLicenceTests
    {
        [Fact]
        public void OnceTheTrialIsOverThePartShowsTheNoticeOnly()
        {
            // A site of its own, disposed at the end, because the restart below changes the farm
            // file of the host it runs.
            using (CalendarSite site = new CalendarSite())
            {
                site.AddEvent("Lists/Events", "Retro", "2024-07-11 15:00", "2024-07-11 16:00");
                string url = site.AddCalendarPage("Expired");
                string team = site.Pick("", null, "Events", CalendarSite.Dialog + "TextCalendarName", "Team events");
                // Done by hand, since Configure belongs to the other class.
                string pane = site.PostBack(site.ToolPane(url), CalendarSite.Tool.TrimEnd('$'), team);
                site.Post(pane, CalendarSite.Main + "ToolPane$ApplyButton", "Apply");
                Assert.Equal(new[] { "Retro 07-11 15:00-16:00" }, CalendarSite.Items(site.Get(url + "?CalendarDate=7/1/2024")));

                // Restarts the host after setting the named farm property to the tick count of
                // four days before now; the page is then expected to show only the licence notice.
                site.Session.Restart(farm => farm.Root.Element("Properties").Elements("Property")
                    .Single(p => (string)p.Attribute("Name") == "Solution_e200e782-1136-46a0-bc9b-46d43aa8f926_ProductData").Value = DateTime.Now.AddDays(-4).Ticks.ToString());
                string page = site.Get(url + "?CalendarDate=7/1/2024");
                Assert.Contains("License for CysaRix Professional Calendar v2.0.0.0 is not provided.", page);
                // Neither the calendar's script factory nor any item text may be rendered
                // alongside the notice.
                Assert.DoesNotContain("CalendarContainerFactory", page);
                Assert.DoesNotContain("Retro", page);
            }
        }
    }
}
