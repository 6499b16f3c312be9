// Stand-in for SharePoint's claims administration types the suite names: the stand-in's web
// applications use plain (Windows-style) authentication, so no claims provider is configured.
using System.Web.Security;

namespace Microsoft.SharePoint.Administration.Claims
{
    public sealed partial class SPClaimProviderManager
    {
    }

    public abstract class SPClaimsAuthMembershipProvider : MembershipProvider
    {
    }
}
