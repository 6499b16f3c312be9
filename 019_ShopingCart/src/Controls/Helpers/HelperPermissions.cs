/*
 * Reads the current SharePoint user and their rights from SPContext on each access, and resolves
 * login names to users or groups.
 */
using System;
using System.Linq;
using System.Web;
using Microsoft.SharePoint;

namespace ShopingCart.Controls.Helpers
{
	public class HelperPermissions
	{
		public string UserLoginName
		{
			get
			{
				return SPContext.Current.Web.CurrentUser.LoginName;
			}
		}

		public string UserName
		{
			get
			{
				return SPContext.Current.Web.CurrentUser.Name;
			}
		}

		public string UserEmail
		{
			get
			{
				return SPContext.Current.Web.CurrentUser.Email;
			}
		}

		public SPUser CurrentUser
		{
			get
			{
				return SPContext.Current.Web.CurrentUser;
			}
		}

		/// <summary>
		/// True for site collection administrators or for users holding every base permission on
		/// the current web.
		/// </summary>
		public bool IsAdmin
		{
			get
			{
				return CurrentUser.IsSiteAdmin || SPContext.Current.Web.DoesUserHavePermissions(SPBasePermissions.FullMask);
			}
		}

		public bool IsViewAdmin
		{
			get
			{
				return IsAdmin;
			}
		}

		/// <summary>
		/// Names containing a claim, domain or pipe separator go to EnsureUser; other names are
		/// tried as site groups, then as web groups, with null returned if neither matches.
		/// </summary>
		public SPPrincipal GetPrincipalByLogin(string login)
		{
			if (login.Contains(":") || login.Contains("|") ||
				login.Contains("\\") || login.Contains(":"))
			{
				return SPContext.Current.Web.EnsureUser(login);
			}
			try
			{
				return SPContext.Current.Web.SiteGroups[login];
			}
			catch
			{
				try
				{
					return SPContext.Current.Web.Groups[login];
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Captured once when the helper is constructed, unlike the properties above.
		/// </summary>
		public SPUser OriginalUser = SPContext.Current.Web.CurrentUser;
	}
}
