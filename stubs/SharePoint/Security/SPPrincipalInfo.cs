// Stand-in for SharePoint's principal lookups (SPUtility.GetPrincipalsInGroup): the members of a
// SharePoint group of the site, or of a directory group of the users file.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    [Flags]
    public enum SPPrincipalType { None = 0, User = 1, DistributionList = 2, SecurityGroup = 4, SharePointGroup = 8, All = 15 }

    public class SPPrincipalInfo
    {
        public int PrincipalId { get; internal set; }

        public string LoginName { get; internal set; }

        public string DisplayName { get; internal set; }

        public string Email { get; internal set; }

        public bool IsSharePointGroup { get; internal set; }

        public SPPrincipalType PrincipalType { get; internal set; }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static partial class SPUtility
    {
        /// <summary>The members of a group (a SharePoint group of the site, else a directory group), at most maxCount.</summary>
        public static SPPrincipalInfo[] GetPrincipalsInGroup(SPWeb web, string input, int maxCount, out bool reachedMaxCount)
        {
            List<SPPrincipalInfo> members = new List<SPPrincipalInfo>();
            SPGroup group = web.SiteRootWeb._siteGroups.Find(g => string.Equals(g.Name, input, StringComparison.OrdinalIgnoreCase));
            if (group != null)
            {
                foreach (SPUser user in group._members)
                {
                    members.Add(new SPPrincipalInfo { PrincipalId = user.ID, LoginName = user.LoginName, DisplayName = user.Name, Email = user.Email, PrincipalType = SPPrincipalType.User });
                }
            }
            else
            {
                // Only the part after the first backslash is compared with the directory's group
                // names, so the domain in DOMAIN\group is never checked in this stub, whereas
                // SharePoint resolves the account within its domain.
                string name = input.Substring(input.IndexOf('\\') + 1);
                foreach (SPDirectoryEntry entry in SPDirectory.Entries)
                {
                    if (entry.Groups.Exists(g => string.Equals(g, name, StringComparison.OrdinalIgnoreCase)))
                    {
                        SPUser user = web.SiteRootWeb._siteUsers.Find(u => string.Equals(u.LoginName, entry.Account, StringComparison.OrdinalIgnoreCase));
                        members.Add(new SPPrincipalInfo { PrincipalId = user == null ? -1 : user.ID, LoginName = entry.Account, DisplayName = entry.DisplayName, Email = entry.Email, PrincipalType = SPPrincipalType.User });
                    }
                }
            }
            reachedMaxCount = members.Count > maxCount;
            return reachedMaxCount ? members.GetRange(0, maxCount).ToArray() : members.ToArray();
        }
    }
}
