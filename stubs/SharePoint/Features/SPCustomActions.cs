// Stand-in for SharePoint's custom actions: the CustomAction elements of the features active for a
// web at a location (Microsoft.SharePoint.SiteSettings, Microsoft.SharePoint.ListEdit, Central
// Administration's Microsoft.SharePoint.Administration.* pages), that the current user may see
// (Rights, RequireSiteAdministrator), with the URL tokens of their UrlAction replaced.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint
{
    internal sealed class SPCustomActionInfo
    {
        internal string Location;
        internal string GroupId;
        internal string Title;
        internal string Description;
        internal int Sequence;
        internal string Url;
    }

    internal static partial class SPCustomActions
    {
        /// <summary>The actions at this location (or, when it ends with '.', at every location it begins), ordered by group and sequence.</summary>
        internal static List<SPCustomActionInfo> Find(SPWeb web, string location, Guid listId)
        {
            List<SPCustomActionInfo> actions = new List<SPCustomActionInfo>();
            SPUser user = web.CurrentUser;
            foreach (KeyValuePair<SPFeature, XElement> element in SPFeatureElements.Find(web, "CustomAction"))
            {
                XElement action = element.Value;
                string actionLocation = (string)action.Attribute("Location") ?? string.Empty;
                bool matches = location.EndsWith(".", StringComparison.Ordinal)
                    ? actionLocation.StartsWith(location, StringComparison.OrdinalIgnoreCase)
                    : string.Equals(actionLocation, location, StringComparison.OrdinalIgnoreCase);
                if (!matches || !MayShow(web, user, action) || !Registered(web, action, listId))
                {
                    continue;
                }
                string url = null;
                foreach (XElement child in action.Elements())
                {
                    if (child.Name.LocalName == "UrlAction")
                    {
                        url = (string)child.Attribute("Url");
                    }
                }
                int sequence;
                actions.Add(new SPCustomActionInfo
                {
                    Location = actionLocation,
                    GroupId = (string)action.Attribute("GroupId") ?? string.Empty,
                    Title = (string)action.Attribute("Title") ?? string.Empty,
                    Description = (string)action.Attribute("Description") ?? string.Empty,
                    Sequence = int.TryParse((string)action.Attribute("Sequence"), NumberStyles.Integer, CultureInfo.InvariantCulture, out sequence) ? sequence : int.MaxValue,
                    Url = url == null ? null : ReplaceTokens(web, url, listId)
                });
            }
            actions.Sort((a, b) =>
            {
                int group = string.CompareOrdinal(a.GroupId, b.GroupId);
                return group != 0 ? group : a.Sequence.CompareTo(b.Sequence);
            });
            return actions;
        }

        private static bool MayShow(SPWeb web, SPUser user, XElement action)
        {
            if (string.Equals((string)action.Attribute("RequireSiteAdministrator"), "TRUE", StringComparison.OrdinalIgnoreCase)
                && (user == null || !(user.IsSiteAdmin || user.ID == SPUser.SystemAccountId)))
            {
                return false;
            }
            string rights = (string)action.Attribute("Rights");
            if (string.IsNullOrEmpty(rights))
            {
                return true;
            }
            SPBasePermissions mask = SPBasePermissions.EmptyMask;
            foreach (string right in rights.Split(','))
            {
                mask |= (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), right.Trim());
            }
            return web.HasPermissions(user, mask);
        }

        private static string ReplaceTokens(SPWeb web, string url, Guid listId)
        {
            string webUrl = web.ServerRelativeUrl.TrimEnd('/');
            string siteUrl = web.Site.ServerRelativeUrl.TrimEnd('/');
            if (url.StartsWith("~site/", StringComparison.OrdinalIgnoreCase))
            {
                url = webUrl + url.Substring(5);
            }
            else if (url.StartsWith("~sitecollection/", StringComparison.OrdinalIgnoreCase))
            {
                url = siteUrl + url.Substring(15);
            }
            else if (!url.StartsWith("/", StringComparison.Ordinal) && !url.Contains("://") && !url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
            {
                url = webUrl + "/" + url;
            }
            // This stub replaces only these three tokens. SharePoint also replaces {ItemId},
            // {ItemUrl}, {ListUrlDir} and {RecurrenceId}, which are left as written here.
            return url
                .Replace("{ListId}", listId == Guid.Empty ? string.Empty : listId.ToString("B"))
                .Replace("{SiteUrl}", web.Url)
                .Replace("{Source}", SPHttpUtility.UrlKeyValueEncode(System.Web.HttpContext.Current == null ? web.Url : System.Web.HttpContext.Current.Request.RawUrl));
        }
    }
}
