/*
 * Result envelopes whose public fields become the JSON keys sent back to the client: log and data
 * on every result, plus error or redirectUrl. TryRun serializes StrErrorResult, and ResendOrder
 * returns StrRedirectResult.
 */
using ShopingCart.Controls.Helpers;

namespace ShopingCart.LAYOUTS.Cysarix.ShopingCart
{
    class StrBaseResult
    {
        public string log;
        public object data;
    }

    class StrErrorResult : StrBaseResult
    {
        /// <summary>
        /// Starts as "" but is always replaced by the constructor argument.
        /// </summary>
        public string error = "";

        public StrErrorResult(string error)
        {
            this.error = error;
        }
    }

    class StrSuccessResult : StrBaseResult
    {
        public string success = "";
    }

    class StrRedirectResult : StrBaseResult
    {
        public string redirectUrl = "";

        public StrRedirectResult(string url)
        {
            redirectUrl = url;
        }
    }
}
