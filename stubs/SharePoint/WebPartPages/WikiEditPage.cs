// Stand-in for SharePoint's wiki page class (the page type of a wiki library's pages); the host
// serves no wiki pages, so no page here is one.
namespace Microsoft.SharePoint.WebPartPages
{
    public class WikiEditPage : System.Web.UI.Page
    {
    }
}
