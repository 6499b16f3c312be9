using System;
using System.Xml;
using Microsoft.SharePoint.Administration;

namespace CysaRix.License
{
	/// <summary>
	/// Product information loaded from confoguration file. Used as InternalProduct in the Product List
	/// </summary>
	public class Product : IProductData
	{
		#region Public properties

		public string ProductCode { get; set; }
		public string ProductName { get; set; }
		public string ProductDescription { get; set; }
		public string ProductVersion { get; set; }
		public string SolutionName { get; set; }
		public Guid SolutionId { get; set; }
		public string Assembly { get; set; }

		public string FullName
		{
			get { return ProductName + " v" + ProductVersion; }
		}

        /// <summary>
        /// Gets the build-in holder of the license for the product.
        /// </summary>
        /// <value>The build-in product license holder.</value>
        public SPSolution Solution
        {
            // Looked up on every access against the local farm, so it can be null when the
            // solution is not in the farm store.
            get { return SPFarm.Local.Solutions[SolutionId]; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this product is commercial. That leads that it uses new 
        /// license management.
        /// </summary>
        /// <value><c>true</c> if commercial; otherwise, <c>false</c>.</value>
        public Boolean Commercial { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this product is the part of LicenseManager solution.
        /// </summary>
        /// <value><c>true</c> if this product is part of LicenseManager solution; otherwise, <c>false</c>.</value>
        public bool LicenseManager { get; set; }

        public string IconPath { get; set; }

        public int MajorVersion 
        { 
            get
            {
                int majorVersion = 1;
                string version = this.ProductVersion;
                // Only the text before the first dot is parsed, so "3.2.1" gives 3 and "12" with
                // no dot gives 12.
                int ind = version.IndexOf('.');
                if (-1 != ind) {
                    version = version.Substring(0, ind);
                }
                int parsed = -1;
                // A value that does not parse, or parses to zero or less, leaves the default of 1,
                // so the result is always at least 1. For example, "beta.1" gives 1.
                if (int.TryParse(version, out parsed) && 0 < parsed)
                {
                    majorVersion = parsed;
                }
                return majorVersion;
            }
        }

        #endregion

        #region Public static methods

        /// <summary>
        /// Builds a product from one configuration node. Missing child elements read as empty
        /// strings.
        /// </summary>
        public static Product Deserialize(XmlNode node)
		{
			Product o = new Product();

            // Any failure inside this block is rethrown as ProductLicenceException without the
            // inner exception. This includes a SolutionId that is not a valid Guid, or an empty
            // one.
            try
            {
			    o.ProductCode = node.GetChildValue("Code");
			    o.ProductName = node.GetChildValue("Name");
			    o.ProductDescription = node.GetChildValue("ProductDescription");
			    o.ProductVersion = node.GetChildValue("Version");
			    o.SolutionName = node.GetChildValue("Solution");
			    o.SolutionId = new Guid(node.GetChildValue("SolutionId"));
			    o.Assembly = node.GetChildValue("Assembly");
			    o.IconPath = node.GetChildValue("IconPath");

                bool commercial;

                // A missing or unparsable value leaves the flag false, so only text that
                // bool.TryParse accepts as true turns it on.
                bool.TryParse(node.GetChildValue("Commercial"), out commercial);

                bool licenseManager;

                bool.TryParse(node.GetChildValue("LicenseManager"), out licenseManager);

                o.Commercial = commercial;
                o.LicenseManager = licenseManager;

			    return o;
            }
            catch
            {
                throw new ProductLicenceException();
            }
        }

        #endregion

        #region Public members

        /// <summary>
        /// Appends a new Product element under rootNode. The flags are written with
        /// Boolean.ToString, so they read back through bool.TryParse.
        /// </summary>
        public void Serialize(XmlNode rootNode)
		{
			XmlDocument document = rootNode.OwnerDocument;

			XmlNode node = document.CreateElement("Product");

			node.AppendChild("Code", ProductCode);
			node.AppendChild("Name", ProductName);
			node.AppendChild("ProductDescription", ProductDescription);
			node.AppendChild("Version", ProductVersion);
			node.AppendChild("Solution", SolutionName);
			node.AppendChild("SolutionId", SolutionId.ToString());
			node.AppendChild("Assembly", Assembly);
            node.AppendChild("Commercial", Commercial.ToString());
            node.AppendChild("LicenseManager", LicenseManager.ToString());
            node.AppendChild("IconPath", IconPath);
		    
			rootNode.AppendChild(node);
		}

        #endregion

        #region Explicit interfaces implementation

        /// <summary>
        /// The license identity of a product is its solution id.
        /// </summary>
        Guid IProductData.ProductId
        {
            get { return SolutionId; }
        }

        int IProductData.MajorVersion
        {
            get { return MajorVersion; }
        }

        #endregion
    }
}
