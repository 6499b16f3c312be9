/*
 * Base class for JSON request models posted to the page's web methods. It builds a HelperFactory
 * on first use from WebUrl and PageUrl, and TryRun runs a request's work through one path. TryRun
 * checks admin rights when asked, attaches the current session, runs the work, and always returns
 * a serialized string, with any exception turned into a serialized StrErrorResult.
 */
using System;
using System.Web;
using System.Web.Script.Serialization;
using ShopingCart.Controls.Helpers;
using Microsoft.SharePoint;

namespace ShopingCart.LAYOUTS.Cysarix.ShopingCart
{
    public class StrBaseModel
    {
        [ScriptIgnore]
        private HelperFactory _ctx;

        [ScriptIgnore]
        public string WebUrl;

        [ScriptIgnore]
        public string PageUrl;

        /// <summary>
        /// Created once per model on first read, so WebUrl and PageUrl must be set before that.
        /// Changes made to them later do not reach the cached instance.
        /// </summary>
        [ScriptIgnore]
        public HelperFactory Ctx
        {
            get
            {
                if (_ctx == null)
                {
                    _ctx = new HelperFactory(WebUrl);
                    _ctx.PageUrl = PageUrl;
                }
                return _ctx;
            }
        }

        public string TryRun(StrBaseModelCode code)
        {
            return TryRun(code, PermissionLevel.None);
        }

        /// <summary>
        /// The admin check runs before the work, so a failing check returns "Forbidden." without
        /// running code. Exceptions from building Ctx, from the check or from the work all end in
        /// the catch.
        /// </summary>
        public string TryRun(StrBaseModelCode code, PermissionLevel level)
        {
            try
            {
                if (level == PermissionLevel.Admin)
                {
                    if (!Ctx.Perm.IsAdmin)
                    {
                        return new StrErrorResult("Forbidden.").Serialize();
                    }
                }

                // HttpContext.Current.Session is only populated when the web method enables
                // session state. In the shown methods, only ConfirmOrder does so.
                Ctx.Session = HttpContext.Current.Session;

                object val = code.Invoke();

                return val.Serialize();
            }
            catch (Exception ex)
            {
                return Error(ex);
            }
        }

        public string Error(Exception ex)
        {            
            return Error(ex.ToDetailedString());
        }

        public string Error(string message)
        {
            return new StrErrorResult(message).Serialize();
        }


    }
}
