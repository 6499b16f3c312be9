/*
 * Static page methods called from client script with a JSON body whose "model" object binds to a
 * StrBaseModel subclass. Each method only routes the call to a Ctx helper inside model.TryRun.
 * TryRun supplies the permission check, session attachment, serialization and error handling, so
 * each method returns a JSON string even when it fails. The nested Str* classes define the fields
 * each request carries, and methods marked PermissionLevel.Admin reject non-admins before doing
 * any work.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web.Services;
using ShopingCart.ControlTemplates;
using ShopingCart.Controls.Helpers;
using ShopingCart.LAYOUTS.Cysarix.ShopingCart;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;

namespace ShopingCart
{
    /// <summary>
    /// The class derives from a SharePoint layouts page so that the static [WebMethod] members can
    /// be reached as page methods.
    /// </summary>
    public class WebMethods : LayoutsPageBase
    {
        
        #region OrderNow

        [WebMethod]
        public static string GetOrderForm(StrBaseModel model)
        {
            return model.TryRun(() =>
            {
                return model.Ctx.OrderNow.GetOrderForm();
            });
        }

        [WebMethod]
        public static string GetOrderNowEdit(StrBaseModel model)
        {
            // Same data source area as GetOrderForm, but it returns the configuration view and is
            // limited to admins.
            return model.TryRun(() =>
            {
                return model.Ctx.OrderNow.GetOrderFormConf();
            }, PermissionLevel.Admin);
        }

        /// <summary>
        /// The request fields for saving the order form template; the whole model is handed to
        /// Settings.SaveOrderNowTemplate.
        /// </summary>
        public class StrSaveOrderNow : StrBaseModel
        {
            public List<OrderFormItem> TextFields;
            public List<OrderFormMultiTextItem> MultiTextFields;
            public List<OrderFormDropdownItem> DropdownFields;
            public List<OrderFormPickerItem> PickerFields;
        }
        
        [WebMethod]
        public static string SaveOrderNowTemplate(StrSaveOrderNow model)
        {
            return model.TryRun(() =>
            {
                return model.Ctx.Settings.SaveOrderNowTemplate(model);
            }, PermissionLevel.Admin);
        }

        public class StrConfirmOrder : StrBaseModel
        {
            public List<OrderFormItem> TextFields;
            public List<OrderFormPickerItem> PickerFields;
            public bool PayPalPayment = false;
        }

        /// <summary>
        /// This is the only method here that enables session state, so only this call gives TryRun
        /// a non-null session to pass to Ctx.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static string ConfirmOrder(StrConfirmOrder model)
        {
            return model.TryRun(() =>
            {
                return model.Ctx.History.ConfirmOrder(model);
            });
        }

        public class StrResendOrder : StrBaseModel
        {
            public int OrderId { get; set; }
        }

        [WebMethod]
        public static string ResendOrder(StrResendOrder model)
        {
            return model.TryRun(() =>
            {
                model.Ctx.History.ResendOrder(model.OrderId);
                // The redirect URL is built from PageUrl. A PageUrl that is not an absolute URI
                // makes new Uri throw, and TryRun returns that as an error result.
                return new StrRedirectResult(HelperUrl.GetViewUrl(new Uri(model.PageUrl), WebPartView.Cart));
            });
        }

        #endregion

        #region Settings

        [WebMethod]
        public static string GetGeneralSettings(StrBaseModel model)
        {
            return model.TryRun(() =>
            {
                return model.Ctx.Settings.GetGenSettings();
            }, PermissionLevel.Admin);
        }

        public class StrGenSettings : StrBaseModel
        {
            public string VendorEmail;
            public string SendFrom;
            public string ProductsPerPage;
            public bool SendEmail;
            public bool SendEmailClient;
            public bool SendEmailBidding;
            public bool EnableBidding;
            public bool EnablePayPal;
            public bool EnableStock;
            public bool EnableNewDesign;
        }

        [WebMethod]
        public static string SaveGeneralSettings(StrGenSettings model)
        {
            return model.TryRun(() =>
            {
                return model.Ctx.Settings.SaveGenSettings(model);
            }, PermissionLevel.Admin);
        }

        [WebMethod]
        public static string GetPayPalSettings(StrBaseModel model)
        {
            return model.TryRun(() =>
            {
                return model.Ctx.Settings.GetPayPalSettingsWB();
            }, PermissionLevel.Admin);
        }

        /// <summary>
        /// Field initializers run when the model is constructed, so values posted in the request
        /// replace these defaults.
        /// </summary>
        public class StrPayPalSettings : StrBaseModel
        {
            public string APIUsername;
            public string APIPassword;
            public string APISignature;
            public bool IsSandbox = true;
            // The site's appSettings (PayPalEndpointSB, ...) may point these elsewhere.
            public string EndPointSB = ConfigurationManager.AppSettings["PayPalEndpointSB"] ?? "https://api-3t.sandbox.paypal.com/nvp";
            public string EndPointLive = ConfigurationManager.AppSettings["PayPalEndpointLive"] ?? "https://api-3t.paypal.com/nvp";
            public string HostSB = ConfigurationManager.AppSettings["PayPalHostSB"] ?? "www.sandbox.paypal.com";
            public string HostLive = ConfigurationManager.AppSettings["PayPalHostLive"] ?? "www.paypal.com";
            public string BrandName = "Shopping Cart";
            public string CurrencyCode = "USD";
            public int Timeout = 15000;
        }

        [WebMethod]
        public static string SavePayPalSettings(StrPayPalSettings model)
        {
            return model.TryRun(() =>
            {
                return model.Ctx.Settings.SavePayPalSetts(model);
            }, PermissionLevel.Admin);
        }

        #endregion

        #region Product

        [WebMethod]
        public static string AddNewProduct(StrBaseModel model)
        {
            return model.TryRun(() =>
            {
                return model.Ctx.Products.AddNewProduct();
            }, PermissionLevel.Admin);
        }

        public class StrDeleteProduct : StrBaseModel
        {
            public int ProductId;
        }
        
        [WebMethod]
        public static string DeleteProduct(StrDeleteProduct model)
        {
            return model.TryRun(() =>
            {
                return model.Ctx.Products.DeleteProduct(model.ProductId);
            }, PermissionLevel.Admin);
        }

        public class StrProductAction : StrBaseModel
        {
            public int ProductId;
            public string Size;
            public string Type;
        }

        /// <summary>
        /// Adds the quantity to the product, size and type fields of StrProductAction, and is
        /// shared by the add and remove calls.
        /// </summary>
        public class StrCartAction : StrProductAction
        {
            public int Amount;
        }
        
        [WebMethod]
        public static string GetProductPrice(StrProductAction model)
        {
            return model.TryRun(() =>
            {
                return model.Ctx.Products.GetPrice(model.ProductId, model.Size, model.Type);
            });
        }

        public class StrGetPrices : StrBaseModel
        {
            public int ProductId;
        }

        [WebMethod]
        public static string AddToCart(StrCartAction model)
        {
            return model.TryRun(() =>
            {
                return model.Ctx.Cart.AddToCart(model.ProductId, model.Amount, model.Size, model.Type);
            });
        }

        [WebMethod]
        public static string RemoveFromCart(StrCartAction model)
        {
            return model.TryRun(() =>
            {
                return model.Ctx.Cart.RemoveFromCart(model.ProductId, model.Amount, model.Size, model.Type);
            });
        }

        [WebMethod]
        public static string RemoveAllFromCart(StrCartAction model)
        {
            // Makes the same call as RemoveFromCart, so how much is removed depends only on the
            // Amount the client posts.
            return RemoveFromCart(model);
        }

        public class StrSavePrices : StrBaseModel
        {
            public int ProductId;
            public double Price;
            public int Stock;
            public int StockOld;
            public List<ProductPrice> Prices;
            public List<string> Sizes;
            public List<string> Types;
        }
 
        [WebMethod]
        public static string GetPrices(StrGetPrices model)
        {
            return model.TryRun(() =>
            {
                return model.Ctx.Products.GetPrices(model.ProductId);
            }, PermissionLevel.Admin);
        }

        [WebMethod]
        public static string SavePrices(StrSavePrices model)
        {
            return model.TryRun(() =>
            {
                return model.Ctx.Products.SavePrices(model);
            }, PermissionLevel.Admin);
        }

        #endregion

        #region Bidding

        /// <summary>
        /// Both ids and the amount arrive as strings and are parsed inside the call, through
        /// ParseAsInt and ParseAsDouble.
        /// </summary>
        public class StrDoMakeBid : StrBaseModel
        {
            public string ProductId;
            public string Amount;
        }

        public class StrManageBiddingInfo : StrBaseModel
        {
            public string ProductId;
            public string BiddingInfoId;
        }

        [WebMethod]
        public static string DoMakeBid(StrDoMakeBid model)
        {
            return model.TryRun(() =>
            {
                return model.Ctx.Bidding.MakeBid(
                            model.ProductId.ParseAsInt(),
                            model.Amount.ParseAsDouble());
            });
        }

        /// <summary>
        /// Both bidding-info methods use only ProductId. BiddingInfoId is posted but not read here.
        /// </summary>
        [WebMethod]
        public static string NewBiddingInfo(StrManageBiddingInfo model)
        {
            return model.TryRun(() =>
            {
                return model.Ctx.Bidding.AddBiddingInfo(model.ProductId.ParseAsInt());
            }, PermissionLevel.Admin);
        }

        [WebMethod]
        public static string DeleteBiddingInfo(StrManageBiddingInfo model)
        {
            return model.TryRun(() =>
            {
                return model.Ctx.Bidding.RemoveBiddingInfo(model.ProductId.ParseAsInt());
            }, PermissionLevel.Admin);
        }

        #endregion

    }
}
