/*
 * Rebuilds the XML result of a SharePoint GetListAndView SOAP call so that two optional types,
 * loaded by reflection, can adjust the list and view schema XML. Invoke finds the list through the
 * context web and then finds the view. Only when both are found does it re-read baseResult, take
 * its first two child elements as list and view XML, pass them through ConfigureListXml and wrap
 * them in a new ListAndView element. The list, view and both XML strings are kept on the instance,
 * which is how the reflected methods receive them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.SoapServer;
using Microsoft.SharePoint.SoapServer.SoapXml;
using System.Xml;
using System.Xml.XPath;
using System.Web;
using System.IO;

namespace CysaRix.SharePoint.Common.SOAP
{
    public class SoapLists
    {
        #region Nested type: MethodGetListAndViewExecutor

        public class MethodGetListAndViewExecutor
        {
            /// <summary>
            /// Only the context is set up front; Invoke fills _list and _view, and List and View
            /// expose them to the reflected ConfigureListXml calls.
            /// </summary>
            private readonly HttpContext _context = null;
            private SPList _list = null;
            private SPView _view = null;

            public MethodGetListAndViewExecutor(HttpContext context)
            {
                _context = context;
            }

            public SoapXmlElement Invoke(SoapXmlElement baseResult, string listName, string viewName)
            {
                // If the list or the view cannot be found, baseResult is returned unchanged.
                SoapXmlElement result = baseResult;

                this._list = GetList(listName);
                if (this._list != null)
                {
                    this._view = GetView(this._list, viewName);
                    if (this._view != null)
                    {
                        //Original listorview.ashx "GetListAndView" implementation and format of the output is preserved.

                        //Grab list XML
                        using (StringReader stringReader = new StringReader(result.OuterXml))
                        {
                            using (XmlTextReader doc = new XmlTextReader(stringReader))
                            {
                                //move to Method element
                                doc.Read();
                                //move to Result element
                                doc.MoveToElement();
                                doc.Read();
                                StringBuilder stringBuilder = new StringBuilder();
                                using (StringWriter stringWriter = new StringWriter(stringBuilder))
                                {
                                    using (XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter))
                                    {
                                        // Write List and View XMLs
                                        xmlWriter.WriteStartElement("ListAndView");
                                        // ReadOuterXml returns the current element's markup and
                                        // moves to the next sibling, so the first call gives the
                                        // list element and the second the element after it.
                                        // baseResult must hold the two in that order.
                                        this.ListXml = doc.ReadOuterXml();
                                        this.ViewXml = doc.ReadOuterXml();
                                        // Must run after both strings are read and before they are
                                        // written, because it may replace either one.
                                        ConfigureListXml();
                                        // WriteRaw inserts the strings without escaping, so they
                                        // must already be well-formed XML.
                                        xmlWriter.WriteRaw(this.ListXml);
                                        xmlWriter.WriteRaw(this.ViewXml);
                                        xmlWriter.WriteEndElement();
                                    }
                                }

                                result = new SoapXmlElement(stringBuilder.ToString());
                            }
                        }
                    }
                }

                return result;
            }

            public string ListXml { get; set; }

            public string ViewXml { get; set; }

            public SPWeb Web
            {
                get
                {
                    SPWeb web = SPControl.GetContextWeb(this._context);
                    return web;
                }
            }

            public SPList List
            {
                get { return this._list; }
            }

            public SPView View
            {
                get { return this._view; }
            }

            private void ConfigureListXml()
            {
                // The two types run in this order, and the second sees ListXml and ViewXml as the
                // first left them.
                ExecuteConfigureListXml("CysaRix.ColumnDataAdapter.Lists, CysaRix.ColumnDataAdapter, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null");
                ExecuteConfigureListXml("CysaRix.ColumnPermissions.Lists, CysaRix.ColumnPermissions, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"); 
            }

            private void ExecuteConfigureListXml(string typeName)
            {
                // Type.GetType returns null when the named type cannot be found, so a missing
                // assembly skips this step.
                Type type = Type.GetType(typeName);
                if (null != type)
                {
                    MethodInfo method = type.GetMethod("ConfigureListXml");
                    if (null != method)
                    {
                        object[] paramz = new object[] { this.List, this.View, this.ListXml, this.ViewXml };
                        // The method is called as a static method with the list, the view and the
                        // two XML strings. Values it writes back to its by-reference parameters
                        // land in paramz and are copied out next.
                        method.Invoke(null, paramz);
                        this.ListXml = (string)paramz[2];
                        this.ViewXml = (string)paramz[3];
                    }
                }
            }

            private SPList GetList(string listName)
            {
                SPList list = null;
                SPWeb web = this.Web;
                // "UserInfo" selects the site's user information list. Any other name is tried
                // first as a list GUID and, when that throws, as a key to the Lists indexer; if
                // both fail, the result is null.
                if (listName != "UserInfo")
                {
                    try
                    {
                        // GUID
                        list = web.Lists.GetList(new Guid(listName), true, false);
                    }
                    catch
                    {
                        try
                        {
                            // Title/Url
                            web.Lists.IncludeRootFolder = true;
                            list = web.Lists[listName];
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    list = web.SiteUserInfoList;
                }
                return list;
            }

            private SPView GetView(SPList list, string strViewID)
            {
                SPView view = null;
                if (list != null)
                {
                    try
                    {
                        SPViewCollection views = list.Views;
                        // An empty view ID means the list's default view; a malformed or unknown
                        // ID is caught and gives null.
                        if (!String.IsNullOrEmpty(strViewID))
                        {
                            view = views[new Guid(strViewID)];
                        }
                        else
                        {
                            view = list.DefaultView;
                        }
                    }
                    catch { }
                }
                return view;
            }
        }

        #endregion

    }
}
