// Stand-in for SharePoint's people editor, the member a calendar source picker sets: its title, the
// tooltip of its input.
namespace Microsoft.SharePoint.WebControls
{
    public partial class PeopleEditor
    {
        public string Title
        {
            get { return ToolTip; }
            set { ToolTip = value; }
        }
    }
}
