/*
 * Tests a Date and Time column type with minimum and maximum limits. AddColumn posts the
 * new-column page with the pairs in more first and the fixed pairs after them. The fixed pairs are
 * a format suffix, a default kind, a set default date and time that is always posted, and the two
 * limits. The tests check the saved settings, the date picker and its defaults, the limit and
 * required checks on save, and conversion from and back to the built-in date column. Dates are
 * written M/d/yyyy throughout, as the pages render them.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using CysaRix.Tests.Helpers;
using Xunit;

namespace CysaRix.Tests.SiteColumns
{
    public class DateTimeTests : IClassFixture<SiteSession>
    {
        private const string Main = SiteSession.Main;
        private const string Settings = Main + "FieldEditor$FormSection$";
        private const string Convert = Main + "FieldEditor$ctl03$ctl02$";
        private readonly SiteSession _site;

        public DateTimeTests(SiteSession site)
        {
            _site = site;
        }

        /// <summary>Adds a Date and Time column on the column page: format, default (None, Today or Set with its date and time), minimum and maximum date.</summary>
        private string AddColumn(string list, string title, string format, string defaultValue, string min, string max, params string[] more)
        {
            string page = _site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=CysaRix.DateTime");
            // Format and default are suffixes: Time gives RadioDateTime, Only gives RadioDateOnly,
            // and Set, Today or None follow RadioDefault. An empty min or max posts a blank box.
            return _site.Browser.Submit(page, SiteSession.Append(more, Main + "FieldTitle", title, Main + "FieldType", "CysaRix.DateTime", Main + "OkButton", "OK",
                Settings + "ifcFormat$Format", "RadioDate" + format, Settings + "ifcDefault$Default", "RadioDefault" + defaultValue,
                Settings + "ifcDefault$FieldEditor_Calendar_Text", "12/24/2026", Settings + "ifcDefault$FieldEditor_Calendar_hours", "10 AM",
                Settings + "ifcDefault$FieldEditor_Calendar_mins", "30", Settings + "ifcLimits$CalendarMinDate_Text", min, Settings + "ifcLimits$CalendarMaxDate_Text", max));
        }

        [Fact]
        public void ColumnSettingsAreSavedOnTheColumnPageAndShownAgain()
        {
            string list = _site.CreateList("Deadlines");
            // The column type is listed with "(with limits)".
            Assert.Contains(">Due</a></td><td>Date and Time (with limits)</td>", AddColumn(list, "Due", "Time", "Set", "12/1/2026", "12/31/2026"));
            string page = _site.Get("_layouts/FldEdit.aspx?List=" + list + "&Field=Due");
            Assert.Contains("value=\"RadioDateTime\" checked=\"checked\"", page);
            Assert.Contains("value=\"RadioDefaultSet\" checked=\"checked\"", page);
            Assert.Contains("FieldEditor_Calendar_Text\" type=\"text\" style=\"margin-right:4px;\" class=\"ms-input\" value=\"12/24/2026\"", page);
            // The hour is saved and shown as the text of its option, 10 AM.
            Assert.Contains("<option selected=\"selected\" value=\"10 AM\">10 AM</option>", page);
            Assert.Contains("CalendarMinDate_Text\" type=\"text\" style=\"margin-right:4px;\" class=\"ms-input\" value=\"12/1/2026\"", page);
            Assert.Contains("CalendarMaxDate_Text\" type=\"text\" style=\"margin-right:4px;\" class=\"ms-input\" value=\"12/31/2026\"", page);

            AddColumn(list, "Start", "Only", "Today", string.Empty, string.Empty);
            page = _site.Get("_layouts/FldEdit.aspx?List=" + list + "&Field=Start");
            Assert.Contains("value=\"RadioDateOnly\" checked=\"checked\"", page);
            Assert.Contains("value=\"RadioDefaultToday\" checked=\"checked\"", page);
            // A blank minimum is saved and shown again as an empty value.
            Assert.Contains("CalendarMinDate_Text\" type=\"text\" style=\"margin-right:4px;\" class=\"ms-input\" value=\"\"", page);

            page = AddColumn(list, "Late", "Only", "Set", "12/25/2026", string.Empty);
            // The posted set default falls before the minimum given here, so the page refuses it
            // and names the minimum.
            Assert.Contains("Please enter the default value greater than 12/25/2026.", page);
        }

        [Fact]
        public void TheDatePickerSetsAValueShownInTheRegionalFormat()
        {
            string list = _site.CreateList("Meetings");
            AddColumn(list, "Due", "Time", "Set", string.Empty, string.Empty);
            AddColumn(list, "Day", "Only", "Today", string.Empty, string.Empty);
            string form = _site.Get("Lists/Meetings/NewForm.aspx");
            Assert.Contains("ff_Due_Calendar_Text\" type=\"text\" style=\"margin-right:4px;\" class=\"ms-input\" value=\"12/24/2026\"", form);
            // A Today default is rendered in M/d/yyyy, so the expected text is built with the
            // invariant culture.
            Assert.Contains("ff_Day_Calendar_Text\" type=\"text\" style=\"margin-right:4px;\" class=\"ms-input\" value=\"" + DateTime.Today.ToString("M/d/yyyy", CultureInfo.InvariantCulture) + "\"", form);
            Assert.Contains(".datepicker({buttonImage:'/_layouts/images/calendar.gif'", form);

            string page = _site.AddItem("Lists/Meetings", Main + "ff_Title$ctl00$TextField", "Review", Main + "ff_Due$Calendar_Text", "12/10/2026",
                Main + "ff_Due$Calendar_hours", "2 PM", Main + "ff_Due$Calendar_mins", "5", Main + "ff_Day$Calendar_Text", "1/5/2027");
            Assert.Matches("DispForm.aspx\\?ID=1\">Review</a>.*<td class=\"ms-vb2\">12/10/2026 2:05 PM</td><td class=\"ms-vb2\">1/5/2027</td>", page);
            Assert.Contains("<td class=\"ms-formbody\">12/10/2026 2:05 PM</td>", _site.Get("Lists/Meetings/DispForm.aspx?ID=1"));
        }

        [Fact]
        public void ADateOutsideTheLimitsOrAMissingRequiredValueIsRefused()
        {
            string list = _site.CreateList("Bookings");
            AddColumn(list, "Arrival", "Only", "None", "12/1/2026", "12/31/2026");
            // Departure gets no limits but is made required through the extra pair.
            AddColumn(list, "Departure", "Only", "None", string.Empty, string.Empty, Main + "FieldRequired", "on");
            // This arrival falls one day before the minimum, and the next one one day after the
            // maximum. Both give the same range message.
            string page = _site.AddItem("Lists/Bookings", Main + "ff_Title$ctl00$TextField", "Early", Main + "ff_Arrival$Calendar_Text", "11/30/2026", Main + "ff_Departure$Calendar_Text", "1/2/2027");
            Assert.Contains("The value must be between 12/1/2026 and 12/31/2026.", page);
            page = _site.AddItem("Lists/Bookings", Main + "ff_Title$ctl00$TextField", "Late", Main + "ff_Arrival$Calendar_Text", "1/1/2027", Main + "ff_Departure$Calendar_Text", "1/2/2027");
            Assert.Contains("The value must be between 12/1/2026 and 12/31/2026.", page);
            // An empty required departure is refused, and the browser stays on NewForm.
            page = _site.AddItem("Lists/Bookings", Main + "ff_Title$ctl00$TextField", "Open", Main + "ff_Arrival$Calendar_Text", "12/5/2026", Main + "ff_Departure$Calendar_Text", string.Empty);
            Assert.Contains("You must specify a value for this required field.", page);
            Assert.Contains("/NewForm.aspx", _site.Browser.Url.ToString());

            // The maximum itself is accepted, so the limits are inclusive.
            page = _site.AddItem("Lists/Bookings", Main + "ff_Title$ctl00$TextField", "Fine", Main + "ff_Arrival$Calendar_Text", "12/31/2026", Main + "ff_Departure$Calendar_Text", "1/2/2027");
            Assert.Contains("<td class=\"ms-vb2\">12/31/2026</td><td class=\"ms-vb2\">1/2/2027</td>", page);
        }

        [Fact]
        public void AStandardDateColumnIsConvertedToThisTypeAndBack()
        {
            string list = _site.CreateList("Trips");
            string page = _site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=DateTime");
            _site.Browser.Submit(page, Main + "FieldTitle", "When", Main + "FieldType", "DateTime", Main + "OkButton", "OK");
            // The built-in column takes its date through the DateTimeFieldDate control.
            _site.AddItem("Lists/Trips", Main + "ff_Title$ctl00$TextField", "Rome", Main + "ff_When$ctl00$DateTimeField$DateTimeFieldDate", "3/4/2027");

            page = _site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=CysaRix.DateTime");
            // The ctl03 box names the column to convert.
            page = _site.Browser.Submit(page, Convert + "ctl03", "When", Convert + "BtnConvert", "Convert");
            Assert.Contains("FldEditEx.aspx", _site.Browser.Url.ToString());
            Assert.Contains(">When</a></td><td>Date and Time (with limits)</td>", _site.Get("_layouts/listedit.aspx?List=" + list));
            // The item's existing date carries over into the new type's calendar box.
            Assert.Contains("ff_When_Calendar_Text\" type=\"text\" style=\"margin-right:4px;\" class=\"ms-input\" value=\"3/4/2027\"", _site.Get("Lists/Trips/EditForm.aspx?ID=1"));

            page = _site.Get("_layouts/FldEdit.aspx?List=" + list + "&Field=When");
            // The edit page warns before converting back to the built-in type.
            Assert.Contains("will be replaced by simple SPFieldDateTime column.", page);
            page = _site.Browser.Submit(page, Convert + "BtnConvert", "Convert");
            Assert.Contains(">When</a></td><td>DateTime</td>", page);
            // A date entered without a time comes back as the built-in column's 12:00 AM.
            Assert.Matches("Rome</a>.*<td class=\"ms-vb2\">3/4/2027 12:00 AM</td>", _site.Get("Lists/Trips/AllItems.aspx"));
        }
    }
}
