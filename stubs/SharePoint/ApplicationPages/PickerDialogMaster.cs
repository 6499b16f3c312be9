// Stand-in for the code-behind of SharePoint's picker dialog master page (pickerdialog.master,
// /_layouts): the dialog's title, description and body areas with its OK and Cancel buttons.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.ApplicationPages
{
    public class PickerDialogMaster : MasterPage
    {
        /// <summary>The dialog's OK button: a postback, which the content page handles.</summary>
        public Button BtnOk;

        /// <summary>The dialog's Cancel button: closes the dialog in the browser.</summary>
        public Button BtnCancel;
    }
}
