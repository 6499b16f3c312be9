/*
 * At the start of each request, rewrites any path containing the standard SharePoint lists web
 * service address to the replacement service path, so clients keep their usual URL while the
 * replacement answers. Init only hooks BeginRequest, and nothing is held, so Dispose does nothing.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;

namespace CysaRix.ColumnDataAdapter
{
    public class ColumnDataAdapterModule : IHttpModule
    {
        const string WebService_ListsPath = "/_vti_bin/lists.asmx";
        const string WebService_ABListsPath = @"/_vti_bin/CysaRix.ColumnDataAdapter/Lists.asmx";

        #region IHttpModule Members

        public void Init(HttpApplication application)
        {
            application.BeginRequest += new EventHandler(Application_BeginRequest);
        }

        public void Dispose()
        {
        }

        #endregion

        private void Application_BeginRequest(object sender, EventArgs e)
        {
            HttpApplication application = (HttpApplication)sender;
            string path = application.Request.Path;

            if (-1 != path.IndexOf(WebService_ListsPath, StringComparison.InvariantCultureIgnoreCase))
            {
                // Regex.Escape keeps the dots literal and IgnoreCase matches any casing, so
                // /sites/a/_vti_bin/Lists.asmx keeps its /sites/a prefix and gets the replacement
                // path.
                application.Context.RewritePath(Regex.Replace(path, Regex.Escape(WebService_ListsPath), WebService_ABListsPath, RegexOptions.IgnoreCase));
            }
        }
    }
}
