// Stand-in for SharePoint's web part base class. (Placeholder until the host's web part page
// framework lands; then this file goes.)
namespace Microsoft.SharePoint.WebPartPages
{
    public class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
    }
}
