// Stand-in for SPControl.SetContextWeb: makes a web the SharePoint context (SPContext) of an
// HttpContext, as code does for an HttpContext it makes itself.
using System.Web;

namespace Microsoft.SharePoint.WebControls
{
    public partial class SPControl
    {
        public static void SetContextWeb(HttpContext context, SPWeb web)
        {
            context.Items[SPContext.ItemsKey] = SPContext.GetContext(web);
        }
    }
}
