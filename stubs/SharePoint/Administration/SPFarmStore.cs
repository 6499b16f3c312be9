// Stand-in only: writes the whole farm to its XML data file and reads it back.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    internal static partial class SPFarmStore
    {
        /// <summary>
        /// SharePoint keeps this state in its configuration and content databases. Here the whole
        /// farm is rewritten into one XML file on every save: it is first written to a .tmp file,
        /// which then replaces the old file.
        /// </summary>
        internal static void Save(SPFarm farm, string file)
        {
            XElement root = new XElement("Farm", new XAttribute("Id", farm.Id), SaveProperties(farm.Properties));
            XElement solutions = new XElement("Solutions");
            foreach (SPSolution solution in farm.Solutions)
            {
                solutions.Add(new XElement("Solution",
                    new XAttribute("Id", solution.SolutionId),
                    new XAttribute("Name", solution.Name ?? string.Empty),
                    new XAttribute("Deployed", solution.Deployed),
                    new XAttribute("LastOperationEndTime", solution.LastOperationEndTime.Ticks)));
            }
            root.Add(solutions);
            foreach (SPService service in farm.Services)
            {
                SPWebService webService = service as SPWebService;
                if (webService == null)
                {
                    continue;
                }
                XElement serviceNode = new XElement("WebService", new XAttribute("Name", webService.Name ?? string.Empty));
                foreach (SPWebApplication app in webService.WebApplications)
                {
                    XElement appNode = new XElement("WebApplication",
                        new XAttribute("Id", app.Id),
                        new XAttribute("Name", app.Name ?? string.Empty),
                        new XAttribute("Url", app.Url),
                        SaveProperties(app.Properties));
                    foreach (SPSite.State site in app.Sites.States)
                    {
                        XElement siteNode = new XElement("Site", new XAttribute("Id", site.Id), new XAttribute("Url", site.ServerRelativeUrl));
                        foreach (SPWeb web in site.Webs)
                        {
                            siteNode.Add(SaveWeb(web));
                        }
                        appNode.Add(siteNode);
                    }
                    serviceNode.Add(appNode);
                }
                root.Add(serviceNode);
            }
            SaveFarmFeaturesAndJobs(farm, root);
            string temp = file + ".tmp";
            string dir = Path.GetDirectoryName(Path.GetFullPath(file));
            Directory.CreateDirectory(dir);
            new XDocument(root).Save(temp);
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            File.Move(temp, file);
        }

        internal static void Load(SPFarm farm, string file)
        {
            XElement root = XDocument.Load(file).Root;
            farm.Id = new Guid((string)root.Attribute("Id"));
            LoadProperties(root, farm.Properties);
            foreach (XElement node in root.Element("Solutions").Elements("Solution"))
            {
                SPSolution solution = new SPSolution(new Guid((string)node.Attribute("Id")), (string)node.Attribute("Name"));
                solution.Deployed = (bool)node.Attribute("Deployed");
                solution.LastOperationEndTime = new DateTime((long)node.Attribute("LastOperationEndTime"));
                farm.Solutions.Load(solution);
            }
            foreach (XElement serviceNode in root.Elements("WebService"))
            {
                SPWebService service = farm.Services.GetValue<SPWebService>((string)serviceNode.Attribute("Name"));
                foreach (XElement appNode in serviceNode.Elements("WebApplication"))
                {
                    SPWebApplication app = service.WebApplications.Add((string)appNode.Attribute("Name"), new Uri((string)appNode.Attribute("Url")), new Guid((string)appNode.Attribute("Id")));
                    LoadProperties(appNode, app.Properties);
                    foreach (XElement siteNode in appNode.Elements("Site"))
                    {
                        SPSite.State site = app.Sites.Create(new Guid((string)siteNode.Attribute("Id")), (string)siteNode.Attribute("Url"));
                        foreach (XElement webNode in siteNode.Elements("Web"))
                        {
                            string parentId = (string)webNode.Attribute("ParentId");
                            SPWeb parent = parentId == null ? null : site.Webs.Find(w => w.ID == new Guid(parentId));
                            SPWeb web = new SPWeb(site, parent, new Guid((string)webNode.Attribute("Id")), (string)webNode.Attribute("Url"));
                            site.Webs.Add(web);
                            LoadWeb(web, webNode);
                        }
                    }
                }
            }
            LoadFarmFeaturesAndJobs(farm, root);
        }

        private static XElement SaveWeb(SPWeb web)
        {
            XElement node = new XElement("Web",
                new XAttribute("Id", web.ID),
                new XAttribute("Url", web.ServerRelativeUrl),
                new XAttribute("Title", web.Title ?? string.Empty),
                new XAttribute("Description", web.Description ?? string.Empty),
                SaveProperties(web.AllProperties));
            if (web.ParentWeb != null)
            {
                node.Add(new XAttribute("ParentId", web.ParentWeb.ID));
            }
            SaveWebSecurity(web, node);
            SaveWebFeatures(web, node);
            SaveWebLists(web, node);
            return node;
        }

        // The farm's and web applications' features and the timer jobs, in their own file.
        static partial void SaveFarmFeaturesAndJobs(SPFarm farm, XElement root);

        static partial void LoadFarmFeaturesAndJobs(SPFarm farm, XElement root);

        // Each area of the object model writes and reads what a web holds of it, in its own file.
        static partial void SaveWebSecurity(SPWeb web, XElement node);

        static partial void LoadWebSecurity(SPWeb web, XElement node);

        static partial void SaveWebFeatures(SPWeb web, XElement node);

        static partial void LoadWebFeatures(SPWeb web, XElement node);

        static partial void SaveWebLists(SPWeb web, XElement node);

        static partial void LoadWebLists(SPWeb web, XElement node);

        private static void LoadWeb(SPWeb web, XElement node)
        {
            web.Title = (string)node.Attribute("Title");
            web.Description = (string)node.Attribute("Description");
            LoadProperties(node, web.AllProperties);
            LoadWebSecurity(web, node);
            LoadWebFeatures(web, node);
            LoadWebLists(web, node);
        }

        internal static XElement SaveProperties(IDictionary properties)
        {
            XElement node = new XElement("Properties");
            foreach (DictionaryEntry entry in properties)
            {
                if (entry.Value == null)
                {
                    continue;
                }
                node.Add(new XElement("Property",
                    new XAttribute("Name", entry.Key.ToString()),
                    new XAttribute("Type", entry.Value.GetType().FullName),
                    Convert.ToString(entry.Value, CultureInfo.InvariantCulture)));
            }
            return node;
        }

        internal static void LoadProperties(XElement parent, IDictionary properties)
        {
            XElement node = parent.Element("Properties");
            if (node == null)
            {
                return;
            }
            foreach (XElement property in node.Elements("Property"))
            {
                Type type = Type.GetType((string)property.Attribute("Type")) ?? typeof(string);
                object value = type == typeof(Guid)
                    ? (object)new Guid(property.Value)
                    : Convert.ChangeType(property.Value, type, CultureInfo.InvariantCulture);
                properties[(string)property.Attribute("Name")] = value;
            }
        }
    }
}
