// Stand-in for SharePoint's recurring events of events lists: a query with ExpandRecurrence gives
// each occurrence of a recurring event (fRecurrence set, its rule in RecurrenceData: SharePoint's
// <recurrence><rule> XML with daily, weekly, monthly or yearly repeats, ended by repeatInstances,
// windowEnd or the series' end date) in the weeks around the query's CalendarDate as an item of its
// own, whose RecurrenceID names the occurrence; an occurrence that was changed (an exception item,
// EventType 4, naming its series in MasterSeriesItemID and its occurrence in RecurrenceID) shows as
// that item, and one that was deleted (EventType 3) not at all. Also the view types of a view's Type.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint
{
    public partial class SPListItem
    {
        /// <summary>An occurrence's id ("[series id].0.[its start, UTC, ISO 8601]"); for other items their ID.</summary>
        public string RecurrenceID
        {
            get { return (Data == null ? null : SPRecurrence.IdOf(Data)) ?? ID.ToString(CultureInfo.InvariantCulture); }
        }
    }

    public partial class SPViewCollection
    {
        public static SPViewType StringToSPViewType(string viewType)
        {
            SPViewType type;
            return Enum.TryParse(viewType, true, out type) ? type : SPViewType.Html;
        }
    }

    internal static class SPRecurrence
    {
        private static readonly ConditionalWeakTable<SPItemData, string> s_occurrences = new ConditionalWeakTable<SPItemData, string>();

        /// <summary>The CalendarDate of the query being run on this thread (null: today).</summary>
        [ThreadStatic]
        internal static DateTime? CalendarDate;

        internal static string IdOf(SPItemData data)
        {
            string id;
            return s_occurrences.TryGetValue(data, out id) ? id : null;
        }

        private static string Value(SPItemData data, string name)
        {
            string value;
            return data.Values.TryGetValue(name, out value) ? value : null;
        }

        private static int Number(SPItemData data, string name)
        {
            int value;
            return int.TryParse(Value(data, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        private static DateTime? Date(string text)
        {
            DateTime date;
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : (DateTime?)null;
        }

        /// <summary>The list's items with each recurring event replaced by its occurrences around the date.</summary>
        internal static List<SPItemData> Expand(SPList list, DateTime calendarDate)
        {
            DateTime month = new DateTime(calendarDate.Year, calendarDate.Month, 1);
            // The window is always the CalendarDate's month widened by 14 days on each side,
            // whatever the query asks, whereas SharePoint takes the range from the query's
            // DateRangesOverlap element.
            DateTime from = month.AddDays(-14), to = month.AddMonths(1).AddDays(14);
            HashSet<string> changed = new HashSet<string>();
            foreach (SPItemData data in list._items)
            {
                int type = Number(data, "EventType");
                DateTime? occurrence = Date(Value(data, "RecurrenceID"));
                if ((type == 3 || type == 4) && occurrence.HasValue)
                {
                    changed.Add(Number(data, "MasterSeriesItemID") + "|" + SPListItem.ToStorage(occurrence.Value));
                }
            }
            List<SPItemData> result = new List<SPItemData>();
            foreach (SPItemData data in list._items)
            {
                int type = Number(data, "EventType");
                if (type == 3)
                {
                    continue;
                }
                DateTime? start = Date(Value(data, "EventDate"));
                string rule = Value(data, "RecurrenceData");
                if (type == 4 || Value(data, "fRecurrence") != "1" || !start.HasValue || string.IsNullOrEmpty(rule) || !rule.TrimStart().StartsWith("<", StringComparison.Ordinal))
                {
                    result.Add(data);
                    continue;
                }
                DateTime end = Date(Value(data, "EndDate")) ?? start.Value;
                int seconds = Number(data, "Duration");
                TimeSpan duration = seconds > 0 ? TimeSpan.FromSeconds(seconds) : end.TimeOfDay - start.Value.TimeOfDay;
                if (seconds <= 0 && duration <= TimeSpan.Zero)
                {
                    duration += TimeSpan.FromDays(1);
                }
                foreach (DateTime occurrence in Occurrences(rule, start.Value, end))
                {
                    if (occurrence >= to)
                    {
                        break;
                    }
                    if (occurrence + duration < from || changed.Contains(data.Id + "|" + SPListItem.ToStorage(occurrence)))
                    {
                        continue;
                    }
                    SPItemData copy = new SPItemData
                    {
                        Id = data.Id, UniqueId = data.UniqueId, FolderUrl = data.FolderUrl, IsFolder = data.IsFolder, LeafName = data.LeafName,
                        Values = new Dictionary<string, string>(data.Values), Properties = data.Properties, Attachments = data.Attachments
                    };
                    copy.Values["EventDate"] = SPListItem.ToStorage(occurrence);
                    copy.Values["EndDate"] = SPListItem.ToStorage(occurrence + duration);
                    copy.Values["RecurrenceID"] = SPListItem.ToStorage(occurrence);
                    SPTimeZone zone = list.ParentWeb.RegionalSettings.TimeZone;
                    s_occurrences.Add(copy, data.Id.ToString(CultureInfo.InvariantCulture) + ".0." + SPUtility.CreateISO8601DateTimeFromSystemDateTime(zone.LocalTimeToUTC(occurrence)));
                    result.Add(copy);
                }
            }
            return result;
        }

        private static readonly string[] s_days = { "su", "mo", "tu", "we", "th", "fr", "sa" };

        /// <summary>The starts of the occurrences of the rule, from the series' start on, in order.</summary>
        internal static IEnumerable<DateTime> Occurrences(string recurrenceData, DateTime start, DateTime seriesEnd)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(recurrenceData);
            XmlElement rule = doc.DocumentElement["rule"] ?? doc.DocumentElement;
            XmlElement repeat = rule["repeat"];
            XmlElement pattern = repeat == null ? null : repeat.FirstChild as XmlElement;
            if (pattern == null)
            {
                yield break;
            }
            int instances;
            bool counted = int.TryParse(Text(rule, "repeatInstances"), NumberStyles.Integer, CultureInfo.InvariantCulture, out instances);
            DateTime? windowEnd = Date(Text(rule, "windowEnd"));
            bool forever = string.Equals(Text(rule, "repeatForever"), "TRUE", StringComparison.OrdinalIgnoreCase);
            DateTime last = windowEnd ?? (forever || counted ? DateTime.MaxValue : seriesEnd.Date.AddDays(1).AddTicks(-1));
            int firstDay = Math.Max(0, Array.IndexOf(s_days, Text(rule, "firstDayOfWeek") ?? "su"));
            int count = 0;
            DateTime day = start.Date;
            TimeSpan time = start.TimeOfDay;
            for (int step = 0; step < 100000; step++)
            {
                List<DateTime> candidates = new List<DateTime>();
                switch (pattern.Name)
                {
                    case "daily":
                        if (Flag(pattern, "weekday"))
                        {
                            DateTime d = day.AddDays(step);
                            if (d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday) candidates.Add(d);
                        }
                        else
                        {
                            candidates.Add(day.AddDays(step * Frequency(pattern, "dayFrequency")));
                        }
                        break;
                    case "weekly":
                        DateTime weekStart = day.AddDays(-(((int)day.DayOfWeek - firstDay + 7) % 7)).AddDays(7 * step * Frequency(pattern, "weekFrequency"));
                        for (int i = 0; i < 7; i++)
                        {
                            DateTime d = weekStart.AddDays(i);
                            if (Flag(pattern, s_days[(int)d.DayOfWeek])) candidates.Add(d);
                        }
                        break;
                    case "monthly":
                        DateTime m = new DateTime(day.Year, day.Month, 1).AddMonths(step * Frequency(pattern, "monthFrequency"));
                        candidates.Add(m.AddDays(Math.Min(Frequency(pattern, "day"), DateTime.DaysInMonth(m.Year, m.Month)) - 1));
                        break;
                    case "yearly":
                        int year = day.Year + step * Frequency(pattern, "yearFrequency");
                        int monthOfYear = Math.Min(12, Frequency(pattern, "month"));
                        candidates.Add(new DateTime(year, monthOfYear, Math.Min(Frequency(pattern, "day"), DateTime.DaysInMonth(year, monthOfYear))));
                        break;
                    default:
                        // Any other pattern, such as monthlyByDay or yearlyByDay, gives no
                        // occurrences in this stub, unlike SharePoint, which expands those too.
                        yield break;
                }
                foreach (DateTime d in candidates)
                {
                    DateTime occurrence = d + time;
                    if (d < day)
                    {
                        continue;
                    }
                    if (occurrence > last || (counted && count >= instances))
                    {
                        yield break;
                    }
                    count++;
                    yield return occurrence;
                }
            }
        }

        private static string Text(XmlElement parent, string name)
        {
            XmlElement element = parent[name];
            return element == null ? null : element.InnerText.Trim();
        }

        private static bool Flag(XmlElement pattern, string name)
        {
            return string.Equals(pattern.GetAttribute(name), "TRUE", StringComparison.OrdinalIgnoreCase);
        }

        private static int Frequency(XmlElement pattern, string name)
        {
            int value;
            return int.TryParse(pattern.GetAttribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) && value > 0 ? value : 1;
        }
    }
}

namespace Microsoft.SharePoint
{
    /// <summary>Stand-in only: the recurrence columns of an events list (SharePoint's ids).</summary>
    internal static class SPRecurrenceFields
    {
        /// <summary>The events list's Calendar view: its start and end columns, and the title and location its days show.</summary>
        internal static void AddCalendarView(SPList list)
        {
            System.Collections.Specialized.StringCollection fields = new System.Collections.Specialized.StringCollection { "EventDate", "EndDate", "fRecurrence", "EventType" };
            SPView view = list.Views.Add("Calendar", fields, string.Empty, 0, false, false, SPViewCollection.SPViewType.Calendar, false);
            view.ViewData = "<FieldRef Name=\"Title\" Type=\"CalendarMonthTitle\" /><FieldRef Name=\"Title\" Type=\"CalendarWeekTitle\" /><FieldRef Name=\"Location\" Type=\"CalendarWeekLocation\" />"
                + "<FieldRef Name=\"Title\" Type=\"CalendarDayTitle\" /><FieldRef Name=\"Location\" Type=\"CalendarDayLocation\" />";
        }

        internal static void Provision(SPList list, System.Action<SPList, System.Guid, string, string, string, string> add)
        {
            add(list, new System.Guid("d12572d0-0a1e-4438-89b5-4d0430be7603"), "RecurrenceData", "Recurrence Pattern", "Note", string.Empty);
            add(list, new System.Guid("5d1d4e76-091a-4e03-ae83-6a59847731c0"), "EventType", "Event Type", "Integer", "Hidden=\"TRUE\"");
            add(list, new System.Guid("9b2bed84-7769-40e3-9b1d-7954a4053834"), "MasterSeriesItemID", "MasterSeriesItemID", "Integer", "Hidden=\"TRUE\"");
            add(list, new System.Guid("dfcc8fff-7c4c-45d6-94ed-14ce0719efef"), "RecurrenceID", "Recurrence ID", "DateTime", "Hidden=\"TRUE\"");
            add(list, new System.Guid("63055d04-01b5-48f3-9e1e-e564e7c6b23b"), "UID", "UID", "Guid", "Hidden=\"TRUE\"");
            add(list, new System.Guid("4d54445d-1c84-4a6d-b8db-a51ded4e1acc"), "Duration", "Duration", "Integer", "Hidden=\"TRUE\"");
        }
    }
}
