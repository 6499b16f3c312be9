// Stand-in for a view's properties as XML (SPView.PropertiesXml): its <View> element with the
// view's attributes and no children, as SharePoint gives it.
using System.Globalization;
using System.Security;

namespace Microsoft.SharePoint
{
    public partial class SPView
    {
        public string PropertiesXml
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture,
                    "<View Name=\"{0}\" DefaultView=\"{1}\" Type=\"{2}\" DisplayName=\"{3}\" Url=\"{4}\" BaseViewID=\"{5}\" Scope=\"{6}\" />",
                    ID.ToString("B").ToUpperInvariant(), DefaultView ? "TRUE" : "FALSE", Type, SecurityElement.Escape(Title ?? string.Empty),
                    SecurityElement.Escape(ServerRelativeUrl), BaseViewID, Scope);
            }
        }
    }
}
