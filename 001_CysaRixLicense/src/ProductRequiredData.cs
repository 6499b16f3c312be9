/*
 * Pairs a product identifier with a major version, both set at construction, as an IProductData
 * implementation.
 */
using System;

namespace CysaRix.License
{
	public class ProductRequiredData : IProductData
	{
		public ProductRequiredData(Guid productId, int majorVersion)
		{
			ProductId = productId;
			MajorVersion = majorVersion;
		}

		/// <summary>
		/// Private setters stop code outside this class from changing these values after
		/// construction.
		/// </summary>
		public Guid ProductId { get; private set; }
		public int MajorVersion { get; private set; }
	}
}
