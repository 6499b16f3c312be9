/*
 * Registers stylesheets and scripts for server controls so that each resource is added only once
 * per request. CSS goes either into the page header or into the host control's own child controls.
 * Links are wrapped in a keyed control, and inline CSS is merged into one style control per
 * target; duplicates are found by scanning the target's direct children for IResourceRegisterer.
 * Scripts go through System.Web.UI.ScriptManager when its type is loaded, and through the page's
 * ClientScript otherwise. ScriptManager is located and called by reflection, so no compile-time
 * reference to its assembly is needed.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Web.UI;
using System.Web;

namespace CysaRix.SharePoint.Common.Common
{
    public class WebResourceManager
    {
        /// <summary>
        /// Checks both the page header and the control's own children for the resource name before
        /// registering, and always places the link in the header. Because the resource name is the
        /// key, the same resource requested by two controls produces one link.
        /// </summary>
        public static void RegisterCSSResource(Control ctrl, Type type, string resourceName)
        {
            if (!CSSRegisterManager.IsRegistered(ctrl, resourceName))
            {
                string url = ctrl.Page.ClientScript.GetWebResourceUrl(type, resourceName);
                CSSRegisterManager.RegisterCSS(ctrl, resourceName, url, false);
            }
        }

        /// <summary>
        /// Checks only the chosen target. With duringRendering true that target is ctrl's own
        /// Controls, so a link already in the header is not seen and a second one is added here.
        /// </summary>
        public static void RegisterCSSResource(Control ctrl, Type type, string resourceName, bool duringRendering)
        {
            if (!CSSRegisterManager.IsRegistered(ctrl, resourceName, duringRendering))
            {
                string url = ctrl.Page.ClientScript.GetWebResourceUrl(type, resourceName);
                CSSRegisterManager.RegisterCSS(ctrl, resourceName, url, duringRendering);
            }
        }

        /// <summary>
        /// The URL serves as both the key and the href.
        /// </summary>
        public static void RegisterCSS(Control ctrl, string url)
        {
            if (!CSSRegisterManager.IsRegistered(ctrl, url))
            {
                CSSRegisterManager.RegisterCSS(ctrl, url, url, false);
            }
        }

        public static void RegisterCSS(Control ctrl, string url, bool duringRendering)
        {
            if (!CSSRegisterManager.IsRegistered(ctrl, url, duringRendering))
            {
                CSSRegisterManager.RegisterCSS(ctrl, url, url, duringRendering);
            }
        }

        public static void RegisterCSSString(Control ctrl, string key, string css, bool duringRendering)
        {
            if (!CSSRegisterManager.IsRegistered(ctrl, key, duringRendering))
            {
                CSSRegisterManager.RegisterCSSString(ctrl, key, css, duringRendering);
            }
        }

        /// <summary>
        /// The CSS text itself is the key, so identical text is merged into the header style only
        /// once; keys are compared without regard to case.
        /// </summary>
        public static void RegisterCSSString(Control ctrl, string css)
        {
            RegisterCSSString(ctrl, css, css, false);
        }

        /// <summary>
        /// The ScriptManager path returns true either when the resource was already recorded on the
        /// page or when ScriptManager accepted it. Only otherwise does registration fall back to
        /// ClientScript.
        /// </summary>
        public static void RegisterScriptResource(Control ctrl, Type type, string resourceName)
        {
            if (!RegisterResourceInAtlasScriptManager(ctrl, resourceName, type))
            {
                ctrl.Page.ClientScript.RegisterClientScriptResource(type, resourceName);
            }
        }

        /// <summary>
        /// The key is ClientID plus "_construction", so each control instance has one
        /// construction-script key per request.
        /// </summary>
        public static void RegisterControlConstructionCode(Control ctrl, Type type, string code)
        {
            RegisterStartupScript(ctrl, type, ctrl.ClientID + "_construction", code);
        }

        /// <summary>
        /// ScriptManager is used only during an asynchronous postback. On other requests the script
        /// goes through ClientScript, which wraps it in script tags because the last argument is
        /// true.
        /// </summary>
        public static void RegisterStartupScript(Control ctrl, Type type, string key, string code)
        {
            if (!RegisterStartupScriptInAtlasScriptManager(ctrl, key, code, type))
            {
                ctrl.Page.ClientScript.RegisterStartupScript(type, key, code, true);
            }
        }

        /// <summary>
        /// Each flag is tested on its own, so flags combine. For example, JQuery | Util (1 | 4 = 5)
        /// registers the jQuery and util scripts and skips the other two. Debug is not tested here
        /// and registers nothing.
        /// </summary>
        public static void RegisterCommonScriptResource(Control ctrl, EResourceScript eResourceBitMask)
        {
            if ((((int)eResourceBitMask) & (int) EResourceScript.JQuery) != 0)
            {
                RegisterJQueryScriptResource(ctrl);
            }
            if ((((int)eResourceBitMask) & (int)EResourceScript.MoveManager) != 0)
            {
                WebResourceManager.RegisterScriptResource(ctrl, typeof(WebResourceManager), "CysaRix.SharePoint.Common.Controls.Common.Scripts.abmovemgr.js");
            }
            if ((((int)eResourceBitMask) & (int)EResourceScript.Util) != 0)
            {
                WebResourceManager.RegisterScriptResource(ctrl, typeof(WebResourceManager), "CysaRix.SharePoint.Common.Controls.Common.Scripts.util.js");
            }
            if ((((int)eResourceBitMask) & (int)EResourceScript.ControlCallback) != 0)
            {
                WebResourceManager.RegisterScriptResource(ctrl, typeof(WebResourceManager), "CysaRix.SharePoint.Common.Controls.Common.Scripts.controlcallback.js");
            }
        }

        public static void RegisterJQueryScriptResource(Control ctrl)
        {
            WebResourceManager.RegisterScriptResource(ctrl, typeof(WebResourceManager), "CysaRix.SharePoint.Common.Controls.Common.Scripts.jquery-1.3.2.min.js");
        }

        /// <summary>
        /// Returns true only for a postback that a ScriptManager on the page reports as
        /// asynchronous. GetCurrent is invoked by reflection and gives null when the page has no
        /// ScriptManager, which yields false. Any exception from the reflective calls is swallowed
        /// and also yields false.
        /// </summary>
        public static bool IsAjaxAsyncPostBack(System.Web.UI.Page page)
        {
            bool bIsAsyncPostBack = false;

            if (null != page && page.IsPostBack)
            {
                System.Type atlasScriptManagerType = GetAtlasScriptManagerType();
                if (null != atlasScriptManagerType)
                {
                    Type[] paramTypes = { typeof(System.Web.UI.Page) };
                    MethodInfo MethodInf = atlasScriptManagerType.GetMethod("GetCurrent", paramTypes);

                    object[] args = new object[1];
                    args[0] = page;

                    try
                    {
                        object res = MethodInf.Invoke(null, args);

                        if (null != res)
                        {
                            PropertyInfo propInfo = atlasScriptManagerType.GetProperty("IsInAsyncPostBack");

                            object oIsInAsycPostBack = propInfo.GetValue(res, null);

                            bIsAsyncPostBack = (null != oIsInAsycPostBack) && (oIsInAsycPostBack is Boolean) && (bool)oIsInAsycPostBack;
                        }
                    }
                    catch (Exception )
                    {
                    }
                }
            }

            return bIsAsyncPostBack;
        }

        /// <summary>
        /// Bit flags consumed by RegisterCommonScriptResource. UtilityJs is an alias with the same
        /// value as Util.
        /// </summary>
        public enum EResourceScript
        {
            JQuery        = 0x00000001,
            MoveManager   = 0x00000002,
            Util          = 0x00000004,
            ControlCallback = 0x00000008,
            UtilityJs     = Util,
            Debug         = 0x40000000
        }

        /// <summary>
        /// Keeps no list of its own: registered CSS is detected by looking at the target's direct
        /// child controls, so the state lives in the control tree for one request. The target is
        /// either Page.Header, which requires a server-side head element, or the host's Controls.
        /// </summary>
        private static class CSSRegisterManager
        {
            /// <summary>
            /// True if the key is found under either the header or the host.
            /// </summary>
            public static bool IsRegistered(Control host, string key)
            {
                bool bRegistered = IsRegistered(host, key, false) || IsRegistered(host, key, true);
                return bRegistered;
            }

            public static bool IsRegistered(Control host, string key, bool duringRendering)
            {
                bool bRegistered = false;

                // Only direct children are scanned, so CSS registered deeper in the tree or under
                // another control is not found.
                ControlCollection cc = duringRendering ? host.Controls : host.Page.Header.Controls;

                foreach (Control ctrl in cc)
                {
                    IResourceRegisterer isRegisterer = ctrl as IResourceRegisterer;
                    if (null != isRegisterer && isRegisterer.IsRegistered(key))
                    {
                        bRegistered = true;
                        break;
                    }
                }

                return bRegistered;
            }

            public static void RegisterCSSString(Control host, string key, string css, bool duringRendering)
            {
                // All inline CSS for one target goes into a single style control. The loop keeps
                // the last one found among the direct children, a new one is added only when none
                // exists, and the CSS is appended to it.
                Control ctrlHost = duringRendering ? host : host.Page.Header;

                UnionCSSStyleControl ctrlCSSEncoder = null;

                for (int i = 0; i < ctrlHost.Controls.Count; i++)
                {
                    Control ctrl = ctrlHost.Controls[i];

                    if (ctrl is UnionCSSStyleControl)
                    {
                        ctrlCSSEncoder = (UnionCSSStyleControl)ctrl;
                    }
                }

                if (null == ctrlCSSEncoder)
                {
                    ctrlCSSEncoder = new UnionCSSStyleControl();
                    ctrlHost.Controls.Add(ctrlCSSEncoder);
                }

                ctrlCSSEncoder.RegisterCSSString(css, key);
            }

            public static void RegisterCSS(Control host, string key, string url, bool duringRendering)
            {
                HtmlCSSLink htmlLink = new HtmlCSSLink();
                htmlLink.Href = url;

                Register(host, key, htmlLink, duringRendering);
            }

            /// <summary>
            /// The key travels on a ControlWithUniqueKey wrapper, which is what IsRegistered later
            /// finds among the children.
            /// </summary>
            private static void Register(Control host, string key, Control ctrlCSS, bool duringRendering)
            {
                ControlWithUniqueKey ctrlWithUniqueKey = new ControlWithUniqueKey(key);
                ctrlWithUniqueKey.Controls.Add(ctrlCSS);

                if (duringRendering)
                { 
                    host.Controls.Add(ctrlWithUniqueKey);
                    return;  
                }

                host.Page.Header.Controls.Add(ctrlWithUniqueKey);
            } 

            private class UnionCSSStyleControl : HtmlCSSStyle, IResourceRegisterer
            {
                /// <summary>
                /// Compares the key with every key merged so far, ignoring case. A null or empty
                /// key never matches, so CSS registered under such a key is appended on every call.
                /// </summary>
                public bool IsRegistered(string key)
                {
                    bool bRegistered = false;
                    if (null != _uniqueKeys && !string.IsNullOrEmpty(key))
                    {
                        for (int i = 0; i < _uniqueKeys.Count; i++)
                        {
                            if (key.Equals(_uniqueKeys[i], StringComparison.InvariantCultureIgnoreCase))
                            {
                                bRegistered = true;
                                break;
                            }
                        }
                    }
                    return bRegistered;
                }

                public void RegisterCSSString(string css, string key)
                {
                    if (!IsRegistered(key))
                    {
                        // CSS is appended, so rules appear in the order they were registered.
                        InnerText += css;

                        if (null == _uniqueKeys)
                        {
                            _uniqueKeys = new List<string>();
                        }

                        _uniqueKeys.Add(key);
                    }
                }

                List<string> _uniqueKeys;
            }

            private class ControlWithUniqueKey : Control, IResourceRegisterer
            {
                public ControlWithUniqueKey(string sKey)
                {
                    _uniqueKey = sKey;
                }

                /// <summary>
                /// Writes only the children, so the wrapper adds no markup of its own around the
                /// link.
                /// </summary>
                protected override void Render(HtmlTextWriter writer)
                {
                    RenderChildren(writer);
                }

                public bool IsRegistered(string key)
                {
                    // Uses an ordinal, case-sensitive comparison, unlike the merged style control.
                    bool bRegistered = !string.IsNullOrEmpty(key) && key.Equals(_uniqueKey);
                    return bRegistered;
                }

                string _uniqueKey = "";
            }

            /// <summary>
            /// Lets IsRegistered recognise both wrapper kinds without knowing their concrete types.
            /// </summary>
            interface IResourceRegisterer
            {
                bool IsRegistered(string key);
            }
        }

        /// <summary>
        /// Calls the static ScriptManager.RegisterStartupScript(Control, Type, string, string,
        /// bool) by reflection, passing true so script tags are added. Returns false when
        /// ScriptManager is not loaded, the request is not an async postback, the overload is
        /// missing or the call throws; the caller then uses ClientScript instead.
        /// </summary>
        private static bool RegisterStartupScriptInAtlasScriptManager(Control ctrlHost, string sKey, string sHTML, Type type)
        {
            bool bResult = false;
            System.Type atlasScriptManagerType = GetAtlasScriptManagerType();
            if ((null != atlasScriptManagerType) && IsAjaxAsyncPostBack(ctrlHost.Page))
            {
                Type[] paramTypes = { typeof(Control), typeof(Type), typeof(string), typeof(string), typeof(bool) };
                MethodInfo MethodInf = atlasScriptManagerType.GetMethod("RegisterStartupScript", paramTypes);
                if (null != MethodInf)
                {
                    object[] args = new object[5];
                    args[0] = ctrlHost;
                    args[1] = type;
                    args[2] = sKey;
                    args[3] = sHTML;
                    args[4] = true;

                    try
                    {
                        MethodInf.Invoke(null, args);
                        bResult = true;
                    }
                    catch (Exception )
                    {
                    }
                }
            }

            return bResult;
        }

        private static bool RegisterResourceInAtlasScriptManager(Control ctrlHost, string sResourcePath, Type type)
        {
            // The resource path doubles as a client script block key on the page. Once
            // ScriptManager has taken a resource, an empty block is stored under that key, so the
            // next call for the same resource returns true here and registers nothing again.
            bool bIsRegistered = ctrlHost.Page.IsClientScriptBlockRegistered(sResourcePath);

            if (!bIsRegistered)
            {
                // ScriptManager is used whenever its type is loaded, on full and asynchronous
                // requests alike. When it is not loaded, the false result sends the caller to
                // ClientScript.
                System.Type atlasScriptManagerType = GetAtlasScriptManagerType();

                if (null != atlasScriptManagerType)
                {
                    Type[] paramTypes = { typeof(Control), typeof(Type), typeof(string) };
                    MethodInfo MethodInf = atlasScriptManagerType.GetMethod("RegisterClientScriptResource", paramTypes);
                    if (null != MethodInf)
                    {
                        object[] args = new object[3];
                        args[0] = ctrlHost;
                        args[1] = type;
                        args[2] = sResourcePath;

                        try
                        {
                            MethodInf.Invoke(null, args);

                            //to make is registered in the page
                            ctrlHost.Page.RegisterClientScriptBlock(sResourcePath, "");
                            bIsRegistered = true;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            return bIsRegistered;

        }

        private static Type GetAtlasScriptManagerType()
        {
            System.Type t = GetTypeByTypeName("System.Web.UI.ScriptManager");
            return t;
        }

        /// <summary>
        /// Searches every assembly loaded in the AppDomain and returns the first match. It returns
        /// null when no loaded assembly defines the type, so the result depends on whether that
        /// assembly has been loaded yet.
        /// </summary>
        private static System.Type GetTypeByTypeName(string sTypeName)
        {
            System.Type result = null;

            System.Reflection.Assembly[] assemblies = System.AppDomain.CurrentDomain.GetAssemblies();

            foreach (System.Reflection.Assembly assembly in assemblies)
            {
                result = assembly.GetType(sTypeName);
                if (null != result)
                {
                    break;
                }
            }

            return result;
        }
    }
}
