/*
 * Loads the shop's stored configuration from three entity lists (Templates, Settings and PayPal),
 * where each row is a Title/Value pair, exposes it as public fields and properties, and writes
 * changes back. The constructor fills the template and general-settings fields once through Init,
 * so every get or save method works on values read at construction. PayPal values are read lazily
 * on the first GetPayPalSettings call and cached in PayPalSetts. Save methods first find or queue
 * each keyed row, assign its Value, and then call EntityContext.SubmitChanges once, so inserts and
 * updates reach the list together. On/off options are stored as "Yes" or null, and any non-empty
 * stored value reads back as true.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Linq;

namespace ShopingCart.Controls.ListHelpers
{
    public class HelperSettings : HelperBase
    {
        /// <summary>
        /// Row Titles looked up in the Settings and Templates lists; a row whose Title matches none
        /// of these is ignored when loading.
        /// </summary>
        public const String KeyOrderNowTemplate = "OrderNowTemplate";
        public const String KeyVendorEmail = "VendorEmail";
        public const String KeyEmailFrom = "EmailFrom";
        public const String KeyProductsPerPage = "ProductsPerPage";
        public const String KeyEnableNewDesign = "EnableNewDesign";
        public const String KeyEmailTemplate = "EmailTemplate";
        public const String KeyEmailClientTemplate = "EmailClientTemplate";
        public const String KeyEmailBiddingTemplate = "EmailBiddingTemplate";
        public const String KeyProductTemplate = "ProductTemplate";
        public const String KeyPriceTemplate = "PriceTemplate";

        public const String KeyEnableBidding = "EnableBidding";
        public const String KeyEnableEmail = "EnableEmail";
        public const String KeyEnableEmailClient = "EnableClientEmail";
        public const String KeyEnableEmailBidding = "EnableBiddingEmail";

        public const String KeyEnablePayPal = "EnablePayPal";
        public const String KeyEnableStock = "EnableStock";
        /// <summary>
        /// Keys from here on are Titles of rows in the PayPal list, not in Settings.
        /// </summary>
        public const String KeyIsSandbox = "IsSandbox";
        public const String KeyEndpointSB = "EndpointSB";
        public const String KeyHostSB = "HostSB";
        public const String KeyEndpointLive = "EndpointLive";
        public const String KeyHostLive = "HostLive";
        public const String KeyAPIUserName = "APIUserName";
        public const String KeyAPIPassword = "APIPassword";
        public const String KeyAPISignature = "APISignature";
        public const String KeyBrandName = "BrandName";
        public const String KeyCurrencyCode = "CurrencyCode";
        public const String KeyTimeout = "Timeout";

        /// <summary>
        /// Item ids of the email template rows, set by Init; they stay 0 when the matching
        /// Templates row is absent.
        /// </summary>
        public Int32 EmailTemplateId;
        public Int32 EmailClientTemplateId;
        public Int32 EmailBiddingTemplateId;

        /// <summary>
        /// Each flag is true only when its Settings row exists and holds a non-empty Value, so a
        /// missing row leaves the flag false.
        /// </summary>
        public Boolean IsNewDesignEnabled { get; set; }
        public Boolean IsBiddingEnabled { get; set; }
        public Boolean IsSendEmailEnabled { get; set; }
        public Boolean IsSendClientEmailEnabled { get; set; }
        public Boolean IsSendBiddingEmailEnabled { get; set; }

        public Boolean IsPayPalEnabled { get; set; }
        public Boolean IsStockEnabled { get; set; }
            
        /// <summary>
        /// Default to "" so that a missing list row leaves an empty string rather than null.
        /// </summary>
        public String EmailTemplate = "";
        public String EmailClientTemplate = "";
        public String EmailBiddingTemplate = "";
        public String ProductTemplate = "";
        public String OrderNowTemplate = "";
        public String PriceTemplate = "";
        
        public String VendorEmail = "";
        public String EmailFrom = "";
        /// <summary>
        /// Held exactly as stored, with no parsing to a number.
        /// </summary>
        public String ProductsPerPage = "";

        /// <summary>
        /// Filled by the first GetPayPalSettings call; later calls return this same object without
        /// rereading the list.
        /// </summary>
        public WebMethods.StrPayPalSettings PayPalSetts { get; set; }

        /// <summary>
        /// If the first Init throws, SharePointless.Reset is called and Init runs once more; an
        /// exception from that second attempt is not caught and leaves the constructor.
        /// </summary>
        public HelperSettings( HelperFactory helperFactory )
            : base( helperFactory )
        {
            try
            {
                Init();
            }
            catch( Exception ex )
            {
                SharePointless.Reset();
                Init();
            }
        }
        
        /// <summary>
        /// Builds its result from the values loaded at construction, so changes saved later through
        /// SaveGenSettings on this instance are not reflected here.
        /// </summary>
        public Object GetGenSettings()
        {
            return new LAYOUTS.Cysarix.ShopingCart.StrSuccessResult
            {
                data = new WebMethods.StrGenSettings
                {
                    SendEmail = IsSendEmailEnabled,
                    SendEmailClient = IsSendClientEmailEnabled,
                    SendEmailBidding = IsSendBiddingEmailEnabled,
                    VendorEmail = VendorEmail,
                    SendFrom = EmailFrom,
                    ProductsPerPage = ProductsPerPage,
                    EnableBidding = IsBiddingEnabled,
                    EnablePayPal = IsPayPalEnabled,
                    EnableStock = IsStockEnabled,
                    EnableNewDesign = IsNewDesignEnabled
                }
            };
        }

        /// <summary>
        /// Every key is ensured before any change is submitted, and a missing row is queued for
        /// insert with its Title set; the single SubmitChanges at the end writes all ten values
        /// together. Flags become "Yes" when true and null when false, which Init reads back
        /// through String.IsNullOrEmpty.
        /// </summary>
        public Object SaveGenSettings( WebMethods.StrGenSettings settings )
        {
            var enableEmail = EnsureSettingsItem( KeyEnableEmail );
            if( enableEmail != null )
                enableEmail.Value = settings.SendEmail ? "Yes" : null;

            var enableEmailClient = EnsureSettingsItem( KeyEnableEmailClient );
            if( enableEmailClient != null )
                enableEmailClient.Value = settings.SendEmailClient ? "Yes" : null;

            var enableEmailBidding = EnsureSettingsItem( KeyEnableEmailBidding );
            if( enableEmailBidding != null )
                enableEmailBidding.Value = settings.SendEmailBidding ? "Yes" : null;
            
            var enableBidding = EnsureSettingsItem( KeyEnableBidding );
            if( enableBidding != null )
                enableBidding.Value = settings.EnableBidding ? "Yes" : null;

            var enablePayPal = EnsureSettingsItem( KeyEnablePayPal );
            if( enablePayPal != null )
                enablePayPal.Value = settings.EnablePayPal ? "Yes" : null;

            var enableStock = EnsureSettingsItem( KeyEnableStock );
            if( enableStock != null )
                enableStock.Value = settings.EnableStock ? "Yes" : null;

            var vendorEmail = EnsureSettingsItem( KeyVendorEmail );
            // The string values are stored as given, untrimmed; Init trims VendorEmail and
            // EmailFrom only when reading them back.
            if( vendorEmail != null )
                vendorEmail.Value = settings.VendorEmail;

            var sendFrom = EnsureSettingsItem( KeyEmailFrom );
            if( sendFrom != null )
                sendFrom.Value = settings.SendFrom;

            var perPage = EnsureSettingsItem( KeyProductsPerPage );
            if( perPage != null )
                perPage.Value = settings.ProductsPerPage;

            var newDesign = EnsureSettingsItem( KeyEnableNewDesign );
            if( newDesign != null )
                newDesign.Value = settings.EnableNewDesign ? "Yes" : null;

            // Persists both the rows queued for insert by EnsureSettingsItem and the Value changes
            // made above.
            EntityContext.SubmitChanges();
            return new LAYOUTS.Cysarix.ShopingCart.StrSuccessResult();
        }

        /// <summary>
        /// Wraps the cached or newly read PayPal settings in a success result.
        /// </summary>
        public Object GetPayPalSettingsWB()
        {
            return new LAYOUTS.Cysarix.ShopingCart.StrSuccessResult {data= GetPayPalSettings()};
        }

        public WebMethods.StrPayPalSettings GetPayPalSettings()
        {
            if (PayPalSetts != null)
                return PayPalSetts;

            PayPalSetts = new WebMethods.StrPayPalSettings();
            // The list is read inside RunElevated, and the object is assigned to PayPalSetts
            // before the read, so the cache holds a partly filled object if the read throws.
            RunElevated( delegate()
            {
                var payPal = EntityContext.PayPal;
                // When several rows share a Title, the last one enumerated wins, because each
                // match overwrites the earlier value.
                foreach( var item in payPal )
                {
                    switch( item.Title )
                    {
                        case KeyIsSandbox:
                            // For example, a stored "Yes" gives true, while a null or "" Value
                            // gives false.
                            PayPalSetts.IsSandbox = !String.IsNullOrEmpty( item.Value );
                            break;
                        case KeyEndpointSB:
                            PayPalSetts.EndPointSB = item.Value;
                            break;
                        case KeyHostSB:
                            PayPalSetts.HostSB = item.Value;
                            break;
                        case KeyEndpointLive:
                            PayPalSetts.EndPointLive = item.Value;
                            break;
                        case KeyHostLive:
                            PayPalSetts.HostLive = item.Value;
                            break;
                        case KeyAPIUserName:
                            PayPalSetts.APIUsername = item.Value;
                            break;
                        case KeyAPIPassword:
                            PayPalSetts.APIPassword = item.Value;
                            break;
                        case KeyAPISignature:
                            PayPalSetts.APISignature = item.Value;
                            break;
                        case KeyBrandName:
                            PayPalSetts.BrandName = item.Value;
                            break;
                        case KeyCurrencyCode:
                            PayPalSetts.CurrencyCode = item.Value;
                            break;
                        case KeyTimeout:
                            PayPalSetts.Timeout = item.Value.ParseAsInt();
                            break;
                    }
                }
            });

            return PayPalSetts;
        }

        /// <summary>
        /// Runs elevated like the read; GetPayPalItem queues any missing row for insert, so all
        /// eleven keys exist in the list after SubmitChanges.
        /// </summary>
        public Object SavePayPalSetts( WebMethods.StrPayPalSettings settings )
        {
            RunElevated( delegate()
            {
                var isSandbox = GetPayPalItem( KeyIsSandbox );
                // Same "Yes"/null encoding as the general flags, decoded by GetPayPalSettings.
                isSandbox.Value = settings.IsSandbox ? "Yes" : null;

                var endpointSB = GetPayPalItem( KeyEndpointSB );
                endpointSB.Value = settings.EndPointSB;

                var hostSB = GetPayPalItem( KeyHostSB );
                hostSB.Value = settings.HostSB;

                var endpointLive = GetPayPalItem( KeyEndpointLive );
                endpointLive.Value = settings.EndPointLive;

                var hostLive = GetPayPalItem( KeyHostLive );
                hostLive.Value = settings.HostLive;

                var apiUser = GetPayPalItem( KeyAPIUserName );
                apiUser.Value = settings.APIUsername;

                var apiPass = GetPayPalItem( KeyAPIPassword );
                apiPass.Value = settings.APIPassword;

                var apiSign = GetPayPalItem( KeyAPISignature );
                apiSign.Value = settings.APISignature;

                var brandName = GetPayPalItem( KeyBrandName );
                brandName.Value = settings.BrandName;

                var currencyCode = GetPayPalItem( KeyCurrencyCode );
                currencyCode.Value = settings.CurrencyCode;

                var timeout = GetPayPalItem( KeyTimeout );
                // Timeout is written as its decimal text, which GetPayPalSettings reads back
                // through ParseAsInt.
                timeout.Value = settings.Timeout.ToString();

                // Submitted inside the elevated delegate, so the inserts and updates are written
                // under the same elevated run as the reads.
                EntityContext.SubmitChanges();
            });

            return new LAYOUTS.Cysarix.ShopingCart.StrSuccessResult();
        }

        /// <summary>
        /// Only the OrderNowTemplate row is written; the OrderNowTemplate field loaded at
        /// construction keeps its old value on this instance.
        /// </summary>
        public Object SaveOrderNowTemplate( WebMethods.StrSaveOrderNow model )
        {
            var template = EnsureSettingsItem( KeyOrderNowTemplate );
            if( template != null )
            {
                // The stored template text is whatever Ctx.OrderNow.ComposeOrderFormTemplate
                // builds from the model.
                template.Value = Ctx.OrderNow.ComposeOrderFormTemplate( model );
                EntityContext.SubmitChanges();
            }

            return new LAYOUTS.Cysarix.ShopingCart.StrSuccessResult();
        }

        /// <summary>
        /// Reads both lists completely and only assigns fields, never writes them; when rows repeat
        /// a Title, the last one enumerated overwrites the earlier ones.
        /// </summary>
        private void Init()
        {
            foreach ( var item in EntityContext.Templates )
            {
                switch ( item.Title )
                {
                    case KeyEmailTemplate:
                        EmailTemplate = item.Value;
                        // Id is read through .Value, so a matching row with no Id throws
                        // InvalidOperationException, which the constructor's retry path catches
                        // once.
                        EmailTemplateId = item.Id.Value;
                        break;
                    case KeyEmailClientTemplate:
                        EmailClientTemplate = item.Value;
                        EmailClientTemplateId = item.Id.Value;
                        break;
                    case KeyEmailBiddingTemplate:
                        EmailBiddingTemplate = item.Value;
                        EmailBiddingTemplateId = item.Id.Value;
                        break;
                    case KeyProductTemplate:
                        ProductTemplate = item.Value;
                        break;
                    case KeyPriceTemplate:
                        PriceTemplate = item.Value;
                        break;
                }
            }

            foreach( var item in EntityContext.Settings )
            {
                switch (item.Title)
                {
                    case KeyOrderNowTemplate:
                        OrderNowTemplate =  item.Value;
                        break;
                    case KeyVendorEmail:
                        VendorEmail = (item.Value ?? "").Trim();
                        break;
                    case KeyEmailFrom:
                        EmailFrom = (item.Value ?? "").Trim();
                        break;
                    case KeyProductsPerPage:
                        ProductsPerPage = item.Value;
                        break;
                    case KeyEnableBidding:
                        // Matches the "Yes"/null encoding written by SaveGenSettings; any other
                        // non-empty text also counts as enabled.
                        IsBiddingEnabled = !String.IsNullOrEmpty( item.Value );
                        break;
                    case KeyEnableEmail:
                        IsSendEmailEnabled = !String.IsNullOrEmpty( item.Value );
                        break;
                    case KeyEnableEmailClient:
                        IsSendClientEmailEnabled = !String.IsNullOrEmpty( item.Value );
                        break;
                    case KeyEnableEmailBidding:
                        IsSendBiddingEmailEnabled = !String.IsNullOrEmpty( item.Value );
                        break;
                    case KeyEnablePayPal:
                        IsPayPalEnabled = !String.IsNullOrEmpty( item.Value );
                        break;
                    case KeyEnableStock:
                        IsStockEnabled = !String.IsNullOrEmpty( item.Value );
                        break;
                    case KeyEnableNewDesign:
                        IsNewDesignEnabled = !String.IsNullOrEmpty( item.Value );
                        break;
                }
            }

        }

        /// <summary>
        /// Returns the first row whose Title equals the key, or null when there is none; it never
        /// creates one.
        /// </summary>
        public SettingsItem GetSettingsItem( String key )
        {
            return EntityContext.Settings.FirstOrDefault( i => i.Title == key);
        }

        /// <summary>
        /// The settings item of this key, added (saved with the next submit) when it is missing.
        /// </summary>
        public SettingsItem EnsureSettingsItem( String key )
        {
            var item = GetSettingsItem( key );
            if( item == null )
            {
                item = new SettingsItem { Title = key };
                EntityContext.Settings.InsertOnSubmit( item );
            }
            return item;
        }

        /// <summary>
        /// Read-only lookup that returns null when no Templates row has this Title; no template
        /// writing happens here.
        /// </summary>
        public TemplatesItem GetTemplatesItem( String key )
        {
            return EntityContext.Templates.FirstOrDefault( i=>i.Title == key);
        }

        /// <summary>
        /// Finds the PayPal row with this Title, or creates one and queues it for insert, so the
        /// result is never null; the new row is stored only when SubmitChanges is called later.
        /// </summary>
        public PayPalItem GetPayPalItem( String key )
        {
            var item = EntityContext.PayPal.FirstOrDefault( i => i.Title == key );
            if( item == null )
            {
                item = new PayPalItem { Title = key };
                EntityContext.PayPal.InsertOnSubmit( item );
            }
            return item;
        }
    }
}
