using System;
using System.IO;
using System.Web;
using CysaRix.License;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CysaRix.Tests.Helpers
{
    /// <summary>
    /// A new farm in a temporary data file with a content web application and a root site
    /// collection, and a request context on that site, as the host sets them up.
    /// </summary>
    public sealed class TestFarm : IDisposable
    {
        public const string SiteUrl = "http://127.0.0.1:18080";

        public const string AdminUrl = "http://127.0.0.1:18081";

        static TestFarm()
        {
            // What ASP.NET's hosting sets for an application, so that System.Web can read its
            // configuration under the fake requests of the tests (the test folder is the site).
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".hostingVirtualPath", "/");
            AppDomain.CurrentDomain.SetData(".hostingInstallDir", System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory());
        }

        public TestFarm()
        {
            DataFile = Path.Combine(Path.GetTempPath(), "cysarix-test-" + Guid.NewGuid().ToString("N") + ".xml");
            Farm = SPFarm.Open(DataFile);
            SPWebService.ContentService.WebApplications.Add("SharePoint - 80", new Uri(SiteUrl + "/"))
                .Sites.Add("/", "admin", "admin@example.org");
            SPWebService.AdministrationService.WebApplications.Add("SharePoint Central Administration v4", new Uri(AdminUrl + "/"))
                .Sites.Add("/", "admin", "admin@example.org");
            SPAdministrationWebApplication.Local.UpdateMailSettings("127.0.0.1", "sharepoint@example.org", "sharepoint@example.org", 65001);
            Request(SiteUrl + "/");
        }

        public string DataFile { get; private set; }

        public SPFarm Farm { get; private set; }

        public SPWeb Web { get { return SPContext.Current.Web; } }

        /// <summary>Loads the farm again from its data file, as a restart does.</summary>
        public void Restart()
        {
            Farm = SPFarm.Open(DataFile);
            Request(HttpContext.Current.Request.Url.AbsoluteUri);
        }

        /// <summary>Makes this URL the current request.</summary>
        public void Request(string url)
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", url, new Uri(url).Query.TrimStart('?')), new HttpResponse(new StringWriter()));
        }

        /// <summary>Deploys a solution and registers its product, as the setup program does.</summary>
        public Product Install(Guid solutionId, string name, string version)
        {
            Farm.Solutions.Add(solutionId, name + ".wsp").Deploy();
            LicenseProvider provider = new LicenseProvider();
            provider.Load();
            Product product = new Product
            {
                ProductCode = name,
                ProductName = name,
                ProductDescription = name + " description",
                ProductVersion = version,
                SolutionName = name + ".wsp",
                SolutionId = solutionId,
                Assembly = name,
                Commercial = true
            };
            provider.Products.Add(product);
            provider.Save();
            return product;
        }

        /// <summary>Moves the product's install date back by this many days.</summary>
        public void Backdate(Guid solutionId, int days)
        {
            Farm.Properties["Solution_" + solutionId + "_ProductData"] = DateTime.Now.AddDays(-days).Ticks.ToString();
            Farm.Update();
        }

        public void Dispose()
        {
            HttpContext.Current = null;
            File.Delete(DataFile);
        }
    }
}
