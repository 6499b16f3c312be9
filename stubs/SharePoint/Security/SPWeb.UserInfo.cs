// Stand-in for the site's user information list as SharePoint keeps it: an item for each site
// user, whose ID is the user's, with the user's name (Title), account (Name) and e-mail (EMail).
namespace Microsoft.SharePoint
{
    public partial class SPWeb
    {
        private static SPList WithSiteUsers(SPList list)
        {
            if (!list.Fields.ContainsField("EMail"))
            {
                list.Fields.Add("Name", SPFieldType.Text, false);
                list.Fields.Add("EMail", SPFieldType.Text, false);
            }
            foreach (SPUser user in list.ParentWeb._siteUsers)
            {
                // An item takes the user's ID, so users are added in the order of their IDs.
                if (list.FindData(user.ID) != null || user.ID < list._nextId)
                {
                    continue;
                }
                list._nextId = user.ID;
                SPListItem item = list.AddItem();
                item["Title"] = user.Name;
                item["Name"] = user.LoginName;
                item["EMail"] = user.Email;
                item.SystemUpdate(false);
            }
            return list;
        }
    }
}
