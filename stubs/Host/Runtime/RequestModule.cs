// Stand-in for SharePoint's request handling in front of the site folder (SPRequestModule and its
// virtual path provider): finds the web application, site collection and web of each request,
// serves the virtual folders (_layouts, _controltemplates, _vti_bin, _admin, also under any folder
// of a web; their files whatever the case of the request, as IIS finds them) and the web's pages
// (its home page, its web part pages SitePages/*.aspx, its lists' views and forms) under every
// web's URL from the one copy in the site folder, keeping the requested URL for the page; serves
// the files of document libraries; and stands in for Windows sign-in: the user chosen on the
// sign-in page is kept in a cookie, and pages need a signed-in user.
using System;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace CysaRix.Host.Runtime
{
    public sealed class RequestModule : IHttpModule
    {
        internal const string UserCookie = "CysaRixUser";
        internal const string SignInPage = "/_layouts/Authenticate.aspx";
        private const string OriginalKey = "CysaRix.Host.Original";
        private static readonly string[] s_virtualFolders = { "/_layouts/", "/_controltemplates/", "/_vti_bin/", "/_admin/" };
        private static readonly string[] s_pageExtensions = { ".aspx", ".asmx", ".ashx", ".svc" };
        private static readonly string[] s_formPages = { "NewForm.aspx", "EditForm.aspx", "DispForm.aspx", "Upload.aspx" };
        private static readonly Regex s_webPartPage = new Regex("^/SitePages/[^/]+\\.aspx$", RegexOptions.IgnoreCase);

        public void Init(HttpApplication application)
        {
            application.BeginRequest += (sender, e) => MapRequest(((HttpApplication)sender).Context);
            application.AuthenticateRequest += (sender, e) => Authenticate(((HttpApplication)sender).Context);
            application.PostAuthenticateRequest += (sender, e) => RequireSignIn((HttpApplication)sender);
            application.PostAuthorizeRequest += (sender, e) => ServeListFile((HttpApplication)sender);
            application.PostMapRequestHandler += (sender, e) => RestorePath(((HttpApplication)sender).Context);
            application.Error += (sender, e) => DenyAccess(((HttpApplication)sender).Context);
        }

        /// <summary>Access denied by SharePoint (a save without the right) ends as its access denied answer, not as an error page.</summary>
        private static void DenyAccess(HttpContext context)
        {
            Exception error = context.Server.GetLastError();
            if (error != null && error.GetBaseException() is UnauthorizedAccessException)
            {
                context.Server.ClearError();
                context.Response.Clear();
                context.Response.StatusCode = 403;
                context.Response.ContentType = "text/plain";
                context.Response.Write(error.GetBaseException().Message);
                context.ApplicationInstance.CompleteRequest();
            }
        }

        private static void MapRequest(HttpContext context)
        {
            HttpRequest request = context.Request;
            SPWebApplication app = SPWebApplication.Lookup(request.Url);
            if (app == null)
            {
                throw new HttpException(404, "No web application answers at " + request.Url.GetLeftPart(UriPartial.Authority) + ".");
            }
            if (!app.IsAdministrationWebApplication && request.Path.IndexOf("/_admin/", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                throw new HttpException(404, "Central Administration's pages are served on its own address.");
            }
            // The context is made from the requested URL before any rewriting, and kept for the request.
            SPContext spContext = SPContext.GetContext(context);
            if (spContext == null)
            {
                return;
            }
            string webUrl = spContext.Web.ServerRelativeUrl == "/" ? string.Empty : spContext.Web.ServerRelativeUrl;
            if (request.Path.TrimEnd('/').Length == webUrl.Length)
            {
                // A web's own URL goes to its home page, as SharePoint's welcome page does.
                context.Response.Redirect(webUrl + "/default.aspx" + request.Url.Query, false);
                context.ApplicationInstance.CompleteRequest();
                return;
            }
            SPList list = spContext.Web.FindListByUrl(request.FilePath);
            SPFolder folder = list == null ? null : spContext.Web.GetFolder(request.FilePath);
            if (folder != null && folder.Exists)
            {
                // A list's own URL goes to its default view, a folder's to that view of the folder.
                bool root = string.Equals(request.FilePath.TrimEnd('/'), list.RootFolder.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase);
                context.Response.Redirect(list.DefaultViewUrl + (root ? string.Empty : "?RootFolder=" + HttpUtility.UrlEncode(folder.ServerRelativeUrl)), false);
                context.ApplicationInstance.CompleteRequest();
                return;
            }
            string target = WorkerRequest.Spelled(Target(app, spContext.Web, request.FilePath) ?? request.FilePath);
            if (!string.Equals(target, request.FilePath, StringComparison.Ordinal))
            {
                string query = request.Url.Query.TrimStart('?');
                context.Items[OriginalKey] = new[] { request.FilePath, request.PathInfo, query };
                context.RewritePath(target, request.PathInfo, query);
            }
        }

        /// <summary>The file in the site folder that serves this path of the web, or null for the path itself.</summary>
        private static string Target(SPWebApplication app, SPWeb web, string path)
        {
            string webUrl = web.ServerRelativeUrl == "/" ? string.Empty : web.ServerRelativeUrl;
            string rest = path.Length >= webUrl.Length ? path.Substring(webUrl.Length) : string.Empty;
            if (string.Equals(rest, "/default.aspx", StringComparison.OrdinalIgnoreCase))
            {
                return app.IsAdministrationWebApplication ? "/_admin/default.aspx" : "/default.aspx";
            }
            if (s_webPartPage.IsMatch(rest))
            {
                return "/_layouts/WebPartPage.aspx";
            }
            string file = VirtualPathUtility.GetFileName(path);
            if (web.FindListByUrl(path) != null && file.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase))
            {
                // A list's forms and its views, as SharePoint provisions them in the list's folders.
                return Array.Exists(s_formPages, f => string.Equals(f, file, StringComparison.OrdinalIgnoreCase))
                    ? "/_layouts/ItemForm.aspx" : "/_layouts/ListView.aspx";
            }
            if (rest.StartsWith("/_layouts/", StringComparison.OrdinalIgnoreCase)
                && (string.Equals(file, "FldNew.aspx", StringComparison.OrdinalIgnoreCase) || string.Equals(file, "FldEditEx.aspx", StringComparison.OrdinalIgnoreCase)))
            {
                return "/_layouts/FldEdit.aspx";
            }
            // As in SharePoint, also under a folder of the web (a list's, whose forms link relative to it).
            foreach (string folder in s_virtualFolders)
            {
                int at = rest.IndexOf(folder, StringComparison.OrdinalIgnoreCase);
                if (at > 0 || at == 0 && webUrl.Length > 0)
                {
                    return rest.Substring(at);
                }
            }
            return null;
        }

        private static void Authenticate(HttpContext context)
        {
            HttpCookie cookie = context.Request.Cookies[UserCookie];
            SPDirectoryEntry entry = cookie == null ? null : SPDirectory.Find(HttpUtility.UrlDecode(cookie.Value));
            if (entry != null)
            {
                context.User = new GenericPrincipal(new GenericIdentity(entry.Account, "CysaRix"), entry.Groups.ToArray());
            }
        }

        /// <summary>Pages and services need a signed-in user; anyone else is sent to the sign-in page.</summary>
        private static void RequireSignIn(HttpApplication application)
        {
            HttpContext context = application.Context;
            string file = context.Request.FilePath;
            if (context.Request.IsAuthenticated || string.Equals(file, SignInPage, StringComparison.OrdinalIgnoreCase)
                || Array.IndexOf(s_pageExtensions, VirtualPathUtility.GetExtension(file).ToLowerInvariant()) < 0)
            {
                return;
            }
            context.Response.Redirect(SignInPage + "?Source=" + HttpUtility.UrlEncode(context.Request.RawUrl), false);
            application.CompleteRequest();
        }

        /// <summary>A file of a document library, or an item's attachment, for a user who may view the list's items.</summary>
        private static void ServeListFile(HttpApplication application)
        {
            HttpContext context = application.Context;
            string path = Uri.UnescapeDataString(context.Request.FilePath);
            SPContext spContext = SPContext.GetContext(context);
            SPList list = spContext == null || path.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase) ? null : spContext.Web.FindListByUrl(path);
            if (list == null)
            {
                return;
            }
            SPFile file = spContext.Web.GetFile(path);
            if (!file.Exists)
            {
                return;
            }
            if (!context.Request.IsAuthenticated || !list.DoesUserHavePermissions(SPBasePermissions.ViewListItems))
            {
                context.Response.StatusCode = context.Request.IsAuthenticated ? 403 : 401;
                application.CompleteRequest();
                return;
            }
            context.Response.ContentType = MimeMapping.GetMimeMapping(file.Name);
            context.Response.BinaryWrite(file.OpenBinary());
            application.CompleteRequest();
        }

        /// <summary>Once the page is chosen, the request shows the requested URL again (Request.Url, the form's action).</summary>
        private static void RestorePath(HttpContext context)
        {
            string[] original = context.Items[OriginalKey] as string[];
            if (original != null && context.Handler is Page)
            {
                context.RewritePath(original[0], original[1], original[2], false);
            }
        }

        public void Dispose()
        {
        }
    }
}
