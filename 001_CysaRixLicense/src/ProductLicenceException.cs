/*
 * Signals a product missing from the product list or whose configuration entry fails to parse.
 */
using System;

namespace CysaRix.License
{
    public class ProductLicenceException : Exception
    {
        public ProductLicenceException() : base("Product is not correctly installed. Please use original Setup Wizard to install the product.")
        {
        }
    }
}
