// Stand-in for the settings of SharePoint's columns that rich text columns use: whether a column's
// changes show in the item's version history (SPField), and a multi-line text column's hyperlinks
// and style isolation, each an attribute of the field's schema as in SharePoint.
namespace Microsoft.SharePoint
{
    public partial class SPField
    {
        public bool ShowInVersionHistory { get { return BoolAttr("ShowInVersionHistory", true); } set { SetBoolAttr("ShowInVersionHistory", value); } }
    }

    public partial class SPFieldMultiLineText
    {
        public bool AllowHyperlink { get { return BoolAttr("AllowHyperlink", false); } set { SetBoolAttr("AllowHyperlink", value); } }

        public bool IsolateStyles { get { return BoolAttr("IsolateStyles", false); } set { SetBoolAttr("IsolateStyles", value); } }
    }
}
