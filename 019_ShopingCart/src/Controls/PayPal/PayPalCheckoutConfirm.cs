/*
 * Reads a PayPal express checkout back by its token and completes the payment.
 * PayPalCheckoutDetails fetches the payer's details through NVPAPICaller and turns the returned
 * name, shipping address, time stamp and amount into order form fields. PayPalCheckoutConfirm
 * builds one of these and checks that the payer id and the two amounts match. Only then does it
 * request the payment. Both classes make their calls inside the constructor and report results
 * through public fields: IsValid, RetMsg and, on success, the transaction id and total.
 */
using System.Collections.Generic;
using ShopingCart.Controls.Helpers;
using ShopingCart.Resource.RunTime;

namespace ShopingCart.Controls.PayPal
{
    public class PayPalCheckoutDetails
    {
        public NVPAPICaller PayPalCaller;
        public List<OrderFormItem> Fields;
        public string Token;
        public string PayerId;
        public string RetMsg;
        public double PayPalTotals;
        public bool IsValid;

        /// <summary>
        /// PayerId and RetMsg are filled through ref by GetCheckoutDetails. On failure Fields stays
        /// null and IsValid is false.
        /// </summary>
        public PayPalCheckoutDetails(WebMethods.StrPayPalSettings payPalSetts, string token)
        {
            Token = token;
            PayPalCaller = new NVPAPICaller(payPalSetts);
            var details = new NVPCodec();
            var isSuccess = PayPalCaller.GetCheckoutDetails(token, ref PayerId,
                                                             ref details, ref RetMsg);
            if (isSuccess)
            {
                // Builds nine fields keyed with HelperOrderNow keys, so they can fill $Key$
                // placeholders the way FormatOrderNowEmail does with client fields.
                Fields = new List<OrderFormItem>()
                             {
                                 new OrderFormItem()
                                     {
                                         Title = CysaRix_ShopingCart_v1.dataFirstName,
                                         Key = HelperOrderNow.KeyFirstName,
                                         Value = details["FIRSTNAME"].ToString()
                                     },
                                 new OrderFormItem()
                                     {
                                         Title = CysaRix_ShopingCart_v1.dataLastName,
                                         Key = HelperOrderNow.KeyLastName,
                                         Value = details["LASTNAME"].ToString()
                                     },
                                 new OrderFormItem()
                                     {
                                         Title = CysaRix_ShopingCart_v1.dataAddress,
                                         Key = HelperOrderNow.KeyAddress,
                                         Value = details["SHIPTOSTREET"].ToString()
                                     },
                                 new OrderFormItem()
                                     {
                                         Title = CysaRix_ShopingCart_v1.dataCity,
                                         Key = HelperOrderNow.KeyCity,
                                         Value = details["SHIPTOCITY"].ToString()
                                     },
                                 new OrderFormItem()
                                     {
                                         Title = CysaRix_ShopingCart_v1.dataState,
                                         Key = HelperOrderNow.KeyState,
                                         Value = details["SHIPTOSTATE"].ToString()
                                     },
                                 new OrderFormItem()
                                     {
                                         Title = CysaRix_ShopingCart_v1.dataZip,
                                         Key = HelperOrderNow.KeyPostalCode,
                                         Value = details["SHIPTOZIP"].ToString()
                                     },
                                 new OrderFormItem()
                                     {
                                         Title = CysaRix_ShopingCart_v1.dataCountry,
                                         Key = HelperOrderNow.KeyCountry,
                                         Value = details["SHIPTOCOUNTRYCODE"].ToString()
                                     },
                                 new OrderFormItem()
                                     {
                                         Title = CysaRix_ShopingCart_v1.dataDate,
                                         Key = HelperOrderNow.KeyDate,
                                         Value = details["TIMESTAMP"].ToString()
                                     },
                                 new OrderFormItem() { Title = CysaRix_ShopingCart_v1.dataAmount, Key = HelperOrderNow.KeyAmount, Value = details["AMT"].ToString() }
                             };
                // The AMT string is parsed to a double with ParseAsDouble.
                PayPalTotals = details["AMT"].ToString().ParseAsDouble();
                IsValid = true;
            }
            else
            {
                IsValid = false;
            }
        }

        /// <summary>
        /// Builds an HTML block: a paid-by-PayPal line with the transaction id, then one "Title:
        /// Value" line per field. That first line ends in &lt;br&gt; and the join adds another,
        /// leaving a blank line before the fields. When Fields is null the result is an empty
        /// string.
        /// </summary>
        public string  GetDetailsString(string  transactionId )
        {

          	var res = new List<string>();
			if (Fields != null)
			{
				res.Add(CysaRix_ShopingCart_v1.msgPaidPayPal + " (Transaction ID " + transactionId + ")<br>");
				Fields.ForEach(f => res.Add(string.Format("{0}: {1}", f.Title, f.Value)));
			}

			return string.Join("<br>", res.ToArray());
            
        }

    }


	public class PayPalCheckoutConfirm
    {
        public PayPalCheckoutDetails Details;
        public double TotalAmount;
        public string TransactionId;
        public string RetMsg;
        public bool IsValid;

        /// <summary>
        /// If the payer id differs from PayPal's, or the two amounts differ, it returns early with
        /// RetMsg set and IsValid left false. The payment is requested only when both checks pass.
        /// </summary>
        public PayPalCheckoutConfirm(WebMethods.StrPayPalSettings payPalSetts, string token, string payerId, double finalAmount, double cartAmount)
        {
            Details = new PayPalCheckoutDetails(payPalSetts, token);
            if (Details.IsValid)
            {
                if (Details.PayerId != payerId)
                {
                    RetMsg = "PayerId mismatch!";
                    return;
                }

                // Doubles are compared exactly, so any difference, however small, counts as a
                // mismatch.
                if (finalAmount != cartAmount)
                {
                    RetMsg = "Total amount mismatch!";
                    return;
                }

                var res = new NVPCodec();
                // finalAmount is sent using default double ToString formatting. If the call fails,
                // IsValid stays false and RetMsg holds whatever came back through ref.
                var isSuccess = Details.PayPalCaller.DoCheckoutPayment(finalAmount.ToString(), token, payerId, ref res, ref RetMsg);
                if (isSuccess)
                {
                    // The transaction id is read from the response entry for the first payment.
                    TransactionId = res["PAYMENTINFO_0_TRANSACTIONID"].ToString();
                    TotalAmount = finalAmount;
                    IsValid = true;
                }
            }
            else
            {
                // Copies the error message from the details step, so callers only need to read
                // this object.
                IsValid = false;
                RetMsg = Details.RetMsg;
            }
        }

    }

}
