using System;

namespace CysaRix.License
{
    /// <summary>
    /// Product data required by the license management.
    /// </summary>
    public interface IProductData
    {
        /// <summary>
        /// Gets the product id.
        /// </summary>
        /// <value>The product id.</value>
        Guid ProductId { get; }

        /// <summary>
        /// Gets the major version of the product.
        /// </summary>
        /// <value>
        /// <c>1</c> for version 1.x.
        /// <c>2</c> for version 2.x, e.t.c.
        /// </value>
        int MajorVersion { get; }
    }
}
