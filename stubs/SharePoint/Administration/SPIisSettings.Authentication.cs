// Stand-in for the authentication settings of SharePoint's web applications (what 005's
// ProviderManager reads): the stand-in's web applications sign users in the Windows way (the
// host's sign-in page stands in for it), so no forms or claims provider is configured; and the
// non-public SPClaimProviderManager.GetSettingsForContext, which gives the settings of the web
// application (default zone) that serves a URL.
using System;
using System.Web.Configuration;

namespace Microsoft.SharePoint.Administration
{
    public partial class SPIisSettings
    {
        public AuthenticationMode AuthenticationMode { get { return AuthenticationMode.Windows; } }

        /// <summary>The forms (claims) provider; null, as none is configured.</summary>
        public SPFormsAuthenticationProvider FormsClaimsAuthenticationProvider { get { return null; } }
    }

    public class SPFormsAuthenticationProvider
    {
        public string MembershipProvider { get; internal set; }
    }
}

namespace Microsoft.SharePoint.Administration.Claims
{
    public sealed partial class SPClaimProviderManager
    {
        internal static SPIisSettings GetSettingsForContext(Uri context)
        {
            SPWebApplication application = SPWebApplication.Lookup(context);
            return application == null ? null : application.GetIisSettingsWithFallback(SPUrlZone.Default);
        }
    }
}
