/*
 * Query-string key LicenseFormPage reads to pick the product it shows.
 */
namespace CysaRix.LicenseManager
{
    public class Constants
    {
        public const string ReqProductID = "ProductID";
    }
}
