// Stand-in for the domain directory (Active Directory) as SharePoint sees it when it resolves a
// login: the directory file, whose path comes from the appSetting or environment variable
// DirectoryFile (read here, by the host's sign-in page, and by the directory stand-in; its format
// is in stubs/Directory/directory.xml). SharePoint reads its users:
//   <Directory Domain="CYSARIX" DnsName="cysarix.test" ...>
//     <User Account="CYSARIX\ada" DisplayName="..." Email="..." SiteRole="Administrator" ...>
//       <Group>Domain Users</Group> ...
//     </User> ...
//   </Directory>
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    internal sealed class SPDirectoryEntry
    {
        internal string Account;
        internal string DisplayName;
        internal string Email;

        /// <summary>What the first start grants the user: Administrator, Owner, Member, Visitor or nothing.</summary>
        internal string SiteRole;

        internal List<string> Groups = new List<string>();
    }

    internal static class SPDirectory
    {
        internal static string FilePath
        {
            get
            {
                string file = ConfigurationManager.AppSettings["DirectoryFile"];
                return string.IsNullOrEmpty(file) ? Environment.GetEnvironmentVariable("DirectoryFile") : file;
            }
        }

        /// <summary>The domain's DNS name (the mail domain of its addresses).</summary>
        internal static string DnsName
        {
            get
            {
                string file = FilePath;
                return string.IsNullOrEmpty(file) || !File.Exists(file) ? "localhost" : (string)XDocument.Load(file).Root.Attribute("DnsName");
            }
        }

        internal static List<SPDirectoryEntry> Entries
        {
            get
            {
                List<SPDirectoryEntry> entries = new List<SPDirectoryEntry>();
                string file = FilePath;
                if (string.IsNullOrEmpty(file) || !File.Exists(file))
                {
                    return entries;
                }
                foreach (XElement node in XDocument.Load(file).Root.Elements("User"))
                {
                    SPDirectoryEntry entry = new SPDirectoryEntry
                    {
                        Account = (string)node.Attribute("Account"),
                        DisplayName = (string)node.Attribute("DisplayName"),
                        Email = (string)node.Attribute("Email"),
                        SiteRole = (string)node.Attribute("SiteRole")
                    };
                    foreach (XElement group in node.Elements("Group"))
                    {
                        entry.Groups.Add(group.Value);
                    }
                    entries.Add(entry);
                }
                return entries;
            }
        }

        /// <summary>The entry for a login ("DOMAIN\name"), a bare account name or an e-mail address; null if none.</summary>
        internal static SPDirectoryEntry Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            foreach (SPDirectoryEntry entry in Entries)
            {
                string account = entry.Account ?? string.Empty;
                string bare = account.Substring(account.IndexOf('\\') + 1);
                if (string.Equals(account, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(bare, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(entry.Email, name, StringComparison.OrdinalIgnoreCase))
                {
                    return entry;
                }
            }
            return null;
        }
    }
}
