// Stand-in for PayPal (019's billing): its NVP API endpoint (/nvp: SetExpressCheckout,
// GetExpressCheckoutDetails, DoExpressCheckoutPayment) and the page where a buyer approves an
// Express Checkout (/cgi-bin/webscr?cmd=_express-checkout&token=...), on 127.0.0.1 and the host's
// PayPalPort setting. It checks the API credentials (User, Password, Signature below), keeps each
// checkout by its token (amount, items, return and cancel URLs, the payer once approved) and gives
// the payer's details. A payment is unpaid (a failure) unless a call of one's own has accepted that
// checkout first: POST /stand-in/accept with token=<token>. The site's appSettings PayPalEndpointSB,
// PayPalHostSB, PayPalEndpointLive and PayPalHostLive (read by 019's PayPal settings) point at it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;

namespace CysaRix.Host.Runtime
{
    internal static class PayPalStandIn
    {
        internal const string User = "shop_api1.cysarix.test";
        internal const string Password = "StandIn2026";
        internal const string Signature = "Stand-in-API-signature";
        /// <summary>
        /// Checkouts live only in memory until the process ends and never expire, unlike PayPal,
        /// whose Express Checkout tokens expire after three hours.
        /// </summary>
        private static readonly Dictionary<string, Checkout> s_checkouts = new Dictionary<string, Checkout>();
        private static readonly Random s_random = new Random();

        private sealed class Checkout
        {
            internal string Amount;
            internal string Currency;
            internal string Brand;
            internal string ReturnUrl;
            internal string CancelUrl;
            internal readonly List<string[]> Items = new List<string[]>();
            internal NameValueCollection Payer;
            internal string PayerId;
            internal bool Accept;
            internal string TransactionId;
        }

        internal static void Start(int port)
        {
            LoopbackServer.Start(port, "PayPal stand-in", Serve);
        }

        private static void Serve(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            NameValueCollection form = new NameValueCollection();
            if (request.HttpMethod == "POST")
            {
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    form = HttpUtility.ParseQueryString(reader.ReadToEnd());
                }
            }
            string path = request.Url.AbsolutePath;
            lock (s_checkouts)
            {
                if (path == "/nvp" && request.HttpMethod == "POST")
                {
                    Answer(context.Response, 200, "text/plain", Encode(Api(form)));
                }
                else if (path == "/cgi-bin/webscr" && request.QueryString["cmd"] == "_express-checkout")
                {
                    Approval(context.Response, request.QueryString["token"] ?? string.Empty, request.HttpMethod == "POST" ? form : null);
                }
                else if (path == "/stand-in/accept" && request.HttpMethod == "POST" && s_checkouts.ContainsKey(form["token"] ?? string.Empty))
                {
                    s_checkouts[form["token"]].Accept = true;
                    Answer(context.Response, 200, "text/plain", "accepted");
                }
                else
                {
                    Answer(context.Response, 404, "text/plain", "Not found.");
                }
            }
        }

        /// <summary>The answer of an NVP API call.</summary>
        private static NameValueCollection Api(NameValueCollection call)
        {
            if (call["USER"] != User || call["PWD"] != Password || call["SIGNATURE"] != Signature)
            {
                return Failure("10002", "Security error", "Security header is not valid");
            }
            string token = call["TOKEN"] ?? string.Empty;
            Checkout checkout;
            switch (call["METHOD"])
            {
                case "SetExpressCheckout":
                    decimal amount;
                    if (!decimal.TryParse(call["PAYMENTREQUEST_0_AMT"], NumberStyles.Number, CultureInfo.InvariantCulture, out amount) || amount <= 0
                        || string.IsNullOrEmpty(call["RETURNURL"]) || string.IsNullOrEmpty(call["CANCELURL"]))
                    {
                        return Failure("10401", "Transaction refused because of an invalid argument.", "The amount, return URL and cancel URL are required.");
                    }
                    token = "EC-" + Code(17);
                    checkout = new Checkout
                    {
                        Amount = amount.ToString("0.00", CultureInfo.InvariantCulture),
                        Currency = call["PAYMENTREQUEST_0_CURRENCYCODE"] ?? "USD",
                        Brand = call["BRANDNAME"],
                        ReturnUrl = call["RETURNURL"],
                        CancelUrl = call["CANCELURL"]
                    };
                    for (int i = 0; call["L_PAYMENTREQUEST_0_NAME" + i] != null; i++)
                    {
                        checkout.Items.Add(new[] { call["L_PAYMENTREQUEST_0_NAME" + i], call["L_PAYMENTREQUEST_0_QTY" + i], call["L_PAYMENTREQUEST_0_AMT" + i] });
                    }
                    s_checkouts[token] = checkout;
                    return Success(new NameValueCollection { { "TOKEN", token } });
                case "GetExpressCheckoutDetails":
                    if (!s_checkouts.TryGetValue(token, out checkout))
                    {
                        return Failure("10410", "Invalid token", "Invalid token.");
                    }
                    // Only two checkout states are ever reported, chosen by whether a transaction
                    // id exists, whereas PayPal also reports PaymentActionInProgress and
                    // PaymentActionFailed.
                    NameValueCollection details = new NameValueCollection
                    {
                        { "TOKEN", token }, { "AMT", checkout.Amount }, { "CURRENCYCODE", checkout.Currency },
                        { "CHECKOUTSTATUS", checkout.TransactionId != null ? "PaymentActionCompleted" : "PaymentActionNotInitiated" }
                    };
                    // Before approval no payer data is returned at all; afterwards the payer
                    // fields are the seven taken from the approval page, with no EMAIL or
                    // PAYERSTATUS, which PayPal returns for an approved buyer.
                    if (checkout.PayerId != null)
                    {
                        details.Add("PAYERID", checkout.PayerId);
                        details.Add(checkout.Payer);
                    }
                    return Success(details);
                case "DoExpressCheckoutPayment":
                    if (!s_checkouts.TryGetValue(token, out checkout))
                    {
                        return Failure("10410", "Invalid token", "Invalid token.");
                    }
                    if (checkout.PayerId == null || checkout.PayerId != call["PAYERID"])
                    {
                        return Failure("10419", "Express Checkout PayerID is missing.", "The buyer has not approved this checkout.");
                    }
                    if (checkout.Amount != call["PAYMENTREQUEST_0_AMT"])
                    {
                        return Failure("10413", "Transaction refused because of an invalid argument.", "The amount is not the checkout's.");
                    }
                    if (checkout.TransactionId != null)
                    {
                        return Failure("10415", "Transaction refused because of an invalid argument.", "This checkout has been paid already.");
                    }
                    // PayPal needs no such call. This check comes last, after the payer, amount
                    // and already-paid checks. A declined call sets no transaction id, so the same
                    // checkout can still be paid once it has been accepted.
                    if (!checkout.Accept)
                    {
                        return Failure("10486", "This transaction couldn't be completed.", "The payment was declined (unpaid).");
                    }
                    checkout.TransactionId = Code(17);
                    return Success(new NameValueCollection
                    {
                        { "TOKEN", token }, { "PAYMENTINFO_0_TRANSACTIONID", checkout.TransactionId }, { "PAYMENTINFO_0_AMT", checkout.Amount },
                        { "PAYMENTINFO_0_CURRENCYCODE", checkout.Currency }, { "PAYMENTINFO_0_PAYMENTSTATUS", "Completed" }, { "PAYMENTINFO_0_ACK", "Success" }
                    });
                default:
                    return Failure("81002", "Unspecified Method", "Method Specified is not Supported");
            }
        }

        /// <summary>The approval page: the checkout's items and total, and the payer's name and address; approving returns the buyer to the shop.</summary>
        private static void Approval(HttpListenerResponse response, string token, NameValueCollection posted)
        {
            Checkout checkout;
            if (!s_checkouts.TryGetValue(token, out checkout))
            {
                Answer(response, 404, "text/html; charset=utf-8", "<html><body><p>This checkout does not exist.</p></body></html>");
                return;
            }
            string[][] fields =
            {
                new[] { "FIRSTNAME", "First name", "Test" }, new[] { "LASTNAME", "Last name", "Buyer" }, new[] { "SHIPTOSTREET", "Street", "1 Main St" },
                new[] { "SHIPTOCITY", "City", "San Jose" }, new[] { "SHIPTOSTATE", "State", "CA" }, new[] { "SHIPTOZIP", "Postal code", "95131" },
                new[] { "SHIPTOCOUNTRYCODE", "Country", "US" }
            };
            // Any POST approves the checkout without asking the buyer to log in, unlike PayPal.
            // Each empty or missing field falls back to its default in the third column, so
            // posting nothing gives the Test Buyer name and the default address.
            if (posted != null)
            {
                checkout.Payer = new NameValueCollection();
                foreach (string[] field in fields)
                {
                    checkout.Payer[field[0]] = string.IsNullOrEmpty(posted[field[0]]) ? field[2] : posted[field[0]];
                }
                // A new payer id is drawn on every approval, so approving twice replaces the id
                // that was first sent to the shop. DoExpressCheckoutPayment then refuses the old
                // one with 10419, whereas PayPal keeps one PayerID for a buyer's account.
                checkout.PayerId = Code(13);
                response.Redirect(checkout.ReturnUrl + (checkout.ReturnUrl.Contains("?") ? "&" : "?") + "token=" + HttpUtility.UrlEncode(token) + "&PayerID=" + checkout.PayerId);
                response.Close();
                return;
            }
            StringBuilder page = new StringBuilder("<html><head><title>PayPal (stand-in)</title></head><body><h1>Pay with PayPal</h1>");
            page.Append("<p>").Append(HttpUtility.HtmlEncode(checkout.Brand)).Append("</p><table>");
            foreach (string[] item in checkout.Items)
            {
                page.Append("<tr><td>").Append(HttpUtility.HtmlEncode(item[0])).Append("</td><td>").Append(HttpUtility.HtmlEncode(item[1]))
                    .Append(" x ").Append(HttpUtility.HtmlEncode(item[2])).Append("</td></tr>");
            }
            page.Append("</table><p>Total: <b>").Append(checkout.Amount).Append(' ').Append(HttpUtility.HtmlEncode(checkout.Currency)).Append("</b></p>");
            page.Append("<form method=\"post\" action=\"/cgi-bin/webscr?cmd=_express-checkout&amp;token=").Append(HttpUtility.UrlEncode(token)).Append("\">");
            page.Append("<input type=\"hidden\" name=\"token\" id=\"token\" value=\"").Append(HttpUtility.HtmlAttributeEncode(token)).Append("\" />");
            foreach (string[] field in fields)
            {
                page.Append("<p>").Append(field[1]).Append(" <input type=\"text\" name=\"").Append(field[0]).Append("\" value=\"").Append(field[2]).Append("\" /></p>");
            }
            page.Append("<input type=\"submit\" name=\"approve\" value=\"Continue\" /></form>");
            // The cancel link has no token added to it, whereas PayPal adds the checkout's token
            // to the cancel URL when the buyer cancels.
            page.Append("<p><a href=\"").Append(HttpUtility.HtmlAttributeEncode(checkout.CancelUrl)).Append("\">Cancel and return to the shop</a></p></body></html>");
            Answer(response, 200, "text/html; charset=utf-8", page.ToString());
        }

        private static NameValueCollection Success(NameValueCollection values)
        {
            NameValueCollection answer = Common("Success");
            answer.Add(values);
            return answer;
        }

        private static NameValueCollection Failure(string code, string shortMessage, string longMessage)
        {
            NameValueCollection answer = Common("Failure");
            answer["L_ERRORCODE0"] = code;
            answer["L_SHORTMESSAGE0"] = shortMessage;
            answer["L_LONGMESSAGE0"] = longMessage;
            answer["L_SEVERITYCODE0"] = "Error";
            return answer;
        }

        private static NameValueCollection Common(string ack)
        {
            return new NameValueCollection
            {
                { "ACK", ack }, { "TIMESTAMP", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture) },
                { "CORRELATIONID", Code(13).ToLowerInvariant() }, { "VERSION", "93" }, { "BUILD", "1" }
            };
        }

        private static string Encode(NameValueCollection values)
        {
            StringBuilder text = new StringBuilder();
            foreach (string name in values.AllKeys)
            {
                text.Append(text.Length == 0 ? string.Empty : "&").Append(name).Append('=').Append(HttpUtility.UrlEncode(values[name]));
            }
            return text.ToString();
        }

        private static string Code(int length)
        {
            const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ0123456789";
            char[] code = new char[length];
            for (int i = 0; i < length; i++)
            {
                code[i] = letters[s_random.Next(letters.Length)];
            }
            return new string(code);
        }

        private static void Answer(HttpListenerResponse response, int status, string contentType, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        /// <summary>Points the site's PayPal appSettings (019's sandbox and live endpoints and sites) at the stand-in.</summary>
        internal static void Configure(string siteFolder, int port)
        {
            string file = Path.Combine(siteFolder, "web.config");
            string url = "http://127.0.0.1:" + port.ToString(CultureInfo.InvariantCulture);
            XmlDocument config = new XmlDocument();
            config.Load(file);
            XmlElement appSettings = config.DocumentElement["appSettings"]
                ?? (XmlElement)config.DocumentElement.PrependChild(config.CreateElement("appSettings"));
            foreach (string[] setting in new[] { new[] { "PayPalEndpointSB", url + "/nvp" }, new[] { "PayPalHostSB", url }, new[] { "PayPalEndpointLive", url + "/nvp" }, new[] { "PayPalHostLive", url } })
            {
                XmlElement add = (XmlElement)appSettings.SelectSingleNode("add[@key='" + setting[0] + "']") ?? (XmlElement)appSettings.AppendChild(config.CreateElement("add"));
                add.SetAttribute("key", setting[0]);
                add.SetAttribute("value", setting[1]);
            }
            config.Save(file);
        }
    }
}
