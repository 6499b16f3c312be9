// Stand-in only: the host's settings. Each comes from a "Name=value" argument, else from the
// appSettings of CysaRix.Host.exe.config, else from its default here.
using System;
using System.Configuration;
using System.IO;

namespace CysaRix.Host
{
    [Serializable]
    public sealed class HostSettings
    {
        /// <summary>Port of the content web application on 127.0.0.1 (used on the first start).</summary>
        public int ContentPort = 8080;

        /// <summary>Port of Central Administration on 127.0.0.1 (used on the first start).</summary>
        public int AdminPort = 8081;

        /// <summary>The repository: its CysaRix.sln names the parts whose files and assemblies make the site.</summary>
        public string Repository;

        /// <summary>The site folder the host assembles and serves.</summary>
        public string SiteFolder;

        /// <summary>The farm's data file (see SPFarm); created and set up on the first start.</summary>
        public string SPFarmDataFile;

        /// <summary>The directory file: what the directory stand-in, the sign-in page and SharePoint's people lookups read.</summary>
        public string DirectoryFile;

        /// <summary>The solutions data file: each product the first start deploys and registers.</summary>
        public string SolutionsFile;

        /// <summary>Port of the outgoing mail server (aiosmtpd) on 127.0.0.1.</summary>
        public int SmtpPort = 2525;

        /// <summary>The Maildir where the mail server keeps each message it receives.</summary>
        public string MailFolder;

        /// <summary>Port of the feedback receiver (the maker's feedback endpoint) on 127.0.0.1.</summary>
        public int FeedbackPort = 8082;

        /// <summary>The file where the feedback receiver records each post, one line each.</summary>
        public string FeedbackFile;

        /// <summary>Port of the PayPal stand-in (stubs/PayPal) on 127.0.0.1.</summary>
        public int PayPalPort = 8083;

        /// <summary>Port of the SQL Server stand-in on 127.0.0.1.</summary>
        public int SqlServerPort = 1433;

        /// <summary>The SQL Server stand-in's table file (logins, databases, tables).</summary>
        public string SqlTablesFile;

        internal static HostSettings Load(string[] args)
        {
            string exeDir = AppDomain.CurrentDomain.BaseDirectory;
            string home = Environment.GetEnvironmentVariable("HOME") ?? exeDir;
            HostSettings settings = new HostSettings
            {
                Repository = Path.GetFullPath(Path.Combine(exeDir, "..", "..", "..", "..")),
                SiteFolder = Path.Combine(exeDir, "site"),
                SPFarmDataFile = Path.Combine(home, ".cysarix", "farm.xml"),
                DirectoryFile = Path.Combine(exeDir, "directory.xml"),
                SolutionsFile = Path.Combine(exeDir, "solutions.xml"),
                MailFolder = Path.Combine(home, ".cysarix", "mail"),
                FeedbackFile = Path.Combine(home, ".cysarix", "feedback.log"),
                SqlTablesFile = Path.Combine(exeDir, "tables.xml")
            };
            foreach (string key in ConfigurationManager.AppSettings.AllKeys)
            {
                settings.Set(key, ConfigurationManager.AppSettings[key]);
            }
            foreach (string arg in args)
            {
                int eq = arg.IndexOf('=');
                if (eq <= 0)
                {
                    throw new ArgumentException("Arguments are Name=value settings: " + arg);
                }
                settings.Set(arg.Substring(0, eq), arg.Substring(eq + 1));
            }
            return settings;
        }

        private void Set(string name, string value)
        {
            switch (name)
            {
                case "ContentPort":
                    ContentPort = int.Parse(value);
                    break;
                case "AdminPort":
                    AdminPort = int.Parse(value);
                    break;
                case "Repository":
                    Repository = Path.GetFullPath(value);
                    break;
                case "SiteFolder":
                    SiteFolder = Path.GetFullPath(value);
                    break;
                case "SPFarmDataFile":
                    SPFarmDataFile = Path.GetFullPath(value);
                    break;
                case "DirectoryFile":
                    DirectoryFile = Path.GetFullPath(value);
                    break;
                case "SolutionsFile":
                    SolutionsFile = Path.GetFullPath(value);
                    break;
                case "SmtpPort":
                    SmtpPort = int.Parse(value);
                    break;
                case "MailFolder":
                    MailFolder = Path.GetFullPath(value);
                    break;
                case "FeedbackPort":
                    FeedbackPort = int.Parse(value);
                    break;
                case "FeedbackFile":
                    FeedbackFile = Path.GetFullPath(value);
                    break;
                case "PayPalPort":
                    PayPalPort = int.Parse(value);
                    break;
                case "SqlServerPort":
                    SqlServerPort = int.Parse(value);
                    break;
                case "SqlTablesFile":
                    SqlTablesFile = Path.GetFullPath(value);
                    break;
                default:
                    throw new ArgumentException("Unknown setting: " + name);
            }
        }
    }
}
