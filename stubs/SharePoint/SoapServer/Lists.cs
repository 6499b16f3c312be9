// Stand-in for SharePoint's list web service (Lists.asmx): GetListAndView, which describes a list
// (its schema with fields) and one of its views (the default one when no view is named).
using System;
using System.Web;
using System.Web.Services;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Microsoft.SharePoint.SoapServer.SoapXml;

namespace Microsoft.SharePoint.SoapServer
{
    [WebService(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class Lists : WebService
    {
        public SoapXmlElement GetListAndView(string listName, string viewName)
        {
            SPWeb web = SPContext.Current.Web;
            SPList list;
            Guid listId;
            if (Guid.TryParse(listName, out listId))
            {
                list = web.Lists[listId];
            }
            else
            {
                list = web.Lists.TryGetList(listName) ?? web.GetList(listName);
            }
            Guid viewId;
            SPView view = !string.IsNullOrEmpty(viewName) && Guid.TryParse(viewName, out viewId) ? list.Views[viewId] : list.DefaultView;
            return new SoapXmlElement("<ListAndView>" + list.SchemaXml + (view == null ? string.Empty : view.SchemaXml) + "</ListAndView>");
        }
    }

    /// <summary>
    /// Stand-in only: the class /_vti_bin/lists.asmx names. Mono's web service handler, given a
    /// derived service (002's Lists) whose GetListAndView hides a base web method, calls the base
    /// one; so the web method of the plain service is declared here, beside the base class.
    /// </summary>
    [WebService(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public sealed class ListsService : Lists
    {
        [WebMethod]
        public new SoapXmlElement GetListAndView(string listName, string viewName)
        {
            return base.GetListAndView(listName, viewName);
        }
    }
}

namespace Microsoft.SharePoint.SoapServer.SoapXml
{
    /// <summary>An XML element a web method returns as it is.</summary>
    public class SoapXmlElement : IXmlSerializable
    {
        public SoapXmlElement()
        {
        }

        public SoapXmlElement(string xml)
        {
            OuterXml = xml;
        }

        public string OuterXml { get; private set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            OuterXml = reader.ReadInnerXml();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteRaw(OuterXml);
        }
    }
}
