/*
 * Turns saved orders into history list items and back again. ConfirmOrder checks the submitted
 * order form and works out who approves the order. It then checks stock, saves a history item with
 * the basket serialized as HistoryProductData, and takes the ordered stock. After that it settles
 * an optional PayPal payment, sends the vendor and client emails and clears the basket.
 * GetHistoryItem and GetHistoryItemIds read those items back. GetHistoryItem rebuilds the products
 * from the current catalog, and ResendOrder uses it to refill the basket. The serialized History
 * field is the shared record: ConfirmOrder writes it twice, and the readers deserialize it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.SessionState;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Linq;
using ShopingCart.ControlTemplates;
using ShopingCart.Controls.Helpers;
using ShopingCart.Controls.PayPal;
using ShopingCart.LAYOUTS.Cysarix.ShopingCart;


namespace ShopingCart.Controls.ListHelpers
{
    public class HelperHistory : HelperBase
    {
        public HelperHistory(HelperFactory helperFactory) :
            base(helperFactory)
        {
        }

        /// <summary>
        /// Puts the products of a past order back into the basket, so the basket ends up holding
        /// the quantities of that order. An unknown order id does nothing.
        /// </summary>
        public void ResendOrder(int orderId)
        {
            var order = GetHistoryItem(orderId);

            if (order != null)
            {
                // The basket is read once, before the loop, so every delta is computed against the
                // basket as it was when the method was called.
                var productsInBasket = Ctx.Cart.GetCart();

                foreach (ProductsEntity historyProduct in order.Products)
                {
                    // collect amount of quantity to add in the basket
                    int orderedProductAmount = historyProduct.Quantity;

                    // look in shopping basket
                    var productInBasket = productsInBasket.FirstOrDefault(
                        c => c.Id == historyProduct.Id && c.Size == historyProduct.Size && c.Type == historyProduct.Type);

                    // if product like this already exists in basked we calculate delta
                    if (productInBasket != null)
                        orderedProductAmount = historyProduct.Quantity - productInBasket.Quantity;

                    // Example: the order held 5 of an item and the basket already holds 3, so 2
                    // are added. If the item is not in the basket, all 5 are added. If the basket
                    // holds more than the order, the negative delta is passed as is.
                    Ctx.Cart.AddToCart(historyProduct.Id, orderedProductAmount, historyProduct.Size, historyProduct.Type);
                }
            }
        }

        /// <summary>
        /// Returns a StrErrorResult or a StrSuccessResult. The result is built inside the delegate,
        /// and each early return there only leaves the delegate, with rez already set.
        /// </summary>
        public object ConfirmOrder(WebMethods.StrConfirmOrder model)
        {
            var fieldsClient = new List<OrderFormItem>();

            // merge text fields with picker (they going with class OrderFormItem)
            // all three classes used for data loading from the client side
            if (model.TextFields != null)
                fieldsClient.AddRange(model.TextFields);
            // The picker objects are added to fieldsClient by reference, so the Value set on them
            // below is also seen through fieldsClient.
            if (model.PickerFields != null)
                fieldsClient.AddRange(model.PickerFields.Cast<OrderFormItem>());

            // picker field must be filled with picker items values
            if (model.PickerFields != null)
                model.PickerFields.ForEach(f =>
                                           f.Value = f.Items.AsEnumerable() == null
                                               ? ""
                                               : string.Join("; ", f.Items.Select(i => i.Name).ToArray()));

            // Captured by the delegate below. It stays null only if the delegate never assigns it.
            object rez = null;

            RunElevated(() =>
                        {
                            HelperSettings settings = Ctx.Settings;
                            string error = Ctx.OrderNow.ValidateOrderForm(fieldsClient);

                            // Everything below runs only when the form passes validation.
                            // Otherwise the validation message becomes the error result.
                            if (string.IsNullOrEmpty(error))
                            {
                                ApproversItem approver = null;
                                // The vendor address is the default recipient. It is replaced only
                                // when an approver field is present and resolves to a person with
                                // an email address.
                                string sendTo = Ctx.Settings.VendorEmail;

                                // Getting or checking all approvers are correct
                                OrderFormItem approverField = Ctx.OrderNow.GetApprover(fieldsClient);

                                // If approvers are choosen
                                if (approverField != null)
                                {
                                    // If approvers are choosen as a people picker
                                    if (approverField.Type == OrderNowFieldType.Picker)
                                    {
                                        // Only the first picked person counts as the approver.
                                        // Their login is looked up, the form value is replaced by
                                        // their display name, and their email becomes the
                                        // recipient.
                                        var approverFieldPicker = approverField as OrderFormPickerItem;

                                        if (approverFieldPicker.Items != null && approverFieldPicker.Items.Count > 0)
                                        {
                                            // we need to convert login to real user because login can differ from display name

                                            var user =
                                                Ctx.Perm.GetPrincipalByLogin(approverFieldPicker.Items.First().LoginName) as SPUser;

                                            if (user == null)
                                            {
                                                rez =
                                                    new StrErrorResult("Incorrect Approver: " +
                                                                       approverFieldPicker.Items.First().
                                                                           LoginName);
                                                return;
                                            }

                                            // An approver without an email address cannot receive
                                            // the order, so the order is rejected and the login is
                                            // named in the message.
                                            if (string.IsNullOrEmpty(user.Email))

                                            {
                                                rez =
                                                    new StrErrorResult(
                                                        Resource.RunTime.
                                                            CysaRix_ShopingCart_v1.lblOrderNowWrongEmail +
                                                        "(" + approverFieldPicker.Items.First().LoginName + ")");
                                                return;
                                            }

                                            approverFieldPicker.Value = user.Name;
                                            sendTo = user.Email;
                                        }
                                    }
                                    else
                                    {
                                        // A non-picker approver field carries an approver list
                                        // item id as text. The id is parsed and looked up, and the
                                        // field value is then shown as the approver's name.
                                        approver = Ctx.Approvers.GetApprover(approverField.Value.ParseAsInt());
                                        if (approver == null)
                                        {
                                            rez = new StrErrorResult("Incorrect Approver id: " + approverField.Value);
                                            return;
                                        }
                                        approverField.Value = approver.A_Name;
                                        sendTo = approver.A_Email;
                                    }
                                }

                                HttpSessionState session = Ctx.Session;
                                // The PayPal branch further down reads its token, payer id and
                                // totals from the session. Without session state the order is
                                // refused here, before anything is saved or taken from stock.
                                if (model.PayPalPayment && session == null)
                                {
                                    rez =
                                        new StrErrorResult("Session State is not enabled");
                                    return;
                                }

                                IEnumerable<ProductsEntity> products = Ctx.Cart.GetCart();
                                bool emailSent = true;

                                // An empty basket saves nothing and returns the CartEmpty message.
                                if (products.Count() > 0)
                                {
                                    // check stock
                                    if (Ctx.Settings.IsStockEnabled)
                                    {
                                        var productErrors = new List<string>();

                                        foreach (var product in products)
                                        {
                                            // Every product is checked before any error is
                                            // returned, so the result lists each unavailable line,
                                            // one per line. The format fills {1} to {3} with
                                            // title, size and type, and the resource text may use
                                            // {0}, the stock count.
                                            var check = product.CheckInStock(product.Size, product.Type, product.Quantity);
                                            if (!check.Available)
                                                productErrors.Add(
                                                    string.Format(
                                                        "{1} '{2}' '{3}': " +
                                                        Resource.RunTime.CysaRix_ShopingCart_v1.msgOutOfStock,
                                                        check.StockCount,
                                                        product.Title, product.Size, product.Type));
                                        }

                                        if (productErrors.Any())
                                        {
                                            rez =
                                                new StrErrorResult(string.Join(Environment.NewLine,
                                                                               productErrors.ToArray()));
                                            return;
                                        }
                                    }

                                    // Snapshot of the basket as it is stored in the history item:
                                    // price and quantity at order time, and titles with double
                                    // quotes turned into single quotes.
                                    var itemDetails = products.Select(i => new HistoryProductData
                                                                               {
                                                                                   Id = i.Id,
                                                                                   Price = i.Price,
                                                                                   Quantity = i.Quantity,
                                                                                   Size = i.Size,
                                                                                   Title = i.Title.Replace("\"", "'"),
                                                                                   Type = i.Type
                                                                               }).ToList();

                                    // The item is first saved with status Initialize. It moves to
                                    // Saved only after payment succeeds, or right away when there
                                    // is no PayPal payment. Title holds the orderer's login name,
                                    // which GetHistoryItemIds filters on later.
                                    var historyItem = new HistoryItem
                                                          {
                                                              Created = DateTime.Now,
                                                              SentTo = sendTo,
                                                              Title = Ctx.Perm.OriginalUser.LoginName,
                                                              A_Approver = approver,
                                                              Status = OrderStatus.Initialize.ToString(),
                                                              Email = GetFieldsString(fieldsClient),
                                                              History = itemDetails.Serialize()
                                                          };

                                    historyItem.SetItemOwner(Ctx.Perm.OriginalUser);
                                    EntityContext.History.InsertOnSubmit(historyItem);

                                    try
                                    {
                                        // This first submit stores the order before stock is
                                        // taken. The order URL in the email below is built from
                                        // historyItem.Id after this submit.
                                        EntityContext.SubmitChanges();

                                        // update stock
                                        if (Ctx.Settings.IsStockEnabled)
                                        {
                                            foreach (var product in itemDetails)
                                            {
                                                // Each line records how much was actually taken from
                                                // stock, in RemovedFromStock. A failed PayPal
                                                // payment uses that figure to give back exactly what
                                                // was taken.
                                                var done = Ctx.Products.RemoveFromStock(product.Id, product.Size,
                                                                                        product.Type,
                                                                                        product.Quantity, true, 0);
                                                if (done)
                                                    product.RemovedFromStock = product.Quantity;
                                            }

                                            // The snapshot is serialized again so that the saved
                                            // history also holds the RemovedFromStock figures.
                                            historyItem.History = itemDetails.Serialize();
                                            EntityContext.SubmitChanges();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure in either submit or in the stock update ends
                                        // the order with the detailed exception text. The basket
                                        // is not cleared.
                                        rez = new StrErrorResult(ex.ToDetailedString());
                                        return;
                                    }

                                    // The vendor email body is built here, before payment, because
                                    // the PayPal save-failure path below also sends it to the
                                    // recipient.
                                    var email = Ctx.Formatter.FormatOrderNowEmail
                                        (
                                            HelperUrl.ToAbsoluteUrl(HelperUrl.GetOrderUrl(new Uri(Ctx.PageUrl),
                                                                                          (int)historyItem.Id)),
                                            settings.EmailTemplate,
                                            settings.ProductTemplate,
                                            settings.PriceTemplate,
                                            products,
                                            Ctx.Products.GetTotals(products),
                                            fieldsClient
                                            );

                                    if (model.PayPalPayment)
                                    {
                                        // Missing session values become an empty string or 0. The
                                        // session totals are passed along with totals freshly
                                        // computed from the basket.
                                        var payPal = new PayPalCheckoutConfirm(
                                            Ctx.Settings.GetPayPalSettings(),
                                            session["token"] == null ? "" : session["token"].ToString(),
                                            session["payerId"] == null ? "" : session["payerId"].ToString(),
                                            session["totals"] == null ? 0 : session["totals"].ToString().ParseAsDouble(),
                                            Ctx.Products.GetTotals(products));

                                        if (payPal.IsValid)
                                        {
                                            historyItem.PaymentDetails = payPal.Details.GetDetailsString(
                                                payPal.TransactionId);
                                            historyItem.Status = OrderStatus.Saved.ToString();

                                            try
                                            {
                                                try
                                                {
                                                    // The payment has already gone through at this
                                                    // point. If saving its details fails, the order body
                                                    // and payment details are emailed and logged, and
                                                    // the error names the transaction id.
                                                    EntityContext.SubmitChanges();
                                                }
                                                catch (Exception)
                                                {
                                                    var emailSubject = string.Format(
                                                        "Error: Order details has not been saved. Payment details: {0}. <br> Order details: <br><br>{1}",
                                                        historyItem.PaymentDetails, email);

                                                    try
                                                    {
                                                        var subject =
                                                            string.Format(
                                                                Resource.RunTime.
                                                                    CysaRix_ShopingCart.EmailSubjectAdm,
                                                                Ctx.Perm.OriginalUser.Name);
                                                        // A failure of this notice email is swallowed, but
                                                        // the message is still logged in the finally block.
                                                        SendEmail(emailSubject, sendTo, subject);
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    finally
                                                    {
                                                        emailSubject.LogSPError();
                                                    }

                                                    rez =
                                                        new StrErrorResult(
                                                            string.Format(
                                                                Resource.RunTime.CysaRix_ShopingCart_v1.
                                                                    errOrder,
                                                                payPal.TransactionId));
                                                    return;
                                                }
                                            }
                                            finally
                                            {
                                                // The PayPal session values are cleared whether or
                                                // not the save succeeded. This only happens on the
                                                // valid-payment branch.
                                                session["token"] = null;
                                                session["payerId"] = null;
                                                session["totals"] = null;
                                            }
                                        }
                                        else
                                        {
                                            // The payment failed: the stock taken for the order is given back.
                                            foreach (var product in itemDetails.Where(p => p.RemovedFromStock > 0))
                                                Ctx.Products.RemoveFromStock(product.Id, product.Size, product.Type, -product.RemovedFromStock);
                                            // The history item stays saved with status Initialize.
                                            // The basket is kept and no email is sent.
                                            rez = new StrErrorResult(payPal.RetMsg);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        // Without PayPal the order counts as saved as soon as it
                                        // is stored.
                                        historyItem.Status = OrderStatus.Saved.ToString();
                                        EntityContext.SubmitChanges();
                                    }

                                    // emailSent stays true when vendor email is disabled. It
                                    // becomes false only when SendEmail returns false or throws,
                                    // and then the success message also carries the errVendorEmail
                                    // text.
                                    if (settings.IsSendEmailEnabled)
                                    {
                                        try
                                        {
                                            var subject =
                                                string.Format(Resource.RunTime.CysaRix_ShopingCart.EmailSubjectAdm,
                                                              Ctx.Perm.OriginalUser.Name);
                                            emailSent = SendEmail(email, sendTo, subject);
                                        }
                                        catch (Exception)
                                        {
                                            emailSent = false;
                                            Resource.RunTime.CysaRix_ShopingCart_v1.errVendorEmail.LogSPError();
                                        }
                                    }

                                    // The client email is optional. It is skipped when the user
                                    // has no email address, and its failures are only logged, so
                                    // they never change the result.
                                    if (settings.IsSendClientEmailEnabled)
                                    {
                                        try
                                        {
                                            var email1 = Ctx.Perm.OriginalUser.Email;

                                            if (!string.IsNullOrEmpty(email1))
                                            {
                                                // The vendor body in email is overwritten here,
                                                // which is possible only because the vendor email
                                                // has already been sent.
                                                email = Ctx.Formatter.FormatOrderNowClientEmail(
                                                    settings.EmailClientTemplate,
                                                    settings.ProductTemplate,
                                                    settings.PriceTemplate,
                                                    products,
                                                    Ctx.Products.GetTotals(products),
                                                    fieldsClient);

                                                SendEmail(email, email1,
                                                          Resource.RunTime.CysaRix_ShopingCart.EmailSubjectUser);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            string.Format(
                                                Resource.RunTime.CysaRix_ShopingCart_v1.errClientEmail,
                                                Ctx.Perm.OriginalUser.Name).LogSPError(ex.StackTrace);
                                        }
                                    }

                                    // The basket is cleared only on this success path. Every error
                                    // return above leaves it intact.
                                    Ctx.Cart.ClearCart();

                                    rez = new StrSuccessResult
                                              {
                                                  success = Resource.RunTime.CysaRix_ShopingCart.EmailSuccess + " " +
                                                            (emailSent
                                                                 ? ""
                                                                 : Resource.RunTime.
                                                                       CysaRix_ShopingCart_v1.errVendorEmail)
                                              };
                                }
                                else
                                {
                                    rez =
                                        new StrErrorResult(Resource.RunTime.CysaRix_ShopingCart.CartEmpty);
                                }
                            }
                            else
                            {
                                rez = new StrErrorResult(error);
                            }
                        });

            return rez;
        }

        /// <summary>
        /// Sends to a single recipient with empty CC and BCC lists from the current SharePoint web.
        /// A missing EmailFrom setting is passed as an empty string.
        /// </summary>
        private bool SendEmail(string email, string address, string subject)
        {
            string emailFrom = Ctx.Settings.EmailFrom ?? "";
            var address1 = new List<string> { address };
            var cc = new List<string>();
            var bcc = new List<string>();

            return CysaRix.SharePoint.Common.Utility.Email.SendEmail(address1, cc, bcc, subject, email, emailFrom, "",
                                                             SPContext.Current.Web, null, null, null);
        }

        /// <summary>
        /// Example: fields titled Name and Phone give "Name: X&lt;br&gt;Phone: Y". This HTML text
        /// is stored in the history item's Email field.
        /// </summary>
        private string GetFieldsString(IEnumerable<OrderFormItem> fields)
        {
            return
                string.Join("<br>",
                            fields.Select(f => string.Format("{0}: {1}", f.Title, f.Value)).ToArray());
        }

        /// <summary>
        /// Lists the current user's orders by matching Title, which ConfirmOrder fills with the
        /// orderer's login name. Each item's serialized History is deserialized into its product
        /// lines.
        /// </summary>
        public IEnumerable<HistoryShortItem> GetHistoryItemIds()
        {
            List<HistoryShortItem> rez =
                EntityContext.History.Where(h => h.Title == Ctx.Perm.UserLoginName)
                    .Select(h => new HistoryShortItem
                                     {
                                         Id = (int)h.Id,
                                         Created = (DateTime)h.Created,
                                         ProductData = h.History.Deserialize<List<HistoryProductData>>()
                                     }).ToList();


            return rez;
        }

        /// <summary>
        /// Returns null for an unknown id. Otherwise it fills Products from the current catalog,
        /// but with the price, quantity, size and type recorded in the order.
        /// </summary>
        public HistoryItem GetHistoryItem(int id)
        {
            HistoryItem rez = EntityContext.History.Where(h => h.Id == id).FirstOrDefault();

            if (rez != null)
            {
                // Products is always set to a list, even if History cannot be turned into product
                // lines. In that case the list is empty.
                rez.Products = new List<ProductsEntity>();
                var orderProducts = rez.History.Deserialize<List<HistoryProductData>>();

                if (orderProducts != null)
                {
                    // All distinct product ids are fetched in one call, rather than one lookup per
                    // order line.
                    var availableProducts =
                        Ctx.Products.GetProducts(orderProducts.Select(p => p.Id).Distinct().ToList()).ToList();

                    foreach (HistoryProductData historyProduct in orderProducts)
                    {
                        // Lines whose product is no longer in the catalog are dropped, so the
                        // rebuilt order can hold fewer lines than were saved.
                        ProductsEntity product = availableProducts.FirstOrDefault(p => p.Id == historyProduct.Id);
                        if (product != null)
                        {
                            // A clone is changed so that the catalog entity keeps its current
                            // price. Two lines of the same product with different sizes also stay
                            // separate.
                            ProductsEntity p1 = product.Clone();
                            p1.Price = historyProduct.Price;
                            p1.Quantity = historyProduct.Quantity;
                            p1.Size = historyProduct.Size;
                            p1.Type = historyProduct.Type;
                            rez.Products.Add(p1);
                        }
                    }
                }
            }

            return rez;
        }
    }

    /// <summary>
    /// One saved order line, serialized into the history item's History field.
    /// </summary>
    public class HistoryProductData
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public double Price { get; set; }
        public int Quantity { get; set; }
        public string Size { get; set; }
        public string Type { get; set; }

        /// <summary>
        /// How many units ConfirmOrder actually took from stock for this line. It stays 0 when
        /// stock tracking is off or the removal did not succeed.
        /// </summary>
        public int RemovedFromStock { get; set; }
    }

    public class HistoryShortItem
    {
        public List<HistoryProductData> ProductData { get; set; }
        public DateTime Created { get; set; }
        public int Id { get; set; }

        /// <summary>
        /// Sum of price times quantity over the stored lines, using the prices at order time.
        /// Example: 2 × 3.5 + 1 × 10 = 17.
        /// </summary>
        public double Total
        {
            get
            {
                return ProductData.Aggregate(0D, (a, b) => a + (b.Price * b.Quantity));
            }
        }
    }
}
