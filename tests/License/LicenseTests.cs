/*
 * Drives the licence classes against a TestFarm. Install registers a product and Backdate ages it.
 * ProductInfo, LicenseProvider and LicenseUtility are then read back to check trial state,
 * rendering permission and stored keys. Each test gets its own farm, which xUnit disposes through
 * IDisposable after the test.
 */
using System;
using System.IO;
using System.Web.UI;
using CysaRix.License;
using CysaRix.Tests.Helpers;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace CysaRix.Tests.License
{
    public class LicenseTests : IDisposable
    {
        private static readonly Guid SolutionId = new Guid("3c0d9f8e-1a2b-4c5d-8e9f-0a1b2c3d4e5f");
        private readonly TestFarm _farm = new TestFarm();

        public void Dispose()
        {
            _farm.Dispose();
        }

        [Fact]
        public void InstalledProductWithoutKeyRunsTheTrialUntilItExpires()
        {
            _farm.Install(SolutionId, "CysaRix Test Column", "2.1.0");

            // With no key installed, the product reports no licence type but an active state, and
            // rendering of major version 2 is allowed.
            ProductInfo info = ProductInfo.GetProductInfo(SolutionId, null);
            Assert.Equal(LicenseType.None, info.LicenseType);
            Assert.Equal(LicenseState.Active, info.LicenseState);
            Assert.Equal(2, info.MajorVersion);
            Assert.True(LicenseProvider.AllowProductRendering(SolutionId, 2));

            LicenseProvider provider = new LicenseProvider();
            // Load reads the installed products, so GetProduct can return the description
            // registered by Install.
            provider.Load();
            Assert.Equal("CysaRix Test Column description", provider.GetProduct(SolutionId).ProductDescription);

            // After Backdate the same product reads as Expired and rendering is refused. An ID
            // that was never installed makes GetProductInfo throw instead of returning a default.
            _farm.Backdate(SolutionId, 4);
            Assert.Equal(LicenseState.Expired, ProductInfo.GetProductInfo(SolutionId, null).LicenseState);
            Assert.False(LicenseProvider.AllowProductRendering(SolutionId, 2));

            Assert.Throws<ProductLicenceException>(() => ProductInfo.GetProductInfo(Guid.NewGuid(), null));
        }

        [Fact]
        public void AddLicenseRefusesKeysThatDoNotDecode()
        {
            Product product = _farm.Install(SolutionId, "CysaRix Test Column", "2.1.0");

            // Both a short string and a 256-character string are refused, and neither leaves a key
            // behind, as the null GetLicense shows.
            Assert.False(LicenseProvider.AddLicense(product, "not a key"));
            Assert.False(LicenseProvider.AddLicense(product, new string('7', 256)));
            Assert.Null(LicenseProvider.GetLicense(SolutionId));

            // Writes the key straight into the farm property that GetLicense reads, skipping
            // AddLicense. DeleteLicense removes it once and returns false the second time, when
            // there is nothing left to remove.
            SPFarm.Local.Properties["_CysaRix_" + SolutionId] = "stored key";
            Assert.Equal("stored key", LicenseProvider.GetLicense(SolutionId));
            Assert.True(LicenseProvider.DeleteLicense(SolutionId));
            Assert.Null(LicenseProvider.GetLicense(SolutionId));
            Assert.False(LicenseProvider.DeleteLicense(SolutionId));
        }

        [Fact]
        public void RenderShowsContentDuringTrialAndTheNoticeOnceExpired()
        {
            _farm.Install(SolutionId, "CysaRix Test Column", "2.1.0");

            Assert.Equal("content", Render());

            _farm.Backdate(SolutionId, 4);
            string expired = Render();
            Assert.DoesNotContain("content", expired);
            Assert.Contains("is not provided", expired);
            Assert.Contains("href='http://www.CysaRix.example/", expired);
        }

        private static string Render()
        {
            StringWriter text = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(text);
            // Gets the product info for major version 2 and passes a callback that writes
            // "content". The output shows whether the callback ran or the expiry notice with its
            // link took its place.
            LicenseUtility.Render(ProductInfo.GetProductInfo(SolutionId, 2), w => w.Write("content"), writer, "/", new Control(), false);
            return text.ToString();
        }
    }
}
