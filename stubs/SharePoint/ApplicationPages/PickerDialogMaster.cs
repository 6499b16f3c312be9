// Stand-in for the code-behind of SharePoint's picker dialog master page (pickerdialog.master,
// /_layouts), a dialog master page: the dialog's title, description and body areas with its OK
// and Cancel buttons.
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint.ApplicationPages
{
    public class PickerDialogMaster : DialogMaster
    {
        /// <summary>The dialog's OK button: a postback, which the content page handles.</summary>
        public Button BtnOk { get { return OkButton; } }

        /// <summary>The dialog's Cancel button: closes the dialog in the browser.</summary>
        public Button BtnCancel { get { return CancelButton; } }
    }
}
