// Stand-in for SharePoint's configuration wizard, for deploying the suite's solutions, and for the
// maker's setup program. On the first start against an empty farm data file it creates the
// content web application and Central Administration (on 127.0.0.1 and the two ports of the
// settings), the root site collection with one subweb, and its groups with the users file's users
// in their roles. On every start it then deploys the solutions of the solutions data file that the
// farm does not have yet (their deployment time is recorded and kept), registers their products
// through 001's LicenseProvider as the setup program does, installs the feature folders and
// activates the newly installed features; a later start leaves all earlier ones as they are, but
// activates the web application's active features again (see ReactivateWebApplicationFeatures).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web;
using System.Xml.Linq;
using CysaRix.License;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace CysaRix.Host.Setup
{
    internal static class FarmSetup
    {
        internal static string[] Start(HostSettings settings, bool siteAssembled)
        {
            SPFarm farm = SPFarm.Local;
            SPWebApplication.SiteFolder = HttpRuntime.AppDomainAppPath;
            string fieldTypes = Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", "TEMPLATE", "XML");
            if (Directory.Exists(fieldTypes))
            {
                SPFieldTypeDefinitionCollection.LoadDirectory(fieldTypes);
            }
            if (farm.IsNew)
            {
                SPWebService.ContentService.WebApplications.Add("SharePoint - " + settings.ContentPort, new Uri("http://127.0.0.1:" + settings.ContentPort + "/"));
                SPWebService.AdministrationService.WebApplications.Add("SharePoint Central Administration v4", new Uri("http://127.0.0.1:" + settings.AdminPort + "/"));
                SPAdministrationWebApplication.Local.UpdateMailSettings("127.0.0.1", "sharepoint@" + SPDirectory.DnsName, "sharepoint@" + SPDirectory.DnsName, 65001);
                CreateSites();
            }
            SPWebApplication content = First(SPWebService.ContentService);
            SPWebApplication admin = First(SPWebService.AdministrationService);
            HttpContext previous = HttpContext.Current;
            HttpContext.Current = new HttpContext(new HttpRequest(string.Empty, content.Url.ToString(), string.Empty), new HttpResponse(TextWriter.Null));
            try
            {
                SPSecurity.RunWithElevatedPrivileges(() =>
                {
                    List<XElement> solutions = Deploy(settings.SolutionsFile);
                    Register(solutions);
                    if (siteAssembled)
                    {
                        ReactivateWebApplicationFeatures(content);
                    }
                    ActivateFeatures(content);
                });
            }
            finally
            {
                HttpContext.Current = previous;
            }
            SPTimerService.Start(TimeSpan.FromSeconds(30));
            return new[] { content.Url.ToString(), admin.Url.ToString() };
        }

        private static SPWebApplication First(SPWebService service)
        {
            foreach (SPWebApplication app in service.WebApplications)
            {
                return app;
            }
            throw new InvalidOperationException("The farm has no web application for " + service.Name);
        }

        /// <summary>The root site collection with one subweb, its groups and users; Central Administration's site.</summary>
        private static void CreateSites()
        {
            List<SPDirectoryEntry> users = SPDirectory.Entries;
            SPDirectoryEntry owner = users.Find(u => u.SiteRole == "Administrator");
            if (owner == null)
            {
                throw new InvalidOperationException("The users file " + SPDirectory.FilePath + " names no user with SiteRole=\"Administrator\".");
            }
            SPSite site = First(SPWebService.ContentService).Sites.Add("/", "CysaRix", "The suite's sites", 1033, "STS#0", owner.Account, owner.DisplayName, owner.Email);
            SPSite central = First(SPWebService.AdministrationService).Sites.Add("/", "Central Administration", string.Empty, 1033, "CENTRALADMIN#0", owner.Account, owner.DisplayName, owner.Email);
            SPWeb root = site.RootWeb;
            SPUser ownerUser = root.EnsureUser(owner.Account);
            Dictionary<string, SPGroup> groups = new Dictionary<string, SPGroup>();
            foreach (string[] role in new[] { new[] { "Owner", "Owners", "Full Control" }, new[] { "Member", "Members", "Contribute" }, new[] { "Visitor", "Visitors", "Read" } })
            {
                string name = root.Title + " " + role[1];
                root.SiteGroups.Add(name, ownerUser, null, "Use this group to grant people " + role[2] + " permissions to the site.");
                SPGroup group = root.SiteGroups[name];
                SPRoleAssignment assignment = new SPRoleAssignment(group);
                assignment.RoleDefinitionBindings.Add(root.RoleDefinitions[role[2]]);
                root.RoleAssignments.Add(assignment);
                groups[role[0]] = group;
            }
            foreach (SPDirectoryEntry entry in users)
            {
                string role = entry.SiteRole == "Administrator" ? "Owner" : entry.SiteRole;
                if (role == null || !groups.ContainsKey(role))
                {
                    continue;
                }
                SPUser user = root.EnsureUser(entry.Account);
                groups[role].AddUser(user);
                if (entry.SiteRole == "Administrator")
                {
                    user.IsSiteAdmin = true;
                    central.RootWeb.EnsureUser(entry.Account).IsSiteAdmin = true;
                }
            }
            root.Update();
            root.Webs.Add("team", "Team Site", "A subweb of the root site", 1033, "STS#0", false, false);
            // A second site collection (its administrator the same), for pages reading another site collection's lists.
            First(SPWebService.ContentService).Sites.Add("/sites/projects", "Projects", "A second site collection", 1033, "STS#0", owner.Account, owner.DisplayName, owner.Email)
                .RootWeb.EnsureUser(owner.Account).IsSiteAdmin = true;
        }

        /// <summary>Adds and deploys each solution of the file that the farm does not have; returns the file's entries.</summary>
        private static List<XElement> Deploy(string solutionsFile)
        {
            List<XElement> solutions = new List<XElement>(XDocument.Load(solutionsFile).Root.Elements("Solution"));
            SPFarm farm = SPFarm.Local;
            foreach (XElement solution in solutions)
            {
                Guid id = new Guid((string)solution.Attribute("Id"));
                if (farm.Solutions[id] == null)
                {
                    farm.Solutions.Add(id, (string)solution.Attribute("Name")).Deploy();
                }
            }
            return solutions;
        }

        /// <summary>Registers each product not yet in the farm's product registry, as the maker's setup program does.</summary>
        private static void Register(List<XElement> solutions)
        {
            SPFarm farm = SPFarm.Local;
            LicenseProvider provider = new LicenseProvider();
            provider.Load();
            bool added = false;
            foreach (XElement solution in solutions)
            {
                Guid id = new Guid((string)solution.Attribute("Id"));
                string installedKey = "Solution_" + id + "_ProductData";
                if (!farm.Properties.ContainsKey(installedKey))
                {
                    farm.Properties[installedKey] = farm.Solutions[id].LastOperationEndTime.Ticks.ToString(CultureInfo.InvariantCulture);
                }
                if (provider.GetProduct(id) != null)
                {
                    continue;
                }
                provider.Products.Add(new Product
                {
                    ProductCode = (string)solution.Attribute("Code"),
                    ProductName = (string)solution.Attribute("Product"),
                    ProductDescription = (string)solution.Attribute("Description"),
                    ProductVersion = (string)solution.Attribute("Version"),
                    SolutionName = (string)solution.Attribute("Name"),
                    SolutionId = id,
                    Assembly = (string)solution.Attribute("Assembly"),
                    Commercial = (bool)solution.Attribute("Commercial"),
                    LicenseManager = (bool?)solution.Attribute("LicenseManager") ?? false,
                    IconPath = (string)solution.Attribute("IconPath") ?? string.Empty
                });
                added = true;
            }
            if (added)
            {
                provider.Save();
            }
            else
            {
                farm.Update();
            }
        }

        /// <summary>
        /// The site folder, the web application's IIS site, is made afresh at each start of the host;
        /// so each feature active on the content web application is activated again, for its
        /// receiver to write its changes into the new web.config, where SharePoint would have kept them.
        /// </summary>
        private static void ReactivateWebApplicationFeatures(SPWebApplication content)
        {
            foreach (SPFeature feature in content.Features)
            {
                try
                {
                    content.Features.Add(feature.DefinitionId, true);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("The feature " + feature.Definition.DisplayName + " could not be activated again: " + e);
                }
            }
        }

        /// <summary>Installs the feature folders' new definitions and activates each at its scope on the content web application.</summary>
        private static void ActivateFeatures(SPWebApplication content)
        {
            SPFarm farm = SPFarm.Local;
            foreach (SPFeatureDefinition definition in farm.InstallFeatures())
            {
                try
                {
                    switch (definition.Scope)
                    {
                        case SPFeatureScope.Farm:
                            farm.FarmFeatures.Add(definition.Id);
                            break;
                        case SPFeatureScope.WebApplication:
                            content.Features.Add(definition.Id);
                            break;
                        case SPFeatureScope.Site:
                            foreach (SPSite site in content.Sites)
                            {
                                site.Features.Add(definition.Id);
                            }
                            break;
                        case SPFeatureScope.Web:
                            foreach (SPSite site in content.Sites)
                            {
                                foreach (SPWeb web in site.AllWebs)
                                {
                                    web.Features.Add(definition.Id);
                                }
                            }
                            break;
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("The feature " + definition.DisplayName + " could not be activated: " + e);
                }
            }
        }
    }
}
