/*
 * Records orders and reads them back for the current user. ConfirmOrder takes its products from
 * the cart for a new order, or from a stored history row for a resend. It picks a recipient (the
 * vendor address, or a selected approver), renders the body through Formatter.FormatEmail and
 * optionally sends it. It then inserts a History row whose History field holds the product list as
 * JSON, and empties the cart for new orders. GetHistoryItem reverses this by loading a row,
 * deserializing the JSON into ProductsItem objects and refreshing description and image from the
 * Products list. Both lookups match Title against HelperFactory.UserLoginName, so a user only sees
 * their own orders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using ShopingCart.Resource.RunTime;
using System.Web.Script.Serialization;
using CysaRix.SharePoint.Common.Utility;
using Microsoft.SharePoint;

namespace ShopingCart.Controls.Helpers
{
    public class HistoryHelper : ListHelper
    {
        /// <summary>
        /// Supplies the cart, settings, approver and product helpers and the current user's names;
        /// it must be set before any method here runs.
        /// </summary>
        public HelperFactory HelperFactory { get; set; }

        public HistoryHelper(EntitiesDataContext entityContext, HelperFactory helperFactory)
            : base(entityContext)
        {
            HelperFactory = helperFactory;
        }

        /// <summary>
        /// New order from the cart; -1 is the value meaning "not a resend".
        /// </summary>
        public bool ConfirmOrder(List<OrderFormItem> formFields, bool sendEmail)
        {
            return ConfirmOrder(formFields, -1, sendEmail);
        }

        /// <summary>
        /// Returns true only when an order was stored without sending mail. It returns false when
        /// mail was sent, or when there were no products, in which case nothing is stored and the
        /// cart is left as is.
        /// </summary>
        public bool ConfirmOrder(List<OrderFormItem> formFields, int resendOrderId, bool sendEmail)
        {
            var products = new List<ProductsItem>();

            if (resendOrderId != -1)
            {
                // If the id is unknown or belongs to another login name, products stays empty and
                // the method returns false.
                var history = GetHistoryItem(resendOrderId);
                if (history != null)
                {
                    products = history.Products;
                }
            }
            else
            {
                products = HelperFactory.CartHelper.GetCart().ToList();
            }

            ApproversItem approver = null;
            // The vendor address is the default recipient, replaced below only when an approver is
            // found.
            string email = HelperFactory.SettingsHelper.VendorEmail;
            var approversField = formFields.FirstOrDefault(f => f.Key == "APPROVERS");
            if (approversField != null)
            {
                int approverId = 0;
                // A non-numeric value leaves approverId at 0, which is still passed to
                // GetApprover; whenever no approver comes back, the vendor address is kept.
                int.TryParse(approversField.Value, out approverId);
                approver = HelperFactory.ApproverHelper.GetApprover(approverId);
                if (approver != null)
                {
                    email = approver.A_Email;
                }
            }

            // With an empty product list nothing is sent, saved or cleared.
            if (products.Count() > 0)
            {
                double total = HelperFactory.ProductHelper.GetTotals(products);
                var email_text = Formatter.FormatEmail(HelperFactory.SettingsHelper.EmailTemplate, HelperFactory.SettingsHelper.ProductTemplate, HelperFactory.SettingsHelper.PriceTemplate, products, total, formFields);
                if (resendOrderId != -1)
                {
                    // Resent orders get a resource prefix above the body so the recipient can tell
                    // them from new ones.
                    email_text = CysaRix_ShopingCart.EmailResend + "<br><br>" + email_text;
                }
                string subject = String.Format(CysaRix_ShopingCart.EmailSubject, HelperFactory.UserName);
                var from = HelperFactory.SettingsHelper.EmailFrom ?? "";
                var toRecipents = new List<string> { email };
                var ccRecipents = new List<string>();
                var bccRecipents = new List<string>();

                // True tells the caller the order was recorded without mail.
                bool hideForm = false;

                if (sendEmail)
                {
                    CysaRix.SharePoint.Common.Utility.Email.SendEmail(toRecipents, ccRecipents, bccRecipents, subject, email_text, from, "", SPContext.Current.Web, null, null, null);
                }
                else
                {
                    hideForm = true;
                }

                // Only these fields are kept in the JSON; description and image are restored from
                // the Products list by GetHistoryItem. Double quotes in titles become single
                // quotes first.
                var htmlProducts = products.Select(i => new HistoryProductData { Id = (int)i.Id, Price = i.Price, Quantity = i.Quantity, Size = i.Size, Title = i.Title.Replace("\"", "'"), Type = i.Type });
                var serializer = new JavaScriptSerializer();

                var item = new HistoryItem
                {
                    Created = DateTime.Now,
                    Email = email_text,
                    SentTo = email,
                    Title = HelperFactory.UserLoginName,
                    History = serializer.Serialize(htmlProducts),
                    A_Approver = approver
                };

                // The row is saved whether or not mail was sent.
                EntityContext.History.InsertOnSubmit(item);
                EntityContext.SubmitChanges();

                // Only new orders clear the cart; a resend leaves the current cart untouched.
                if (resendOrderId == -1)
                {
                    HelperFactory.CartHelper.RemoveAllFromCart();
                }

                return hideForm;
            }
            return false;
        }

        /// <summary>
        /// Returns a deferred query of id and creation time for each order whose Title is the
        /// current login name.
        /// </summary>
        public IEnumerable<HistoryShortItem> GetHistoryItemIds()
        {
            return EntityContext.History.Where(h => h.Title == HelperFactory.UserLoginName).Select(h => new HistoryShortItem
            {
                Id = (int)h.Id,
                Created = (DateTime)h.Created
            });
        }

        public HistoryItem GetHistoryItem(int id)
        {
            // Filtering on Title as well as Id makes another user's order id return null.
            var item = EntityContext.History.Where(h => h.Id == id && h.Title == HelperFactory.UserLoginName).FirstOrDefault();
            if (item != null)
            {
                var serializer = new JavaScriptSerializer();
                var history = serializer.Deserialize<List<HistoryProductData>>(item.History);
                // A null result still gives an empty product list, so callers such as ConfirmOrder
                // can count it.
                if (history == null)
                {
                    item.Products = new List<ProductsItem>();
                }
                else
                {
                    item.Products = history.Select(p => new ProductsItem
                    {
                        Price = p.Price,
                        Quantity = p.Quantity,
                        Size = p.Size,
                        Type = p.Type,
                        Title = p.Title,
                        Id = p.Id
                    }).ToList();

                    item.Products.ForEach(p =>
                    {
                        // Ids of 0 or null have no catalogue entry to look up; if a product is no
                        // longer found, only its stored fields remain.
                        if (p.Id != 0 && p.Id != null)
                        {
                            var product = HelperFactory.ProductHelper.GetProduct((int)p.Id);
                            if (product != null)
                            {
                                p.Description = product.Description;
                                p.ProductImage = product.ProductImage;
                            }
                        }
                    });
                }
            }

            return item;
        }
    }
}
