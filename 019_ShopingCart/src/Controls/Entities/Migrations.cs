/*
 * Creates or updates the SharePoint lists behind the shopping cart in the current web, seeds
 * default settings and templates, and back-fills two filter columns on existing products.
 * Migration1 does all of this in one pass. Each private extension method below first checks for an
 * existing list, field or view column, adds it only when missing, and then reapplies the wanted
 * properties, so a rerun on an upgraded site changes settings instead of failing on duplicates.
 * Order matters: every list is obtained first so lookups can point at it, and product fields must
 * exist before the entity context writes PriceForFiltering and the item loop copies descriptions.
 */
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint;
using System;
using System.Linq;
using ShopingCart.Resource.RunTime;

namespace ShopingCart.Controls.Entities
{
    public static class Migrations
    {
        /// <summary>
        /// Runs the whole schema and data migration against SPContext.Current.Web, so it needs a
        /// request context and a user allowed to create lists and fields. Any exception is rethrown
        /// after unsafe updates are switched off again.
        /// </summary>
        public static void Migration1()
        {
            try
            {
                // Needed because lists, fields and items are written during the request; the
                // finally block turns it off even when a step throws.
                SPContext.Current.Web.AllowUnsafeUpdates = true;

                // Supplies the settings lookups and the entity context used for the seeded items
                // and for the price update further down.
                HelperFactory ctx = new HelperFactory();

                /* Product list */
                SPList productsList = SPContext.Current.Web.AddList("Products");
                // Every list is fetched or created up front, so the lookup fields added later can
                // reference any of them by ID whatever order their columns are configured in.
                SPView productsView = productsList.DefaultView;

                SPList categoryList = SPContext.Current.Web.AddList("Category");
                SPView categoryView = categoryList.DefaultView;

                SPList subCategoryList = SPContext.Current.Web.AddList("Subcategory");
                SPView subCategoryView = subCategoryList.DefaultView;

                SPList biddingList = SPContext.Current.Web.AddList("Bidding");
                SPView biddingView = biddingList.DefaultView;

                SPList biddingInfoList = SPContext.Current.Web.AddList("BiddingInfo");
                SPView biddingInfoView = biddingInfoList.DefaultView;

                SPList cartList = SPContext.Current.Web.AddList("Cart");
                SPView cartView = cartList.DefaultView;

                SPList settingsList = SPContext.Current.Web.AddList("Settings");
                SPView settingsView = settingsList.DefaultView;

                SPList templatesList = SPContext.Current.Web.AddList("Templates");
                SPView templatesView = templatesList.DefaultView;

                SPList approversList = SPContext.Current.Web.AddList("Approvers");
                SPView approversView = approversList.DefaultView;

                SPList historyList = SPContext.Current.Web.AddList("History");
                SPView historyView = historyList.DefaultView;

                SPList paypalList = SPContext.Current.Web.AddList("PayPal");
                SPView paypalView = paypalList.DefaultView;

                SPList stockList = SPContext.Current.Web.AddList("Stock");
                SPView stockView = stockList.DefaultView;
                /* Product list [Stock] */
                stockList.AddNumericField(true, true, stockView, "ProductId", SPNumberFormatTypes.NoDecimal);
                stockList.AddTextField(true, true, stockView, "PSize");
                stockList.AddTextField(true, true, stockView, "PType");
                stockList.AddNumericField(true, true, stockView, "Stock", SPNumberFormatTypes.NoDecimal);
                // These are standard SPList item-level rules: ReadSecurity 1 lets users read all
                // items and 2 only their own, while WriteSecurity 4 allows no item edits by users
                // without list-management rights and 2 limits edits to their own items. Each list
                // below sets such a pair.
                stockList.ReadSecurity = 1;
                stockList.WriteSecurity = 4;
                stockList.Update();
                // Columns added to a view are only saved by the view's own Update, so every list's
                // Update here is followed by one on its default view.
                stockView.Update();

                /* Product list [PayPal] */
                paypalList.AddTextField(true, true, paypalView, "Value");
                paypalList.ReadSecurity = 2;
                paypalList.WriteSecurity = 4;
                paypalList.Update();
                paypalView.Update();

                /* Product list [History] */
                historyList.AddTextField(true, true, historyView, "Status");
                // PaymentDetails is a plain, compatible-mode multi-line field of four lines.
                historyList.AddNoteField(true, true, historyView, "PaymentDetails", SPRichTextMode.Compatible, 4);
                historyList.ReadSecurity = 2;
                historyList.WriteSecurity = 4;
                historyList.Update();
                historyView.Update();

                /* Product list [Approvers] */
                approversList.ReadSecurity = 1;
                approversList.WriteSecurity = 4;
                approversList.Update();
                approversView.Update();

                /* Product list [Settings] */
                settingsList.ReadSecurity = 1;
                settingsList.WriteSecurity = 4;
                // Usage must already exist on Settings, because ShowFieldInForm reads it through
                // the field indexer, which throws for an unknown name; here it is shown in the
                // forms, unhidden and added to the default view.
                settingsList.ShowFieldInForm(settingsView, "Usage", true);
                settingsView.AddViewField("Usage");
                settingsList.Update();
                settingsView.Update();

                /* Product list [Templates] */
                templatesList.ReadSecurity = 1;
                templatesList.WriteSecurity = 4;
                templatesList.ShowFieldInForm(templatesView, "Usage", true);
                templatesView.AddViewField("Usage");
                templatesList.Update();
                templatesView.Update();

                /* Product list [EmailClientTemplate] */
                if (ctx.Settings.GetTemplatesItem("EmailClientTemplate") == null)
                {
                    // Each default setting or template is inserted only when no item with that
                    // Title exists, so values an administrator has since changed are kept on
                    // reruns. Inserts are only queued on the entity context and are written
                    // together at the next SubmitChanges.
                    ctx.EntityContext.Templates.InsertOnSubmit(
                        new TemplatesItem()
                        {
                            Title = "EmailClientTemplate",
                            Usage = "",
                            Value = "Order has been sent."
                        });
                }

                /* Product list [EnableBiddingEmail] */
                if (ctx.Settings.GetSettingsItem("EnableBiddingEmail") == null)
                {
                    ctx.EntityContext.Settings.InsertOnSubmit(
                        new SettingsItem()
                        {
                            Title = "EnableBiddingEmail",
                            Usage = "",
                            Value = "Yes"
                        });
                }

                /* Product list [EmailBiddingTemplate] */
                if (ctx.Settings.GetTemplatesItem("EmailBiddingTemplate") == null)
                {
                    ctx.EntityContext.Templates.InsertOnSubmit(
                        new TemplatesItem()
                        {
                            Title = "EmailBiddingTemplate",
                            Usage = "",
                            Value = "New bid for $PRODUCT$."
                        });
                }

                /* Product list [EnableBidding] */
                if (ctx.Settings.GetSettingsItem("EnableBidding") == null)
                {
                    // Usage for this and some later settings comes from the resource class; the
                    // other seeded entries keep an empty Usage.
                    ctx.EntityContext.Settings.InsertOnSubmit(
                        new SettingsItem()
                        {
                            Title = "EnableBidding",
                            Usage = CysaRix_ShopingCart_v1.lblSettBidding,
                            Value = "Yes"
                        });
                }

                /* Product list [EnableEmail] */
                if (ctx.Settings.GetSettingsItem("EnableEmail") == null)
                {
                    ctx.EntityContext.Settings.InsertOnSubmit(
                        new SettingsItem()
                        {
                            Title = "EnableEmail",
                            Usage = CysaRix_ShopingCart_v1.lblSettSendEmail,
                            Value = "Yes"
                        });
                }

                /* Product list [EnableClientEmail] */
                if (ctx.Settings.GetSettingsItem("EnableClientEmail") == null)
                {
                    ctx.EntityContext.Settings.InsertOnSubmit(
                        new SettingsItem()
                        {
                            Title = "EnableClientEmail",
                            Usage = CysaRix_ShopingCart_v1.lblSettSendEmailClient,
                            Value = "Yes"
                        });
                }

                /* Product list [EnablePayPal] */
                if (ctx.Settings.GetSettingsItem("EnablePayPal") == null)
                {
                    ctx.EntityContext.Settings.InsertOnSubmit(
                        new SettingsItem()
                        {
                            Title = "EnablePayPal",
                            Usage = "",
                            Value = "Yes"
                        });
                }

                /* Product list [EnableStock] */
                if (ctx.Settings.GetSettingsItem("EnableStock") == null)
                {
                    ctx.EntityContext.Settings.InsertOnSubmit(
                        new SettingsItem()
                        {
                            Title = "EnableStock",
                            Usage = "",
                            Value = "Yes"
                        });
                }

                /* Product list [ProductsPerPage] */
                if (ctx.Settings.GetSettingsItem("ProductsPerPage") == null)
                {
                    // Stored as the text "10", since every seeded setting value is a string.
                    ctx.EntityContext.Settings.InsertOnSubmit(
                        new SettingsItem()
                        {
                            Title = "ProductsPerPage",
                            Usage = CysaRix_ShopingCart_v1.lblSettProductsPerPage,
                            Value = "10"
                        });
                }

                /* Product list [EnableNewDesign] */
                if (ctx.Settings.GetSettingsItem("EnableNewDesign") == null)
                {
                    ctx.EntityContext.Settings.InsertOnSubmit(
                        new SettingsItem()
                        {
                            Title = "EnableNewDesign",
                            Usage = CysaRix_ShopingCart_v1.lblSettEnableNewDesign,
                            Value = "Yes"
                        });
                }

                // Writes all queued Settings and Templates inserts in one batch before the
                // remaining lists are configured.
                ctx.EntityContext.SubmitChanges();

                /* Product list [Category] */
                categoryList.ReadSecurity = 1;
                categoryList.WriteSecurity = 4;
                categoryList.Update();
                categoryView.Update();

                /* Product list [Subcategory] */
                subCategoryList.ReadSecurity = 1;
                subCategoryList.WriteSecurity = 4;
                subCategoryList.Update();
                subCategoryView.Update();

                /* Product list [Bidding] */
                biddingView.AddViewField("Created");
                biddingView.AddViewField("Author");
                // The built-in Created and Author columns are added to the Bidding view just
                // above, each only when not already shown. The lookup displays the product's
                // Title; AddLookupField turns that display name into the target list's internal
                // name.
                biddingList.AddLookupField(true, true, biddingView, "Product", productsList, "Title");
                biddingList.AddNumericField(true, true, biddingView, "Amount", SPNumberFormatTypes.TwoDecimals);
                biddingList.ReadSecurity = 2;
                biddingList.WriteSecurity = 4;
                biddingList.Update();
                biddingView.Update();

                biddingInfoList.AddLookupField(true, true, biddingInfoView, "Product", productsList, "Title");

                biddingInfoList.AddDateTimeField(true, true, biddingInfoView, "StartDate", SPDateTimeFieldFormatType.DateTime);
                biddingInfoList.AddDateTimeField(true, true, biddingInfoView, "EndDate", SPDateTimeFieldFormatType.DateTime);
                biddingInfoList.AddNumericField(true, true, biddingInfoView, "InitialPrice", SPNumberFormatTypes.TwoDecimals);
                biddingInfoList.AddNumericField(true, true, biddingInfoView, "CurrentPrice", SPNumberFormatTypes.TwoDecimals);
                // Bidder is optional but still shown in the view and forms, unlike the required
                // fields above.
                biddingInfoList.AddUserField(false, true, biddingInfoView, "Bidder");

                // Title already exists on every generic list, so this call only clears its
                // Required flag and hides it from the new and edit forms; it is not added to the
                // view because the field is not newly created.
                biddingInfoList.AddTextField(false, false, biddingInfoView, "Title");

                biddingInfoList.ReadSecurity = 1;
                biddingInfoList.WriteSecurity = 4;
                biddingInfoList.Update();
                biddingInfoView.Update();

                /* Property list [Bidding] */
                productsList.AddLookupField(false, false, productsView, "BiddingInfo", biddingInfoList, "Title");

                /* Product List [PriceForFiltering] */
                productsList.AddNoteField(true, true, productsView, "Description", SPRichTextMode.FullHtml, 16);
                // Prices is made visible in the forms by this call, but the ShowFieldInForm call
                // below hides it again, so the later call decides its final visibility.
                productsList.AddNoteField(false, true, productsView, "Prices", SPRichTextMode.Compatible, 6);
                // Required but kept out of the forms and the view; its values are set by the price
                // loop below rather than typed in by users.
                productsList.AddNumericField(true, false, productsView, "Price (For Filtering)", SPNumberFormatTypes.TwoDecimals);
                productsList.AddNoteField(true, true, productsView, "Description (For Filtering)", SPRichTextMode.Compatible, 16);
                // Sizes, Types and Prices must already exist on Products. Hiding them also removes
                // them from the default view.
                productsList.ShowFieldInForm(productsView, "Sizes", false);
                productsList.ShowFieldInForm(productsView, "Types", false);
                productsList.ShowFieldInForm(productsView, "Prices", false);
                productsList.ReadSecurity = 1;
                productsList.WriteSecurity = 4;
                productsList.Update();
                productsView.Update();

                /* Product List [updating] */
                ctx.EntityContext.Products.ToList().ForEach(item =>
                {
                    // A "-" is appended to the size and type lists so combinations without a size
                    // or type are tried too; the first size/type pair, in list order, with a
                    // positive price becomes PriceForFiltering. For example, with sizes S, "-" and
                    // types Red, "-", if S/Red prices at 0 and S/"-" at 5, the value is 5 and no
                    // later pair is checked. If no pair is positive, the stored value is left as
                    // it was.
                    var p = new ShopingCart.ControlTemplates.ProductsEntity(ctx, item);
                    p.SizesList.Add("-");
                    p.TypesList.Add("-");
                    foreach (var size in p.SizesList)
                    {
                        foreach (var type in p.TypesList)
                        {
                            var res = p.GetProductPrice(size, type);
                            if (res > 0)
                            {
                                item.PriceForFiltering = res;
                                // This break only leaves the type loop; the check after it stops
                                // the size loop once a price is set.
                                break;
                            }
                        }
                        if (item.PriceForFiltering > 0 && item.PriceForFiltering != null)
                            break;
                    }
                });

                // Persists the PriceForFiltering values set on the tracked product entities.
                ctx.EntityContext.SubmitChanges();

                // Products is read again through the server object model so each item's full-HTML
                // Description can be copied into the filter column.
                var spList = SPContext.Current.Web.Lists.TryGetList("Products");
                var F_Descr = Utility.GetFieldByDisplayName(spList.Fields, "Description");
                var F_Descr_Filter = Utility.GetFieldByDisplayName(spList.Fields, "Description (For Filtering)");

                var spItems = spList.Items;
                foreach (SPListItem item in spItems)
                {
                    // GetFieldValueAsText turns the rich-text value into its text form, and Update
                    // is called for each item, so products are saved one by one.
                    item[F_Descr_Filter.Id] = F_Descr.GetFieldValueAsText(item[F_Descr.Id]);
                    item.Update();
                }

                // Cart list
                cartView.AddViewField("Author");
                // Cart items are limited to each user's own items for both reading and writing,
                // and the Author column in the view shows who owns each item.
                cartList.ReadSecurity = 2;
                cartList.WriteSecurity = 2;
                cartList.Update();
                cartView.Update();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Kept in its own try so a failure while resetting does not replace the exception
                // from the main block.
                try
                {
                    SPContext.Current.Web.AllowUnsafeUpdates = false;
                }
                catch { }
            }
        }

        /// <summary>
        /// Ensures a multi-line text field exists. The field joins the view only when it is
        /// created, while Required, form visibility, rich-text mode and line count are reapplied on
        /// every call. addToView drives both the view on creation and ShowInNewForm/ShowInEditForm.
        /// </summary>
        static void AddNoteField(this SPList list, bool required, bool addToView, SPView view, string name,
            SPRichTextMode mode, int numberOfLines)
        {
            if (!list.FieldExists(name))
            {
                list.Fields.Add(name, SPFieldType.Note, required);
                if (addToView)
                {
                    view.ViewFields.Add(name);
                }
            }

            var field = (SPFieldMultiLineText)list.Fields[name];
            field.Required = required;
            field.ShowInEditForm = field.ShowInNewForm = addToView;
            field.RichTextMode = mode;
            field.NumberOfLines = numberOfLines;
            field.Update();
        }

        /// <summary>
        /// Single-line text version of the same pattern; on an existing field only Required and
        /// form visibility change.
        /// </summary>
        static void AddTextField(this SPList list, bool required, bool addToView, SPView view, string name)
        {
            if (!list.FieldExists(name))
            {
                list.Fields.Add(name, SPFieldType.Text, required);
                if (addToView)
                {
                    view.ViewFields.Add(name);
                }
            }

            var field = (SPFieldText)list.Fields[name];
            field.Required = required;
            field.ShowInEditForm = field.ShowInNewForm = addToView;
            field.Update();
        }

        /// <summary>
        /// Number version; precition becomes the display format, for example NoDecimal for stock
        /// counts and TwoDecimals for prices.
        /// </summary>
        static void AddNumericField(this SPList list, bool required, bool addToView, SPView view, string name,
            SPNumberFormatTypes precition)
        {
            if (!list.FieldExists(name))
            {
                list.Fields.Add(name, SPFieldType.Number, required);
                if (addToView)
                {
                    view.ViewFields.Add(name);
                }
            }

            var field = (SPFieldNumber)list.Fields[name];
            field.ShowInEditForm = field.ShowInNewForm = addToView;
            field.Required = required;
            field.DisplayFormat = precition;
            field.Update();
        }

        /// <summary>
        /// User version; it sets nothing beyond Required and form visibility.
        /// </summary>
        static void AddUserField(this SPList list, bool required, bool addToView, SPView view, string name)
        {
            if (!list.FieldExists(name))
            {
                list.Fields.Add(name, SPFieldType.User, required);
                if (addToView)
                {
                    view.ViewFields.Add(name);
                }
            }
            var field = (SPFieldUser)list.Fields[name];
            field.ShowInEditForm = field.ShowInNewForm = addToView;
            field.Required = required;
            field.Update();
        }

        /// <summary>
        /// DateTime version; mode chooses between date only and date with time, and both callers
        /// here use DateTime.
        /// </summary>
        static void AddDateTimeField(this SPList list, bool required, bool addToView, SPView view, string name, SPDateTimeFieldFormatType mode)
        {
            if (!list.FieldExists(name))
            {
                list.Fields.Add(name, SPFieldType.DateTime, required);
                if (addToView)
                {
                    view.ViewFields.Add(name);
                }
            }

            var field = (SPFieldDateTime)list.Fields[name];
            field.ShowInEditForm = field.ShowInNewForm = addToView;
            field.Required = required;
            field.DisplayFormat = mode;
            field.Update();
        }

        /// <summary>
        /// Lookup version: the target list is bound by its ID only when the field is created, while
        /// the displayed column is reset on every call from lookupField, a name resolved through
        /// the target list's field indexer to its internal name.
        /// </summary>
        static void AddLookupField(this SPList list, bool required, bool addToView, SPView view, string name, SPList lookupList, string lookupField)
        {
            if (!list.FieldExists(name))
            {
                list.Fields.AddLookup(name, lookupList.ID, required);
                if (addToView)
                {
                    view.ViewFields.Add(name);
                }
            }
            var field = (SPFieldLookup)list.Fields[name];
            field.ShowInEditForm = field.ShowInNewForm = addToView;
            field.Required = required;
            field.LookupField = lookupList.Fields[lookupField].InternalName;
            field.Update();
        }

        /// <summary>
        /// Adds a column only when its name is not already listed, so reruns leave no duplicates;
        /// the caller must still update the view.
        /// </summary>
        static void AddViewField(this SPView view, string fieldName)
        {
            if (!view.ViewFields.ToStringCollection().Contains(fieldName))
            {
                view.ViewFields.Add(fieldName);
            }
        }

        /// <summary>
        /// Returns the list with this title, first creating it as a generic list with a fixed
        /// description when TryGetList finds none.
        /// </summary>
        static SPList AddList(this SPWeb web, string listName)
        {
            if (web.Lists.TryGetList(listName) == null)
            {
                web.Lists.Add(listName, "Shopping cart list.", SPListTemplateType.GenericList);
            }
            return web.Lists[listName];
        }

        /// <summary>
        /// The Fields indexer throws when no field matches, so any exception is taken to mean the
        /// field is absent.
        /// </summary>
        static bool FieldExists(this SPList list, string fieldName)
        {
            try
            {
                var f = list.Fields[fieldName];
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Sets form visibility and the Hidden flag together, and the field must already exist.
        /// Hiding also removes the field from the view, but showing does not add it, so callers
        /// pair it with AddViewField.
        /// </summary>
        static void ShowFieldInForm(this SPList list, SPView view, string name, bool show)
        {
            var f = list.Fields[name];
            f.ShowInEditForm = f.ShowInNewForm = show;

            // A field shown in the forms is not hidden, and one kept out of them is.
            f.Hidden = !show;
            if (!show && view.ViewFields.Exists(name))
            {
                view.ViewFields.Delete(name);
            }
            f.Update();
        }
    }
}
