/*
 * Reads shop state from request values and builds shop URLs by rewriting the query string. The
 * readers look up view, pid, page and searchParameters in the request. The writers parse the
 * current query with QueryParameters, change it with the chainable SetEx and RemoveEx, and turn it
 * back into a path-plus-query string with CreateQuery. The redirect helpers send the response to
 * these URLs. Views are compared and written in lower case, so a view's URL value is its enum name
 * lowered.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Web;

public static class HelperUrl
{
    #region Variables, Properties

    /// <summary>
    /// These keys are shared by readers and writers, so changing one changes both sides of the URL
    /// format.
    /// </summary>
    private const string KeyView = "view";
    private const string KeyPage = "page";
    private const string KeyPId = "pid";
    private const string KeySearchParameters = "searchParameters";

    #endregion

    #region Methods

    /// <summary>
    /// request[...] looks in the query string, form, cookies and server variables. Both sides are
    /// lowered, so "Cart" matches cart. If no view value exists, ToLower throws.
    /// </summary>
    public static bool IsView(this HttpRequest request, ShopingCart.Controls.ListHelpers.WebPartView view)
    {
        return request[KeyView].ToLower() == view.ToString().ToLower();
    }

    public static bool IsProductsView(this HttpRequest request)
    {
        return
            request[KeyView].ToLower() == ShopingCart.Controls.ListHelpers.WebPartView.Products.ToString().ToLower();
    }

    public static bool IsCartView(this HttpRequest request)
    {
        return
            request[KeyView].ToLower() == ShopingCart.Controls.ListHelpers.WebPartView.Cart.ToString().ToLower();
    }

    public static bool IsHistoryView(this HttpRequest request)
    {
        return
            request[KeyView].ToLower() == ShopingCart.Controls.ListHelpers.WebPartView.History.ToString().ToLower();
    }

    /// <summary>
    /// Also requires a non-empty pid value; the same holds for IsNewProductView.
    /// </summary>
    public static bool IsProductView(this HttpRequest request)
    {
        return request[KeyView].ToLower() ==
               ShopingCart.Controls.ListHelpers.WebPartView.Product.ToString().ToLower() &&
               !string.IsNullOrEmpty(request[KeyPId]);
    }

    public static bool IsNewProductView(this HttpRequest request)
    {
        return request[KeyView].ToLower() ==
               ShopingCart.Controls.ListHelpers.WebPartView.NewProduct.ToString().ToLower() &&
               !string.IsNullOrEmpty(request[KeyPId]);
    }

    public static string GetView(this HttpRequest request)
    {
        return request[KeyView];
    }

    public static string GetPId(this HttpRequest request)
    {
        return request[KeyPId];
    }

    /// <summary>
    /// Defaults to "1" only when the value is absent; an empty value is returned as is.
    /// </summary>
    public static string GetPage(this HttpRequest request)
    {
        return request[KeyPage] != null ? request[KeyPage] : "1";
    }

    /// <summary>
    /// Gives an empty string when the value is absent.
    /// </summary>
    public static string GetSearchParameters(this HttpRequest request)
    {
        return request[KeySearchParameters] != null ? request[KeySearchParameters] : "";
    }

    /// <summary>
    /// Starts from an empty collection, so the result carries only the view, e.g. PayPalReview
    /// gives "?view=paypalreview".
    /// </summary>
    public static string GetViewUrl(this System.Uri url, ShopingCart.Controls.ListHelpers.WebPartView view)
    {
        return url.CreateQuery(
            new NameValueCollection().SetEx(KeyView, view.ToString().ToLower()));
    }

    /// <summary>
    /// Keeps the current query and sets or overwrites view and pid.
    /// </summary>
    public static string GetProductUrl(this System.Uri url, int productId,
                                       ShopingCart.Controls.ListHelpers.WebPartView mode)
    {
        return
            url.CreateQuery(
                url.QueryParameters().SetEx(KeyView, mode.ToString().ToLower()).SetEx(KeyPId,
                                                                                      productId.ToString()));
    }

    /// <summary>
    /// Works like GetProductUrl, using the Order view with the order id as pid.
    /// </summary>
    public static string GetOrderUrl(this System.Uri url, int orderId)
    {
        return
            url.CreateQuery(
                url.QueryParameters().SetEx(KeyView, ShopingCart.Controls.ListHelpers.WebPartView.Order.ToString().ToLower()).SetEx(KeyPId,
                                                                                  orderId.ToString()));
    }

    /// <summary>
    /// An empty searchParameters removes the key rather than writing an empty value. Page is always
    /// set and other query values stay. Null is not equal to string.Empty, so null takes the first
    /// branch.
    /// </summary>
    public static string GetPaginationUrl(this System.Uri url, int page, string searchParameters)
    {
        if (searchParameters != string.Empty)
        {
            return
                url.CreateQuery(
                    url.QueryParameters().SetEx(KeyPage, page.ToString()).SetEx(KeySearchParameters,
                                                                                searchParameters));
        }
        else
        {
            return
                url.CreateQuery(
                    url.QueryParameters().SetEx(KeyPage, page.ToString()).RemoveEx(KeySearchParameters));
        }
    }

    /// <summary>
    /// param is appended unencoded after "&amp;", following "?view=paypalerror".
    /// </summary>
    public static void RedirectToPayPalError(this HttpResponse response, System.Uri url, string param)
    {
        response.Redirect(url.GetViewUrl(ShopingCart.Controls.ListHelpers.WebPartView.PayPalError) + "&" + param);
    }

    /// <summary>
    /// Keeps the current query and sets view to the lowered Migrate name and pid to the id.
    /// </summary>
    public static void RedirectToMigration(this HttpResponse response, System.Uri url, int id)
    {
        response.Redirect(url.CreateQuery(url.QueryParameters().SetEx(KeyView, ShopingCart.Controls.ListHelpers.WebPartView.Migrate.ToString().ToLower()).SetEx(KeyPId, id.ToString())));
    }

    public static void RedirectToView(this HttpResponse response, System.Uri url, ShopingCart.Controls.ListHelpers.WebPartView view)
    {
        response.Redirect(url.GetViewUrl(view));
    }

    /// <summary>
    /// Values are URL-encoded (QueryParameters gives them decoded). Only the path is kept. Example:
    /// path /shop.aspx with view=cart gives "/shop.aspx?view=cart". Null parameters give the bare
    /// path.
    /// </summary>
    public static string CreateQuery(this System.Uri url, NameValueCollection parameters)
    {
        var paramsUrl = parameters == null
                            ? ""
                            : "?" +
                              string.Join("&",
                                          parameters.AllKeys.Select(key => key + "=" + HttpUtility.UrlEncode(parameters[key])).ToArray());
        return url.AbsolutePath + paramsUrl;
    }

    /// <summary>
    /// Builds the URL with CreateQuery and redirects to it; null parameters redirect to the bare
    /// path.
    /// </summary>
    public static void Redirect(this System.Uri url, HttpResponse response, NameValueCollection parameters)
    {
        response.Redirect(url.CreateQuery(parameters));
    }

    /// <summary>
    /// ParseQueryString drops the leading "?" of Uri.Query and decodes values. The collection it
    /// returns is writable, which SetEx and RemoveEx depend on.
    /// </summary>
    public static NameValueCollection QueryParameters(this System.Uri url)
    {
        return HttpUtility.ParseQueryString(url.Query.ToString());
    }

    /// <summary>
    /// Set replaces every existing value for the key, and the same collection is returned so calls
    /// can chain.
    /// </summary>
    public static NameValueCollection SetEx(this NameValueCollection parameters, string key, string value)
    {
        parameters.Set(key, value);
        return parameters;
    }

    /// <summary>
    /// Removing a key that is absent changes nothing, and the same collection is returned for
    /// chaining.
    /// </summary>
    public static NameValueCollection RemoveEx(this NameValueCollection parameters, string key)
    {
        parameters.Remove(key);
        return parameters;
    }

    public static string ToAbsoluteUrl(this string url)
    {
        return CysaRix.SharePoint.Common.Utility.Url.GetAbsoluteUrl(url);
    }

    #endregion
}
