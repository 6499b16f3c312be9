// Stand-in for SharePoint's dynamic master page of application pages: "~masterurl/default.master"
// and "~masterurl/custom.master" stand for the web's master page, the host's v4.master.
using System;

namespace Microsoft.SharePoint.WebControls
{
    public partial class UnsecuredLayoutsPageBase
    {
        public string DynamicMasterPageFile
        {
            get { return MasterPageFile; }
            set
            {
                MasterPageFile = value != null && value.StartsWith("~masterurl/", StringComparison.OrdinalIgnoreCase) ? "~/_layouts/v4.master" : value;
            }
        }
    }
}
