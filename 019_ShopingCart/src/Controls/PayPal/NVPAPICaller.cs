using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using ShopingCart.ControlTemplates;

namespace ShopingCart.Controls.PayPal
{
    /// <summary>
    /// PayPal Express Checkout over PayPal's NVP API: SetExpressCheckout (the cart, its total and
    /// the return and cancel URLs; the buyer is then sent to PayPal's approval page with the token),
    /// GetExpressCheckoutDetails (the payer of the token) and DoExpressCheckoutPayment (the payment),
    /// posted to the sandbox or live endpoint of the shop's PayPal settings with its API credentials.
    /// A failure gives its text as query text for the PayPal error view (ErrorCode, Desc, Desc2).
    /// </summary>
    public class NVPAPICaller
    {
        private const string Version = "93";
        private readonly WebMethods.StrPayPalSettings _settings;

        public NVPAPICaller(WebMethods.StrPayPalSettings settings)
        {
            _settings = settings;
        }

        private string Endpoint { get { return _settings.IsSandbox ? _settings.EndPointSB : _settings.EndPointLive; } }

        /// <summary>PayPal's web site (a host name, or a URL with its scheme), where the buyer approves the payment.</summary>
        private string Site
        {
            get
            {
                string host = (_settings.IsSandbox ? _settings.HostSB : _settings.HostLive) ?? string.Empty;
                return host.Contains("://") ? host.TrimEnd('/') : "https://" + host;
            }
        }

        private static string Amount(double amount)
        {
            return amount.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>Starts a checkout of the cart; gives the token and the approval page's URL.</summary>
        public bool ShortcutExpressCheckout(List<ProductsEntity> cart, string amt, ref string token, ref string retMsg, string returnUrl, string cancelUrl)
        {
            NVPCodec encoder = new NVPCodec();
            encoder["METHOD"] = "SetExpressCheckout";
            encoder["RETURNURL"] = returnUrl;
            encoder["CANCELURL"] = cancelUrl;
            encoder["BRANDNAME"] = _settings.BrandName;
            encoder["PAYMENTREQUEST_0_PAYMENTACTION"] = "Sale";
            encoder["PAYMENTREQUEST_0_CURRENCYCODE"] = _settings.CurrencyCode;
            encoder["PAYMENTREQUEST_0_AMT"] = Amount(amt.ParseAsDouble());
            double items = 0;
            for (int i = 0; cart != null && i < cart.Count; i++)
            {
                ProductsEntity product = cart[i];
                string index = i.ToString(CultureInfo.InvariantCulture);
                encoder["L_PAYMENTREQUEST_0_NAME" + index] = product.Title;
                encoder["L_PAYMENTREQUEST_0_DESC" + index] = product.Size + " / " + product.Type;
                encoder["L_PAYMENTREQUEST_0_AMT" + index] = Amount(product.Price);
                encoder["L_PAYMENTREQUEST_0_QTY" + index] = product.Quantity.ToString(CultureInfo.InvariantCulture);
                items += product.Price * product.Quantity;
            }
            encoder["PAYMENTREQUEST_0_ITEMAMT"] = Amount(items);

            NVPCodec decoder = Call(encoder);
            if (IsSuccess(decoder))
            {
                token = decoder["TOKEN"];
                retMsg = Site + "/cgi-bin/webscr?cmd=_express-checkout&token=" + HttpUtility.UrlEncode(token);
                return true;
            }
            retMsg = Failure(decoder);
            return false;
        }

        /// <summary>The payer's details of a checkout the buyer has approved.</summary>
        public bool GetCheckoutDetails(string token, ref string payerId, ref NVPCodec decoder, ref string retMsg)
        {
            NVPCodec encoder = new NVPCodec();
            encoder["METHOD"] = "GetExpressCheckoutDetails";
            encoder["TOKEN"] = token;
            decoder = Call(encoder);
            if (IsSuccess(decoder))
            {
                payerId = decoder["PAYERID"];
                return true;
            }
            retMsg = Failure(decoder);
            return false;
        }

        /// <summary>Takes the payment of an approved checkout; the answer holds the transaction id.</summary>
        public bool DoCheckoutPayment(string amt, string token, string payerId, ref NVPCodec decoder, ref string retMsg)
        {
            NVPCodec encoder = new NVPCodec();
            encoder["METHOD"] = "DoExpressCheckoutPayment";
            encoder["TOKEN"] = token;
            encoder["PAYERID"] = payerId;
            encoder["PAYMENTREQUEST_0_PAYMENTACTION"] = "Sale";
            encoder["PAYMENTREQUEST_0_CURRENCYCODE"] = _settings.CurrencyCode;
            encoder["PAYMENTREQUEST_0_AMT"] = Amount(amt.ParseAsDouble());
            decoder = Call(encoder);
            if (IsSuccess(decoder))
            {
                return true;
            }
            retMsg = Failure(decoder);
            return false;
        }

        private static bool IsSuccess(NVPCodec decoder)
        {
            string ack = decoder["ACK"].ToLowerInvariant();
            return ack == "success" || ack == "successwithwarning";
        }

        private static string Failure(NVPCodec decoder)
        {
            return "ErrorCode=" + HttpUtility.UrlEncode(decoder["L_ERRORCODE0"]) + "&Desc=" + HttpUtility.UrlEncode(decoder["L_SHORTMESSAGE0"])
                + "&Desc2=" + HttpUtility.UrlEncode(decoder["L_LONGMESSAGE0"]);
        }

        /// <summary>Posts the request with the API credentials; a failed connection answers as a failure.</summary>
        private NVPCodec Call(NVPCodec encoder)
        {
            encoder["VERSION"] = Version;
            encoder["USER"] = _settings.APIUsername;
            encoder["PWD"] = _settings.APIPassword;
            encoder["SIGNATURE"] = _settings.APISignature;
            NVPCodec decoder = new NVPCodec();
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Endpoint);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.Timeout = _settings.Timeout > 0 ? _settings.Timeout : 15000;
                byte[] body = Encoding.UTF8.GetBytes(encoder.Encode());
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    decoder.Decode(reader.ReadToEnd());
                }
            }
            catch (WebException ex)
            {
                decoder["ACK"] = "Failure";
                decoder["L_ERRORCODE0"] = "-1";
                decoder["L_SHORTMESSAGE0"] = "PayPal could not be reached.";
                decoder["L_LONGMESSAGE0"] = ex.Message;
            }
            return decoder;
        }
    }
}
