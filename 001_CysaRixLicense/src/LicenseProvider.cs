/*
 * Keeps licensing state in the SharePoint farm property bag: the product list as XML under one
 * key, and one license string per product under a prefix followed by the product Guid.
 * GetLicenseData reads the stored string and tries the V2 decoder, then the V1 checker. If neither
 * yields data, it falls back to a None-type license that expires three days after the product was
 * installed. AllowProductRendering and AddLicense both build on GetLicenseData. Property changes
 * persist only once SPFarm.Local.Update runs.
 */
namespace CysaRix.License
{
	using System;
	using System.Collections.Generic;
	using System.Web.UI;
	using Microsoft.SharePoint;
	using Microsoft.SharePoint.Administration;
	using Microsoft.SharePoint.Utilities;
	using System.Xml;
	using SPPersistedObject = Microsoft.SharePoint.Administration.SPPersistedObject;
	using System.Security.Cryptography;
	using System.Runtime.InteropServices;
	using System.Globalization;
	
	/// <summary>
	/// Class gives generic CysaRix license information
	/// </summary>
	public class LicenseProvider
	{
		/// <summary>
		/// Farm property key under which Save writes, and Load reads, the product list XML.
		/// </summary>
		private const string c_productsKey = "_CysaRix_Products";
		/// <summary>
		/// Prefix for licensing keys
		/// </summary>
		private const string c_licPrefix = "_CysaRix_";


		#region Public Members

		/// <summary>
		/// Gets list of product installed
		/// </summary>
		public List<Product> Products
		{
			get
			{
				// Callers get the same list instance that Load clears and refills.
				return m_products;
			}
		}

		/// <summary>
		/// Loads product list
		/// </summary>
		public void Load()
		{
			// The farm properties are read with elevated privileges, so the current user's rights
			// do not decide whether the list loads.
			SPSecurity.RunWithElevatedPrivileges(delegate()
			{
				if (SPFarm.Local.Properties.ContainsKey(c_productsKey))
				{

					string strXML = SPFarm.Local.Properties[c_productsKey] as string;
					XmlDocument doc = new XmlDocument();
					// The list is cleared before parsing, and parse errors are caught below. Bad
					// XML therefore leaves the list empty, or holding only the products
					// deserialized before the failure.
					Products.Clear();
					try
					{
						doc.LoadXml(strXML);
						XmlNodeList productsNodes = doc.DocumentElement.ChildNodes;

						foreach (XmlNode nodeProd in productsNodes)
						{
							Product prod = Product.Deserialize(nodeProd);
							Products.Add(prod);
						}
						EnsureColumnsPack1_0();
					}
					catch
					{
					}


				}
			});
		}
		
		/// <summary>
		/// Saves pruduct list
		/// </summary>
		public void Save()
		{
			XmlDocument doc = new XmlDocument();
			if (!SPFarm.Local.Properties.ContainsKey(c_productsKey))
			{
				SPFarm.Local.Properties.Add(c_productsKey, "");
			}
			// The XML is rebuilt from an empty Products root, and each product appends its own
			// element, so the stored XML always mirrors the whole in-memory list.
			doc.LoadXml("<Products/>");
			foreach (Product prod in Products)
			{
				prod.Serialize(doc.DocumentElement);
			}

			SPFarm.Local.Properties[c_productsKey] = doc.OuterXml;

			// Save needs SPContext.Current. AllowUnsafeUpdates is restored in finally whether or
			// not Update succeeds, and a failing Update is caught.
			SPWeb web = SPContext.Current.Web;
			
			bool origUpdates = web.AllowUnsafeUpdates;
			try
			{
				web.AllowUnsafeUpdates = true;
				SPFarm.Local.Update();
			}
			catch
			{
			}
			finally
			{
				web.AllowUnsafeUpdates = origUpdates;
			}
			
		}

		/// <summary>
		/// Gets product by Guid 
		/// </summary>
		/// <param name="Id"></param>
		/// <returns></returns>
		public Product GetProduct(string Id)
		{
			return Products.Find
			(
				delegate(Product p)
				{
					// Guid.ToString gives lower-case hex with hyphens, so an Id written with
					// braces or upper case finds nothing. Find returns null when no product
					// matches.
					return p.SolutionId.ToString() == Id;
				}
				);
		}

		public Product GetProduct(Guid productGuid)
		{
			return GetProduct(productGuid.ToString());
		}

		/// <summary>
		/// Gets license for product
		/// </summary>
		/// <param name="product"></param>
		/// <returns></returns>
		public static LicenseData GetLicenseData(IProductData product)
		{
			// The stored license is null when none was added, and a null license goes straight to
			// the trial fallback.
			string license = GetLicense(product.ProductId);
			LicenseData data = GetLicenseData(product, license);
			return data;
		}

		public static LicenseData GetLicenseData(IProductData product, string license)
		{
			LicenseData data = null;


			// if license is specified try v2 then v1
			if (!string.IsNullOrEmpty(license))
			{
                // V2 is tried first; the V1 checker runs only when V2 returns null.
                data = GetLicenseDataV2(product.ProductId, license);
			    if (data == null)
			    {
			        data = GetLicenseDataV1(product.ProductId, license);
			    }
			}

			// if no license have been found - work for trial license
			if (null == data)
			{
				// Fallback: a product installed at time T gets an expiration of T plus 72 hours
				// with type None. LicenseData reports that as Active before the expiration and
				// Expired after it.
				DateTime prodDate = GetProductInstalledDate(product.ProductId);

				DateTime dateExp = prodDate.AddDays(3);

				data = new LicenseData
				{
					ExpirationDate = dateExp,
					Coverage = LicenseCoverage.Enterprise,
					LicenseType = LicenseType.None
				};
			}

			// ProductMajorVersion always comes from the caller's product, and the Full-license
			// check compares the license's major version against it.
			data.ProductMajorVersion = product.MajorVersion;
			return data;
		}

		/// <summary>
		/// Adds license
		/// </summary>
		/// <param name="product"></param>
		/// <param name="license"></param>
		public static bool AddLicense(IProductData product, string license)
		{
			// The key is built the same way here as in GetLicense and DeleteLicense.
			string key = c_licPrefix + product.ProductId.ToString();

			LicenseData data = GetLicenseData(product, license);
			// A string that neither decoder accepts produces the None fallback, so it is rejected
			// without touching the farm. Only licenses whose decoded type is not None are stored.
			if (LicenseType.None != data.LicenseType)
			{
				// verify license
				if (!SPFarm.Local.Properties.ContainsKey(key))
				{
					SPFarm.Local.Properties.Add(key, license);
				}
				else
				{
					SPFarm.Local.Properties[key] = license;
				}
				SPFarm.Local.Update();

				return true;
			}

			return false;
		}

		/// <summary>
		/// Deletes license
		/// </summary>
		/// <param name="productGuid"></param>
		public static bool DeleteLicense(Guid productGuid)
		{
			// Returns false when no license is stored for the Guid.
			string key = c_licPrefix + productGuid.ToString();

			if (SPFarm.Local.Properties.ContainsKey(key))
			{
				SPFarm.Local.Properties.Remove(key);
				SPFarm.Local.Update();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns license key (trial or commercial) for the product
		/// </summary>
		/// <param name="productGuid"></param>
		/// <returns></returns>
		public static string GetLicense(Guid productGuid)
		{
			string key = c_licPrefix + productGuid.ToString();

			if (SPFarm.Local.Properties.ContainsKey(key))
			{
				return SPFarm.Local.Properties[key].ToString();
			}
			return null;
		}

		/// <summary>
		/// Deletes product information
		/// </summary>
		/// <returns>Delete information.</returns>
		public static bool DeleteProductsInfo()
		{
			// The property indexer yields null for a missing key, so this returns false when no
			// list was ever saved.
			if(SPFarm.Local.Properties[c_productsKey] != null)
			{
				SPFarm.Local.Properties.Remove(c_productsKey);
				SPFarm.Local.Update();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Checks license for the product
		/// </summary>
		/// <param name="productGuid">Product GUID.</param>
		/// <param name="productVersion">Product version.</param>
		/// <returns>True if rendering is allowed.</returns>
		public static bool AllowProductRendering(
            Guid productGuid,
            int productVersion)
		{
            ProductRequiredData data = new ProductRequiredData(productGuid, productVersion);
            return AllowProductRendering(data);
		}

		/// <summary>
		/// Checks license for the product (the major version only tells a full licence of an earlier
		/// version, which does not stop rendering)
		/// </summary>
		/// <param name="productGuid">Product GUID.</param>
		/// <returns>True if rendering is allowed.</returns>
		public static bool AllowProductRendering(Guid productGuid)
		{
			// Passes version 1 as the product version.
			return AllowProductRendering(productGuid, 1);
		}

		/// <summary>
		/// Checks license for the product
		/// </summary>
        /// <param name="product">Product data.</param>
		/// <returns>True if rendering is allowed.</returns>
		public static bool AllowProductRendering(IProductData product)
		{
			LicenseData info = GetLicenseData(product);

			// Only Expired blocks rendering; Warning and Invalid still render.
			return (info.State != LicenseState.Expired);
		}
		#endregion

		#region Private members

		private void EnsureColumnsPack1_0()
		{
		}

		#region Get/Legacy

		/// <summary>
		/// Gets license based on the old license format (used prior to May 2007)
		/// </summary>
		/// <param name="productGuid"></param>
		/// <param name="license"></param>
		/// <returns></returns>
		private static LicenseData GetLicenseDataV1(Guid productGuid, string license)
		{
			LicenseData data = null;

			// Spaces are removed anywhere in the string, so keys pasted with spacing still parse.
			license = license.Trim();
			license = license.Replace(" ", "");
			string farmid = SPFarm.Local.Id.ToString();
			string prid = productGuid.ToString();

			// The checker receives the product Guid string and the farm Id string concatenated, in
			// that order.
			LicenseV1.LicenseChecker check = new LicenseV1.LicenseChecker(prid + farmid, license);

			if (check.HasLicense)
			{
				data = new LicenseData
				{
					ExpirationDate = check.ExpirationDate,
					Coverage = check.IsTrial ? LicenseCoverage.Trial : LicenseCoverage.Enterprise,
					LicenseType = check.IsTrial ? LicenseType.Trial : LicenseType.Full,
					LicenseMajorVersion = 1	//	only version 1 license supported
				};
			}
			return data;
		}

		#endregion

		private static LicenseData GetLicenseDataV2(Guid productGuid, string license)
		{
			LicenseData data = null;

			license = license.Trim();
			license = license.Replace(" ", "");

			LicenseV2.SharepointLicenseData licData = new LicenseV2.SharepointLicenseData(0x0001);
			
			// Returns false on any decode failure. When the marker or structure version does not
			// match, deserialize leaves FarmID and ProductID null, so the comparison below fails
			// and null is returned.
			if(LicenseV2.BlockLicenseCreatorBase.GetLicenseDetails(license, licData))
			{
				string farmid = SPFarm.Local.Id.ToString();

				// Both ids must equal this farm's Id and the product Guid string exactly; the
				// comparison is case-sensitive.
				if(string.Compare(licData.FarmID, farmid) == 0
					&& string.Compare(licData.ProductID, productGuid.ToString()) == 0)
				{
					data = new LicenseData
					{
						ExpirationDate = licData.ExpirationDate,
						Coverage = licData.Coverage,
						LicenseType = licData.LicenseType,
						LicenseMajorVersion = licData.MajorVersion
					};
				}
			}

			return data;
		}

		private static DateTime GetProductInstalledDate(Guid productGuid)
		{
			SPFarm farm = SPFarm.Local;
			// The base install date is the end time of the solution's last operation.
			DateTime prodDate = farm.Solutions[productGuid].LastOperationEndTime;

			string strProductDate = farm.Properties["Solution_" + productGuid.ToString() + "_ProductData"] as string;

			long lDate;
			// The farm property holds a tick count. It replaces the solution date only when it
			// parses and lies earlier than one day from now.
			if (long.TryParse(strProductDate, NumberStyles.Integer, CultureInfo.InvariantCulture, out lDate))
			{
				DateTime PDate = new DateTime(lDate);
				if (PDate < DateTime.Now.AddDays(1))
					prodDate = PDate;
			}

			return prodDate;
		}

		#region Private Fields

		/// <summary>
		/// Products list
		/// </summary>
		List<Product> m_products = new List<Product>();

		#endregion

		#endregion
	}


}
