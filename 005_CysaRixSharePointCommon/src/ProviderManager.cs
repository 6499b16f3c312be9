/*
 * Resolves the IIS settings of a SharePoint web application and, from them, the ASP.NET membership
 * provider behind forms-based claims authentication. An instance is built from either an
 * HttpContext or an SPSite. The settings are resolved on first use and cached. The provider is
 * looked up and cached by EnsureMembershipProvider, which FBAProvider calls.
 */
namespace CysaRix.SharePoint.Common
{
  using System;
  using Microsoft.SharePoint.Administration;
  using Microsoft.SharePoint;
  using System.Web;
  using System.Web.Security;
  using System.Web.Configuration;
  using System.Reflection;

  public class ProviderManager
  {
      private HttpContext _context;
      /// <summary>
      /// Only the field for the constructor that ran is set, and a non-null _site takes precedence
      /// in IisSettings.
      /// </summary>
      private SPSite _site;
    private SPIisSettings _iisSettings;

    private MembershipProvider _provider;

    public ProviderManager(HttpContext context)
    {
        _context = context;
    }
    public ProviderManager(SPSite site) 
    {
        _site = site;
    }

    /// <summary>
    /// The cached value is reused once found. When only a context was given and no settings come
    /// back, it stays null and the lookup is tried again on the next read.
    /// </summary>
    public SPIisSettings IisSettings 
    {
        get
        {
            if (null == _iisSettings)
            {
                if (null == _site)
                {
                    _iisSettings = GetIisSettingsForContext(_context);
                }
                else
                {
                    _iisSettings = _site.WebApplication.GetIisSettingsWithFallback(_site.Zone);
                }
            }
            return _iisSettings;
        }
    }
    public AuthenticationMode AuthenticationMode
    {
        get
        {
            return IisSettings.AuthenticationMode;
        }
    }

      public bool UseClaimsAuthentication 
      {
          get
          {
              SPIisSettings settings = this.IisSettings;
              // True only for Forms mode with claims enabled, so other authentication modes give
              // false.
              return ((settings.AuthenticationMode == AuthenticationMode.Forms) && settings.UseClaimsAuthentication);
          }
      }

    public MembershipProvider FBAProvider
    {
      get
      {
        string strErrorMessage;
        EnsureMembershipProvider(false, out strErrorMessage);
        return _provider;
      }
    }

      /// <summary>
      /// Calls the non-public static SPClaimProviderManager.GetSettingsForContext(Uri) through
      /// reflection with the request URL. It returns null when the context is null or that method
      /// is not found.
      /// </summary>
      public static SPIisSettings GetIisSettingsForContext(HttpContext context)
      {
          SPIisSettings settings = null;
          if (null != context)
          {
              MethodInfo mi = typeof(global::Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager).GetMethod("GetSettingsForContext", BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Uri) }, null);
              if (null != mi)
              {
                  object temp = mi.Invoke(null, new object[] { context.Request.Url });
                  settings = temp as SPIisSettings;
              }
          }
          return settings;
      }

    /// <summary>
    /// With force false and a provider already cached, it returns true without a lookup. Otherwise
    /// it needs IisSettings to be non-null and looks the provider up again, replacing _provider. It
    /// returns false with a message when forms claims are not used, leaving _provider unchanged, or
    /// when the named provider is missing.
    /// </summary>
    public bool EnsureMembershipProvider(bool force, out string errorMessage)
    {
      bool ok = !force && null != _provider;
      errorMessage = "";
      if (force || null == _provider)
      {
        SPIisSettings settings = this.IisSettings;
        if (settings.UseFormsClaimsAuthenticationProvider) 
        {
            string providerName = settings.FormsClaimsAuthenticationProvider.MembershipProvider;
            _provider = GetMembershipProvider(providerName);
            if (null == _provider)
            {
              errorMessage = string.Format("Cannot find '{0}' membership provider.", providerName);
            }
            else
            {
              ok = true;
            }
        }
        else 
        {
            errorMessage = "Claims based authentication is not enabled for this Web applciation.";
        }
      }
      return ok;
    }

    public MembershipProvider EnsureMembershipProvider(bool force, out bool valid, out string errorMessage)
    {
      valid = EnsureMembershipProvider(force, out errorMessage);
      return _provider;
    }

      /// <summary>
      /// Skips SharePoint's own claims membership provider and returns the first remaining provider
      /// whose name matches, ignoring case. A null or empty name takes the first remaining
      /// provider, and no match gives null.
      /// </summary>
      internal static MembershipProvider GetMembershipProvider(string membershipProvider)
      {
          MembershipProvider provider = null;
          foreach (MembershipProvider item in Membership.Providers)
          {
              if (!(item is global::Microsoft.SharePoint.Administration.Claims.SPClaimsAuthMembershipProvider))
              {
                  if (string.IsNullOrEmpty(membershipProvider) || string.Equals(membershipProvider, item.Name, StringComparison.OrdinalIgnoreCase))
                  {
                      provider = item;
                      break;
                  }
              }
          }
          return provider;
      }
  }
}
