// Stand-in for SharePoint's timer jobs: job definitions registered on a web application or a
// service (kept in the farm's data file, and made again from their class on a later start),
// their schedules, and the timer service that runs each job when its schedule is due or when
// Central Administration asks to run it now. Jobs run on the timer's own thread, outside any
// request, so their code runs as the farm's system account.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Web;

namespace Microsoft.SharePoint.Administration
{
    public enum SPJobLockType
    {
        None = 0,
        ContentDatabase = 1,
        Job = 2
    }

    public class SPJobDefinition : SPPersistedObject
    {
        internal DateTime _registered;

        public SPJobDefinition() : base(null, Guid.NewGuid())
        {
        }

        public SPJobDefinition(string name, SPService service, SPServer server, SPJobLockType lockType) : base(name, Guid.NewGuid())
        {
            Parent = service;
            Server = server;
            LockType = lockType;
        }

        public SPJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType) : base(name, Guid.NewGuid())
        {
            Parent = webApplication;
            Server = server;
            LockType = lockType;
        }

        public string Title { get; set; }

        public override string DisplayName { get { return string.IsNullOrEmpty(Title) ? Name : Title; } }

        public virtual string Description { get { return string.Empty; } }

        public SPSchedule Schedule { get; set; }

        /// <summary>The web application or service the job belongs to.</summary>
        public SPPersistedObject Parent { get; internal set; }

        public SPWebApplication WebApplication { get { return Parent as SPWebApplication; } }

        public SPService Service { get { return Parent as SPService; } }

        public SPServer Server { get; internal set; }

        public SPJobLockType LockType { get; internal set; }

        public bool IsDisabled { get; set; }

        public DateTime LastRunTime { get; internal set; }

        /// <summary>Stand-in only: the message of the exception the last run ended with, or null.</summary>
        internal string LastError { get; set; }

        /// <summary>The percentage the running job last reported.</summary>
        internal int Progress { get; private set; }

        public virtual void Execute(Guid targetInstanceId)
        {
        }

        /// <summary>Registers the job with its parent (the first time) and saves it.</summary>
        public override void Update()
        {
            SPFarm farm = SPFarm.Local;
            if (!farm._jobs.Contains(this))
            {
                if (Parent == null)
                {
                    throw new InvalidOperationException("The job " + Name + " has no web application or service.");
                }
                _registered = DateTime.Now;
                farm._jobs.Add(this);
            }
            farm.Save();
        }

        public virtual void Delete()
        {
            SPFarm.Local._jobs.Remove(this);
            SPFarm.Local.Save();
        }

        /// <summary>Asks the timer service to run the job as soon as it can.</summary>
        public void RunNow()
        {
            SPTimerService.RunNow(this);
        }

        public void UpdateProgress(int percentage)
        {
            Progress = percentage;
        }

        /// <summary>When the schedule next wants the job run (DateTime.MaxValue for none).</summary>
        internal DateTime NextRunTime
        {
            get
            {
                if (Schedule == null || IsDisabled)
                {
                    return DateTime.MaxValue;
                }
                return Schedule.NextOccurrence(LastRunTime == DateTime.MinValue ? _registered : LastRunTime);
            }
        }
    }

    public sealed class SPJobDefinitionCollection : IEnumerable<SPJobDefinition>
    {
        private readonly SPPersistedObject _parent;

        internal SPJobDefinitionCollection(SPPersistedObject parent)
        {
            _parent = parent;
        }

        private List<SPJobDefinition> Items
        {
            get { return SPFarm.Local._jobs.FindAll(j => j.Parent == _parent); }
        }

        public int Count { get { return Items.Count; } }

        public SPJobDefinition this[Guid id] { get { return Items.Find(j => j.Id == id); } }

        /// <summary>Enumerates a copy, so that jobs may be deleted while enumerating.</summary>
        public IEnumerator<SPJobDefinition> GetEnumerator() { return Items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public partial class SPWebApplication
    {
        public SPJobDefinitionCollection JobDefinitions { get { return new SPJobDefinitionCollection(this); } }
    }

    public sealed partial class SPFarm
    {
        internal readonly List<SPJobDefinition> _jobs = new List<SPJobDefinition>();
    }

    /// <summary>
    /// A job schedule, written as SharePoint's schedule strings: "every 5 minutes between 0 and 59",
    /// "hourly between 10 and 20", "daily at 15:00:00", "weekly at sun 12:00:00", "monthly at 15 02:00:00"
    /// (for a "between" window the job runs at the window's start).
    /// </summary>
    public abstract class SPSchedule
    {
        public static SPSchedule FromString(string strSchedule)
        {
            return new SPTextSchedule(strSchedule);
        }

        /// <summary>The first time after the last run that the job is due.</summary>
        public abstract DateTime NextOccurrence(DateTime dtLastRun);
    }

    internal sealed class SPTextSchedule : SPSchedule
    {
        private static readonly string[] s_days = { "sun", "mon", "tue", "wed", "thu", "fri", "sat" };

        private readonly string _text;
        private readonly string _kind;
        private readonly int _interval;
        private readonly int _day;
        private readonly TimeSpan _time;

        internal SPTextSchedule(string text)
        {
            _text = text;
            string[] words = text.Trim().ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2)
            {
                throw new FormatException("Not a schedule: " + text);
            }
            _kind = words[0];
            switch (_kind)
            {
                case "every":
                    _interval = int.Parse(words[1], CultureInfo.InvariantCulture);
                    if (words.Length < 3 || !words[2].StartsWith("minute", StringComparison.Ordinal) || _interval <= 0)
                    {
                        throw new FormatException("Not a schedule: " + text);
                    }
                    break;
                case "hourly":
                    _time = TimeSpan.FromMinutes(int.Parse(words[2], CultureInfo.InvariantCulture));
                    break;
                case "daily":
                    _time = TimeSpan.Parse(words[2], CultureInfo.InvariantCulture);
                    break;
                case "weekly":
                    _day = Array.IndexOf(s_days, words[2].Substring(0, Math.Min(3, words[2].Length)));
                    _time = TimeSpan.Parse(words[3], CultureInfo.InvariantCulture);
                    if (_day < 0)
                    {
                        throw new FormatException("Not a schedule: " + text);
                    }
                    break;
                case "monthly":
                    _day = int.Parse(words[2], CultureInfo.InvariantCulture);
                    _time = TimeSpan.Parse(words[3], CultureInfo.InvariantCulture);
                    break;
                default:
                    throw new FormatException("Not a schedule: " + text);
            }
        }

        public override DateTime NextOccurrence(DateTime dtLastRun)
        {
            DateTime last = dtLastRun;
            DateTime next;
            switch (_kind)
            {
                case "every":
                    next = new DateTime(last.Year, last.Month, last.Day, last.Hour, last.Minute, 0).AddMinutes(_interval);
                    break;
                case "hourly":
                    next = last.Date.AddHours(last.Hour) + _time;
                    if (next <= last)
                    {
                        next = next.AddHours(1);
                    }
                    break;
                case "daily":
                    next = last.Date + _time;
                    if (next <= last)
                    {
                        next = next.AddDays(1);
                    }
                    break;
                case "weekly":
                    next = last.Date.AddDays((_day - (int)last.DayOfWeek + 7) % 7) + _time;
                    if (next <= last)
                    {
                        next = next.AddDays(7);
                    }
                    break;
                default:
                    next = MonthDay(last.Year, last.Month) + _time;
                    if (next <= last)
                    {
                        DateTime month = new DateTime(last.Year, last.Month, 1).AddMonths(1);
                        next = MonthDay(month.Year, month.Month) + _time;
                    }
                    break;
            }
            return next;
        }

        private DateTime MonthDay(int year, int month)
        {
            return new DateTime(year, month, Math.Min(_day, DateTime.DaysInMonth(year, month)));
        }

        public override string ToString()
        {
            return _text;
        }
    }

    /// <summary>Stand-in for the SharePoint timer service: runs the jobs that are due, and those asked to run now.</summary>
    internal static class SPTimerService
    {
        private static readonly object s_lock = new object();
        private static readonly Queue<SPJobDefinition> s_runNow = new Queue<SPJobDefinition>();
        private static readonly AutoResetEvent s_signal = new AutoResetEvent(false);
        private static Thread s_thread;

        /// <summary>Starts the timer's thread (once), checking the schedules every interval.</summary>
        internal static void Start(TimeSpan interval)
        {
            lock (s_lock)
            {
                if (s_thread != null)
                {
                    return;
                }
                s_thread = new Thread(() =>
                {
                    while (true)
                    {
                        s_signal.WaitOne(interval);
                        RunPending();
                    }
                });
                s_thread.IsBackground = true;
                s_thread.Name = "SharePoint Timer";
                s_thread.Start();
            }
        }

        internal static void RunNow(SPJobDefinition job)
        {
            lock (s_lock)
            {
                s_runNow.Enqueue(job);
            }
            s_signal.Set();
        }

        private static void RunPending()
        {
            List<SPJobDefinition> jobs = new List<SPJobDefinition>();
            lock (s_lock)
            {
                jobs.AddRange(s_runNow);
                s_runNow.Clear();
            }
            DateTime now = DateTime.Now;
            foreach (SPJobDefinition job in SPFarm.Local._jobs.ToArray())
            {
                if (!jobs.Contains(job) && job.NextRunTime <= now)
                {
                    jobs.Add(job);
                }
            }
            foreach (SPJobDefinition job in jobs)
            {
                Run(job);
            }
        }

        private static void Run(SPJobDefinition job)
        {
            HttpContext.Current = null;
            try
            {
                job.Execute(Guid.Empty);
                job.LastError = null;
            }
            catch (Exception e)
            {
                job.LastError = e.Message;
                Console.Error.WriteLine("Timer job " + job.DisplayName + " failed: " + e);
            }
            job.LastRunTime = DateTime.Now;
            SPFarm.Local.Save();
        }
    }
}
