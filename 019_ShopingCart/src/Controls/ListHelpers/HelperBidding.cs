/*
 * Handles bidding on shop products, stored in SharePoint lists through a LINQ to SharePoint entity
 * context inherited from HelperBase. MakeBid checks a new amount against the highest stored bid
 * and hands valid bids to AddBidding, which checks the bidding window. AddBidding then records the
 * new price and bidder on the product's bidding-info item, inserts a bid row and can email the
 * outbid user. AddBiddingInfo and RemoveBiddingInfo attach or detach that info item, and
 * RemoveBiddingInfo also deletes the product's bid rows. Public methods return StrSuccessResult or
 * StrErrorResult objects for the caller to serialise.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Linq;

using CysaRix.SharePoint.Common;

using ShopingCart.LAYOUTS.Cysarix.ShopingCart;
using ShopingCart.Resource.RunTime;

namespace ShopingCart.Controls.ListHelpers
{
    public  class HelperBidding : HelperBase
    {
        /// <summary>
        /// Static, so one lock is shared by every HelperBidding instance in the process; bids
        /// handled by other processes are not ordered by it.
        /// </summary>
        private static readonly object BidLock = new object();

        public HelperBidding(HelperFactory helperFactory)
            : base(helperFactory)
        {
        }

        /// <summary>
        /// Returns StrErrorResult for a non-positive amount, a bid not above the current maximum,
        /// or any error text from AddBidding, and otherwise a success result that echoes the bid
        /// with its formatted last-bid text.
        /// </summary>
        public object MakeBid(int productId, double amount)
        {
            // A bid of 0 or -5 is refused here, before any list is read or the lock is taken.
            if (amount <= 0)
            {
                return new StrErrorResult(CysaRix_ShopingCart_v1.errBidAmount);
            }
            // Set only inside the elevated lambda, so a null value after it runs means the bid was
            // stored.
            object result = null;
            // The read of the current maximum and the insert run elevated so users without write
            // rights to the bidding lists can bid. The check and insert run under one lock, so
            // near-simultaneous bids in this process are compared one after another.
            lock (BidLock)
            RunElevated(() =>
            {
                BiddingItem currentBidd = GetMaxBidding(productId);
                if (currentBidd != null)
                {
                    // if our bid value is higher than existing then we can add it
                    if (currentBidd.Amount < amount)
                    {
                        var fromDb = AddBidding(productId, amount);

                        if (!String.IsNullOrEmpty(fromDb))
                        {
                            result = new StrErrorResult(fromDb);
                            return;
                        }
                    }
                    else
                    {
                        result = new StrErrorResult(string.Format(CysaRix_ShopingCart_v1.errBidAmount1,
                                                                  Ctx.Formatter.FormatPrice((double)currentBidd.Amount)
                                                        ));
                        return;
                    }
                }
                else
                {   // we have no bids against this product at the moment.so add the first one
                    var fromDb = AddBidding(productId, amount);

                    if (!String.IsNullOrEmpty(fromDb))
                    {
                        result = new StrErrorResult(fromDb);
                    }
                }
            });

            if (result == null)
            {
                return new StrSuccessResult
                {
                    data = new
                    {
                        productId = productId,
                        amount = amount,
                        lastBid = Ctx.Formatter.FormatLastBid(amount)
                    }
                };
            }
            return result;
        }
        /// <summary>
        /// Will return error string or null if succesful.
        /// </summary>
        public string AddBidding(int productId, double amount)
        {
            {

                ProductsItem productItem = Ctx.Products.GetProduct(productId);

                if (productItem != null && productItem.BiddingInfo != null)
                {
                    BiddingInfoItem bidding = productItem.BiddingInfoItem.SingleOrDefault();

                    if (bidding != null)
                    {
                        if (!bidding.IsStarted)
                        {
                            return String.Format(CysaRix_ShopingCart_v1.errBidTime, bidding.StartDate);
                        }

                        if (bidding.IsOver)
                        {
                            return String.Format(CysaRix_ShopingCart_v1.errBidTime1, bidding.EndDate);
                        }
                        // Captured before the info item is overwritten, so the notification goes
                        // to the user who has just been outbid.
                        int? oldBidderId = bidding.BidderId;
                        string oldBidderName = bidding.BidderImnName;

                        bidding.CurrentPrice = amount;
                        bidding.BidderId = Ctx.Perm.OriginalUser.ID;
                        // we need this submit to change all other user property fields automatically
                        EntityContext.SubmitChanges();

                        BiddingItem newItem = new BiddingItem()
                        {
                            Amount = amount,
                            Product = productItem,
                        };
                        // Owner is the original requesting user, not the elevated account doing
                        // the write.
                        newItem.SetItemOwner(Ctx.Perm.OriginalUser);
                        EntityContext.Bidding.InsertOnSubmit(newItem);
                        // A second submit stores the bid row, so a failure here leaves the price
                        // already raised by the first submit.
                        EntityContext.SubmitChanges();
                        if (Ctx.Settings.IsSendBiddingEmailEnabled)
                        {
                            // Any exception while notifying is swallowed, so a failed email never
                            // undoes or reports against the stored bid.
                            try
                            {
                                // notify by email old bidder about new one
                                SPFieldUserValue oldBidder = new SPFieldUserValue(SPContext.Current.Web, oldBidderId.Value, oldBidderName);
                                if (oldBidder.User != null)
                                {
                                    string oldBidderEmail = oldBidder.User.Email;
                                    if (!String.IsNullOrEmpty(oldBidderEmail))
                                    {
                                        string body = Ctx.Formatter.FormatBiddingEmail(Ctx.Settings.EmailBiddingTemplate, productItem.Title);
                                        string subject = CysaRix_ShopingCart_v1.lblNewBid;
                                        string from = Ctx.Settings.EmailFrom ?? "";
                                        Utility.Email.SendEmail(new List<string> { oldBidderEmail }, new List<string>(), new List<string>(),
                                                                subject, body, from, "", SPContext.Current.Web, null, null, null);
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                        return null;
                    }
                }
            }
            // Reached when the product is missing, has no BiddingInfo link, or the link yields no
            // item.
            return "Product does not exist or has bidding switched off.";
        }

        /// <summary>
        /// Returns the bid with the largest Amount for the product, or null when it has none;
        /// MakeBid relies on null meaning first bid.
        /// </summary>
        public BiddingItem GetMaxBidding(int productId)
        {
            return EntityContext.Bidding.Where(b => b.Product.Id == productId).OrderByDescending(b => b.Amount).Take(1)
                .ToList().FirstOrDefault();

        }

        /// <summary>
        /// Reuses an existing info row for the product if one is found, otherwise creates one
        /// titled "-", then links it and submits once so info.Id is set for the result.
        /// </summary>
        public object AddBiddingInfo(int productId)
        {
            var productItem = Ctx.Products.GetProduct(productId);

            if (productItem != null && productItem.BiddingInfo == null)
            {
                var info = EntityContext.BiddingInfo.Where(b => b.Product.Id == productId).FirstOrDefault();

                if(info == null)
                {
                    info = new BiddingInfoItem()
                    {
                        Product = productItem,
                        Title = "-",
                    };
                    EntityContext.BiddingInfo.InsertOnSubmit(info);
                }

                productItem.BiddingInfo = info ;

                EntityContext.SubmitChanges();

                return new StrSuccessResult()
                {
                    data = new
                    {
                        id = info.Id,
                    }
                };
            }
            // Also returned when the product already has bidding info linked.
            return new StrErrorResult("Product does not exist or already has bidding info attached.");
        }
        /// <summary>
        /// Deletes every info and bid row for the product and clears the link in one submit; it
        /// returns success even when nothing matched or the product is missing.
        /// </summary>
        public object RemoveBiddingInfo(int productId)
        {
            var biddingsInfos = EntityContext.BiddingInfo.Where(b => b.Product.Id == productId);
            EntityContext.BiddingInfo.DeleteAllOnSubmit(biddingsInfos);

            var biddings = EntityContext.Bidding.Where(b => b.Product.Id == productId);
            EntityContext.Bidding.DeleteAllOnSubmit(biddings);

            var prod = Ctx.Products.GetProduct(productId);
            if (prod != null)
            {
                prod.BiddingInfo = null;
            }

            EntityContext.SubmitChanges();
            return new StrSuccessResult();
        }

        /// <summary>
        /// Builds one OR of equality tests, so an item is returned when its Id equals any of the
        /// given ids.
        /// </summary>
        public IEnumerable<BiddingInfoItem> GetBiddingInfos(IEnumerable<int?> ids)
        {
            return EntityContext.BiddingInfo.Where(BuildOrExpressionEqual<BiddingInfoItem, int?>(t => t.Id, ids));
        }
    }
}
