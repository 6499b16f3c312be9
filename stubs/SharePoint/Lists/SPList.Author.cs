// Stand-in for the user who created a list (SPList.Author): the list's creator is kept by its id
// among the site collection's users; a list made by the setup answers the system account.
namespace Microsoft.SharePoint
{
    public partial class SPList
    {
        /// <summary>The id of the user who created the list (0: the system).</summary>
        internal int AuthorId;

        public SPUser Author
        {
            get
            {
                if (AuthorId <= 0)
                {
                    return _web.SystemAccount;
                }
                try
                {
                    return _web.SiteUsers.GetByID(AuthorId);
                }
                catch (SPException)
                {
                    return _web.SystemAccount;
                }
            }
        }
    }
}
