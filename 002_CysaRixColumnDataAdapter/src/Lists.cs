/*
 * Replaces the SharePoint lists web service so list schema XML can be adjusted for columns whose
 * type carries the solution's prefix. GetListAndView takes the base result and passes it through
 * an executor. ConfigureListXml rewrites the list XML only when the license has not expired and
 * the feature is active. FixListXml walks the visible fields, and ConfigureFieldSchemaXML uses
 * reflection to find a per-field-type object whose ConfigureSchemaXml method edits the matching
 * Field node in place.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.SoapServer;
using Microsoft.SharePoint.SoapServer.SoapXml;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Security;
using CysaRix.SharePoint.Common;
using CysaRix.SharePoint.Common.SOAP;
namespace CysaRix.ColumnDataAdapter
{
    /// <summary>
    /// The namespace matches the standard lists service, so existing SOAP clients bind to this
    /// class unchanged.
    /// </summary>
    [System.Web.Services.WebService(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    [System.Web.Services.WebServiceBinding(ConformsTo = System.Web.Services.WsiProfiles.BasicProfile1_1)]
    public class Lists : Microsoft.SharePoint.SoapServer.Lists
    {
        [WebMethod]
        public SoapXmlElement GetListAndView(string listName, string viewName)
        {
            // The base service builds the response first; the executor then receives it along with
            // the request context and returns the element that is sent back.
            SoapXmlElement list = base.GetListAndView(listName, viewName);
            var executor = new SoapLists.MethodGetListAndViewExecutor(Context);
            list = executor.Invoke(list, listName, viewName);

            return list;
        }

        public static void ConfigureListXml(SPList list, SPView view, ref string listXml, ref string viewXml)
        {
            // Both checks must pass; otherwise listXml goes back to the caller untouched, and
            // viewXml is never changed here.
            if (!LicenseProvider.IsLicenseExpired() &&
                ColumnDataAdapter.Features.ColumnDataAdapter.ColumnDataAdapterEventReceiver.IsColumnDAtaAdapterFeatureActivated(list.ParentWeb.Site))
            {
                listXml = FixListXml(listXml, list);
            }
        }

        private static string FixListXml(string listXml, SPList list)
        {
            System.Xml.XmlDocument listXmlDoc = new System.Xml.XmlDocument();
            listXmlDoc.LoadXml(listXml);

            // Field nodes are looked up under the first Fields element found anywhere in the
            // document.
            var fieldsNode = listXmlDoc.SelectSingleNode("//Fields");

            bool xmlChanged = false;
            foreach (SPField field in list.Fields)
            {
                if (!field.Hidden)
                {
                    // Matches by internal name, e.g. a field named Owner is looked up as
                    // Field[@Name="Owner"].
                    var fieldNode = fieldsNode.SelectSingleNode(string.Format("Field[@Name=\"{0}\"]", field.InternalName));

                    if (fieldNode != null)
                    {
                        var fieldTypeAttrValue = XMLUtility.GetNodeAttribute(fieldNode, "Type");

                        // The prefix test runs first, so reflection is only attempted for the
                        // solution's own column types.
                        if (IsCysaRixColumn(fieldTypeAttrValue) && ConfigureFieldSchemaXML(field, fieldNode))
                        {
                            xmlChanged = true;
                        }
                    }
                }
            }

            // Serializing again only when something changed means the caller's original string
            // comes back as is otherwise.
            if (xmlChanged)
            {
                listXml = listXmlDoc.OuterXml;
            }

            return listXml;
        }

        private static bool ConfigureFieldSchemaXML(SPField field, System.Xml.XmlNode exNode)
        {
            bool result = false;
            Type soapServerType = field.GetType();
            System.Reflection.Assembly assembly = soapServerType.Assembly;
            // Derives a companion type by naming convention, e.g. "CysaRix.X.UserField" becomes
            // "CysaRix.X.UserSiteAction"; every "Field" in the full name is replaced, namespace
            // included.
            string siteActionTypeFullName = soapServerType.FullName.Replace("Field", "SiteAction");

            Type siteActionType = assembly.GetType(siteActionTypeFullName);
            if (null != siteActionType)
            {
                // Only a public parameterless instance constructor is accepted; without one the
                // field node is left as it is.
                var siteActionConstructor = siteActionType.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null, new Type[0], null);
                if (null != siteActionConstructor)
                {
                    object siteAction = siteActionConstructor.Invoke(new object[0]);

                    if (null != siteAction)
                    {
                        var databaseImplProperty = siteActionType.GetProperty("DatabaseImpl");
                        if (null != databaseImplProperty)
                        {
                            object databaseImpl = databaseImplProperty.GetValue(siteAction, null);

                            if (null != databaseImpl)
                            {
                                var methodInfo = databaseImpl.GetType().GetMethod("ConfigureSchemaXml");
                                if (null != methodInfo)
                                {
                                    // The Field node belongs to the shared document, so any edits
                                    // the method makes show up when FixListXml reads OuterXml.
                                    object retval = methodInfo.Invoke(databaseImpl, new object[] { field, exNode });
                                    // Only a boolean true counts as a change; null, false or any
                                    // other return type leaves the result false.
                                    if (null != retval && retval is bool && ((bool)retval))
                                    {
                                        result = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        private static bool IsCysaRixColumn(string fieldType)
        {
            // Only columns whose Type starts with "CysaRix." (any casing) are handled; null or
            // empty types are skipped.
            bool result = !string.IsNullOrEmpty(fieldType) && fieldType.StartsWith("CysaRix.", StringComparison.InvariantCultureIgnoreCase);
            return result;
        }
    }
}
