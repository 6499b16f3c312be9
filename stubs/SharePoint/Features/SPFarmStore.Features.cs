// Stand-in only: writes and reads the installed and active features, the timer jobs, and each
// web's web part pages (provisioned in SharePoint by features' modules) in the farm's data file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Microsoft.SharePoint.WebPartPages;

namespace Microsoft.SharePoint.Administration
{
    internal static partial class SPFarmStore
    {
        /// <summary>Jobs whose class did not load on this start; written back unchanged.</summary>
        private static readonly List<XElement> s_unloadedJobs = new List<XElement>();

        static partial void SaveFarmFeaturesAndJobs(SPFarm farm, XElement root)
        {
            XElement node = new XElement("FeaturesAndJobs");
            foreach (Guid id in farm._installedFeatures)
            {
                node.Add(new XElement("Installed", new XAttribute("Id", id)));
            }
            node.Add(SaveFeatures("FarmFeatures", farm._farmFeatures));
            foreach (SPService service in farm.Services)
            {
                SPWebService webService = service as SPWebService;
                foreach (SPWebApplication app in webService == null ? new SPWebApplication[0] : (IEnumerable<SPWebApplication>)webService.WebApplications)
                {
                    node.Add(SaveFeatures("WebApplicationFeatures", app._features, new XAttribute("WebApplication", app.Id)));
                }
            }
            foreach (SPJobDefinition job in farm._jobs)
            {
                SPWebApplication app = job.Parent as SPWebApplication;
                node.Add(new XElement("Job",
                    new XAttribute("Type", job.GetType().AssemblyQualifiedName),
                    new XAttribute("Id", job.Id),
                    new XAttribute("Name", job.Name ?? string.Empty),
                    new XAttribute("Title", job.Title ?? string.Empty),
                    new XAttribute("Parent", app != null ? "WebApplication:" + app.Id : "Service:" + job.Parent.Name),
                    new XAttribute("LockType", job.LockType),
                    new XAttribute("Schedule", job.Schedule == null ? string.Empty : job.Schedule.ToString()),
                    new XAttribute("Disabled", job.IsDisabled),
                    new XAttribute("Registered", job._registered.Ticks),
                    new XAttribute("LastRun", job.LastRunTime.Ticks)));
            }
            node.Add(s_unloadedJobs);
            root.Add(node);
        }

        static partial void LoadFarmFeaturesAndJobs(SPFarm farm, XElement root)
        {
            XElement node = root.Element("FeaturesAndJobs");
            s_unloadedJobs.Clear();
            if (node == null)
            {
                return;
            }
            foreach (XElement installed in node.Elements("Installed"))
            {
                farm._installedFeatures.Add(new Guid((string)installed.Attribute("Id")));
            }
            LoadFeatures(node.Element("FarmFeatures"), farm, farm._farmFeatures);
            foreach (XElement appNode in node.Elements("WebApplicationFeatures"))
            {
                SPWebApplication app = FindWebApplication(farm, new Guid((string)appNode.Attribute("WebApplication")));
                if (app != null)
                {
                    LoadFeatures(appNode, app, app._features);
                }
            }
            foreach (XElement jobNode in node.Elements("Job"))
            {
                SPJobDefinition job;
                try
                {
                    job = (SPJobDefinition)Activator.CreateInstance(SPTypeResolver.Resolve((string)jobNode.Attribute("Type")), true);
                }
                catch (Exception)
                {
                    s_unloadedJobs.Add(jobNode);
                    continue;
                }
                string parent = (string)jobNode.Attribute("Parent");
                job.Parent = parent.StartsWith("WebApplication:", StringComparison.Ordinal)
                    ? (SPPersistedObject)FindWebApplication(farm, new Guid(parent.Substring("WebApplication:".Length)))
                    : farm.Services.GetValue<SPService>(parent.Substring("Service:".Length));
                job.Id = new Guid((string)jobNode.Attribute("Id"));
                job.Name = (string)jobNode.Attribute("Name");
                job.Title = (string)jobNode.Attribute("Title");
                job.LockType = (SPJobLockType)Enum.Parse(typeof(SPJobLockType), (string)jobNode.Attribute("LockType"));
                string schedule = (string)jobNode.Attribute("Schedule");
                job.Schedule = string.IsNullOrEmpty(schedule) ? null : SPSchedule.FromString(schedule);
                job.IsDisabled = (bool)jobNode.Attribute("Disabled");
                job._registered = new DateTime((long)jobNode.Attribute("Registered"));
                job.LastRunTime = new DateTime((long)jobNode.Attribute("LastRun"));
                farm._jobs.Add(job);
            }
        }

        static partial void SaveWebFeatures(SPWeb web, XElement node)
        {
            node.Add(SaveFeatures("WebFeatures", web._webFeatures));
            if (web.IsRootWeb)
            {
                node.Add(SaveFeatures("SiteFeatures", web._siteFeatures));
            }
            XElement pages = new XElement("WebPartPages");
            foreach (SPWebPartPageData page in web._webPartPages)
            {
                XElement pageNode = new XElement("Page", new XAttribute("Url", page.Url), new XAttribute("Title", page.Title ?? string.Empty));
                foreach (SPWebPartData part in page.Parts)
                {
                    XElement partNode = new XElement("WebPart",
                        new XAttribute("Id", part.Id),
                        new XAttribute("Type", part.TypeName),
                        new XAttribute("Zone", part.ZoneId),
                        new XAttribute("Index", part.ZoneIndex));
                    foreach (KeyValuePair<string, string> property in part.Properties)
                    {
                        partNode.Add(new XElement("Property", new XAttribute("Name", property.Key), property.Value));
                    }
                    pageNode.Add(partNode);
                }
                pages.Add(pageNode);
            }
            node.Add(pages);
        }

        static partial void LoadWebFeatures(SPWeb web, XElement node)
        {
            LoadFeatures(node.Element("WebFeatures"), web, web._webFeatures);
            LoadFeatures(node.Element("SiteFeatures"), web.Site, web._siteFeatures);
            XElement pages = node.Element("WebPartPages");
            if (pages == null)
            {
                return;
            }
            foreach (XElement pageNode in pages.Elements("Page"))
            {
                SPWebPartPageData page = new SPWebPartPageData { Url = (string)pageNode.Attribute("Url"), Title = (string)pageNode.Attribute("Title") };
                foreach (XElement partNode in pageNode.Elements("WebPart"))
                {
                    SPWebPartData part = new SPWebPartData
                    {
                        Id = (string)partNode.Attribute("Id"),
                        TypeName = (string)partNode.Attribute("Type"),
                        ZoneId = (string)partNode.Attribute("Zone"),
                        ZoneIndex = (int)partNode.Attribute("Index")
                    };
                    foreach (XElement property in partNode.Elements("Property"))
                    {
                        part.Properties[(string)property.Attribute("Name")] = property.Value;
                    }
                    page.Parts.Add(part);
                }
                web._webPartPages.Add(page);
            }
        }

        private static XElement SaveFeatures(string name, List<SPFeature> features, params object[] attributes)
        {
            XElement node = new XElement(name, attributes);
            foreach (SPFeature feature in features)
            {
                node.Add(new XElement("Feature", new XAttribute("Id", feature.DefinitionId), new XAttribute("Activated", feature.TimeActivated.Ticks)));
            }
            return node;
        }

        /// <summary>Reads the active features whose definitions are still installed.</summary>
        private static void LoadFeatures(XElement node, object parent, List<SPFeature> features)
        {
            if (node == null)
            {
                return;
            }
            foreach (XElement featureNode in node.Elements("Feature"))
            {
                SPFeatureDefinition definition = SPFarm.Local.FeatureDefinitions[new Guid((string)featureNode.Attribute("Id"))];
                // An activation whose definition is no longer installed is dropped here and is
                // gone after the next save. SharePoint keeps such an activation, and its
                // Definition is then null.
                if (definition != null)
                {
                    features.Add(new SPFeature(definition, parent, new DateTime((long)featureNode.Attribute("Activated"))));
                }
            }
        }

        private static SPWebApplication FindWebApplication(SPFarm farm, Guid id)
        {
            foreach (SPService service in farm.Services)
            {
                SPWebService webService = service as SPWebService;
                SPWebApplication app = webService == null ? null : webService.WebApplications[id];
                if (app != null)
                {
                    return app;
                }
            }
            return null;
        }
    }
}
