namespace ShopingCart.Resource.RunTime {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
       public class CysaRix_ShopingCart_v1 {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal CysaRix_ShopingCart_v1() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ShopingCart.Resource.RunTime.CysaRix.ShopingCart.v1", typeof(CysaRix_ShopingCart_v1).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string BtnAdd {
            get {
                return ResourceManager.GetString("BtnAdd", resourceCulture);
            }
        }
        
        public static string dataAddress {
            get {
                return ResourceManager.GetString("dataAddress", resourceCulture);
            }
        }
        
        public static string dataAmount {
            get {
                return ResourceManager.GetString("dataAmount", resourceCulture);
            }
        }
        
        public static string dataCity {
            get {
                return ResourceManager.GetString("dataCity", resourceCulture);
            }
        }
        
        public static string dataCountry {
            get {
                return ResourceManager.GetString("dataCountry", resourceCulture);
            }
        }
        
        public static string dataDate {
            get {
                return ResourceManager.GetString("dataDate", resourceCulture);
            }
        }
        
        public static string dataFirstName {
            get {
                return ResourceManager.GetString("dataFirstName", resourceCulture);
            }
        }
        
        public static string dataLastName {
            get {
                return ResourceManager.GetString("dataLastName", resourceCulture);
            }
        }
        
        public static string dataState {
            get {
                return ResourceManager.GetString("dataState", resourceCulture);
            }
        }
        
        public static string dataZip {
            get {
                return ResourceManager.GetString("dataZip", resourceCulture);
            }
        }
        
        public static string errBidAmount {
            get {
                return ResourceManager.GetString("errBidAmount", resourceCulture);
            }
        }
        
        public static string errBidAmount1 {
            get {
                return ResourceManager.GetString("errBidAmount1", resourceCulture);
            }
        }
        
        public static string errBidTime {
            get {
                return ResourceManager.GetString("errBidTime", resourceCulture);
            }
        }
        
        public static string errBidTime1 {
            get {
                return ResourceManager.GetString("errBidTime1", resourceCulture);
            }
        }
        
        public static string errClientEmail {
            get {
                return ResourceManager.GetString("errClientEmail", resourceCulture);
            }
        }
        
        public static string errOrder {
            get {
                return ResourceManager.GetString("errOrder", resourceCulture);
            }
        }
        
        public static string errOrderNowRequired {
            get {
                return ResourceManager.GetString("errOrderNowRequired", resourceCulture);
            }
        }
        
        public static string errVendorEmail {
            get {
                return ResourceManager.GetString("errVendorEmail", resourceCulture);
            }
        }
        
        public static string errWrongValue {
            get {
                return ResourceManager.GetString("errWrongValue", resourceCulture);
            }
        }
        
        public static string lblAdd {
            get {
                return ResourceManager.GetString("lblAdd", resourceCulture);
            }
        }
        
        public static string lblAddProduct {
            get {
                return ResourceManager.GetString("lblAddProduct", resourceCulture);
            }
        }
        
        public static string lblBidAdmin {
            get {
                return ResourceManager.GetString("lblBidAdmin", resourceCulture);
            }
        }
        
        public static string lblBidAmount {
            get {
                return ResourceManager.GetString("lblBidAmount", resourceCulture);
            }
        }
        
        public static string lblBidDelete {
            get {
                return ResourceManager.GetString("lblBidDelete", resourceCulture);
            }
        }
        
        public static string lblBidEdit {
            get {
                return ResourceManager.GetString("lblBidEdit", resourceCulture);
            }
        }
        
        public static string lblBidLast {
            get {
                return ResourceManager.GetString("lblBidLast", resourceCulture);
            }
        }
        
        public static string lblBidNew {
            get {
                return ResourceManager.GetString("lblBidNew", resourceCulture);
            }
        }
        
        public static string lblBidPlaceBid {
            get {
                return ResourceManager.GetString("lblBidPlaceBid", resourceCulture);
            }
        }
        
        public static string lblCartQuantity {
            get {
                return ResourceManager.GetString("lblCartQuantity", resourceCulture);
            }
        }
        
        public static string lblCategory {
            get {
                return ResourceManager.GetString("lblCategory", resourceCulture);
            }
        }
        
        public static string lblConfFieldKey {
            get {
                return ResourceManager.GetString("lblConfFieldKey", resourceCulture);
            }
        }
        
        public static string lblConfFieldName {
            get {
                return ResourceManager.GetString("lblConfFieldName", resourceCulture);
            }
        }
        
        public static string lblConfOrderNow {
            get {
                return ResourceManager.GetString("lblConfOrderNow", resourceCulture);
            }
        }
        
        public static string lblDelete {
            get {
                return ResourceManager.GetString("lblDelete", resourceCulture);
            }
        }
        
        public static string lblDeleteProduct {
            get {
                return ResourceManager.GetString("lblDeleteProduct", resourceCulture);
            }
        }
        
        public static string lblDown {
            get {
                return ResourceManager.GetString("lblDown", resourceCulture);
            }
        }
        
        public static string lblEditPrice {
            get {
                return ResourceManager.GetString("lblEditPrice", resourceCulture);
            }
        }
        
        public static string lblEditProduct {
            get {
                return ResourceManager.GetString("lblEditProduct", resourceCulture);
            }
        }
        
        public static string lblEnterChoices {
            get {
                return ResourceManager.GetString("lblEnterChoices", resourceCulture);
            }
        }
        
        public static string lblFieldNew {
            get {
                return ResourceManager.GetString("lblFieldNew", resourceCulture);
            }
        }
        
        public static string lblFieldTypeDropdown {
            get {
                return ResourceManager.GetString("lblFieldTypeDropdown", resourceCulture);
            }
        }
        
        public static string lblFieldTypePicker {
            get {
                return ResourceManager.GetString("lblFieldTypePicker", resourceCulture);
            }
        }
        
        public static string lblFieldTypeText {
            get {
                return ResourceManager.GetString("lblFieldTypeText", resourceCulture);
            }
        }
        
        public static string lblFieldTypeTextMulti {
            get {
                return ResourceManager.GetString("lblFieldTypeTextMulti", resourceCulture);
            }
        }
        
        public static string lblGeneralPrice {
            get {
                return ResourceManager.GetString("lblGeneralPrice", resourceCulture);
            }
        }
        
        public static string lblGeneralStock {
            get {
                return ResourceManager.GetString("lblGeneralStock", resourceCulture);
            }
        }
        
        public static string lblGenSettings {
            get {
                return ResourceManager.GetString("lblGenSettings", resourceCulture);
            }
        }
        
        public static string lblGlobalClose {
            get {
                return ResourceManager.GetString("lblGlobalClose", resourceCulture);
            }
        }
        
        public static string lblManageProduct {
            get {
                return ResourceManager.GetString("lblManageProduct", resourceCulture);
            }
        }
        
        public static string lblNewBid {
            get {
                return ResourceManager.GetString("lblNewBid", resourceCulture);
            }
        }
        
        public static string lblNotAvailable {
            get {
                return ResourceManager.GetString("lblNotAvailable", resourceCulture);
            }
        }
        
        public static string lblNumberOfLines {
            get {
                return ResourceManager.GetString("lblNumberOfLines", resourceCulture);
            }
        }
        
        public static string lblOrderNowFaq {
            get {
                return ResourceManager.GetString("lblOrderNowFaq", resourceCulture);
            }
        }
        
        public static string lblOrderNowNoPay {
            get {
                return ResourceManager.GetString("lblOrderNowNoPay", resourceCulture);
            }
        }
        
        public static string lblOrderNowWrongEmail {
            get {
                return ResourceManager.GetString("lblOrderNowWrongEmail", resourceCulture);
            }
        }
        
        public static string lblOutOfStock {
            get {
                return ResourceManager.GetString("lblOutOfStock", resourceCulture);
            }
        }
        
        public static string lblPaginationFirst {
            get {
                return ResourceManager.GetString("lblPaginationFirst", resourceCulture);
            }
        }
        
        public static string lblPaginationLast {
            get {
                return ResourceManager.GetString("lblPaginationLast", resourceCulture);
            }
        }
        
        public static string lblPayConfirm {
            get {
                return ResourceManager.GetString("lblPayConfirm", resourceCulture);
            }
        }
        
        public static string lblPayPal {
            get {
                return ResourceManager.GetString("lblPayPal", resourceCulture);
            }
        }
        
        public static string lblPayPalSettings {
            get {
                return ResourceManager.GetString("lblPayPalSettings", resourceCulture);
            }
        }
        
        public static string lblPPAPIPassword {
            get {
                return ResourceManager.GetString("lblPPAPIPassword", resourceCulture);
            }
        }
        
        public static string lblPPAPISignature {
            get {
                return ResourceManager.GetString("lblPPAPISignature", resourceCulture);
            }
        }
        
        public static string lblPPAPIUserName {
            get {
                return ResourceManager.GetString("lblPPAPIUserName", resourceCulture);
            }
        }
        
        public static string lblPPBrandName {
            get {
                return ResourceManager.GetString("lblPPBrandName", resourceCulture);
            }
        }
        
        public static string lblPPCurrencyCode {
            get {
                return ResourceManager.GetString("lblPPCurrencyCode", resourceCulture);
            }
        }
        
        public static string lblPPEndpointLive {
            get {
                return ResourceManager.GetString("lblPPEndpointLive", resourceCulture);
            }
        }
        
        public static string lblPPEndpointSB {
            get {
                return ResourceManager.GetString("lblPPEndpointSB", resourceCulture);
            }
        }
        
        public static string lblPPHostLive {
            get {
                return ResourceManager.GetString("lblPPHostLive", resourceCulture);
            }
        }
        
        public static string lblPPHostSB {
            get {
                return ResourceManager.GetString("lblPPHostSB", resourceCulture);
            }
        }
        
        public static string lblPPIsSandbox {
            get {
                return ResourceManager.GetString("lblPPIsSandbox", resourceCulture);
            }
        }
        
        public static string lblPPTimeout {
            get {
                return ResourceManager.GetString("lblPPTimeout", resourceCulture);
            }
        }
        
        public static string lblPrice {
            get {
                return ResourceManager.GetString("lblPrice", resourceCulture);
            }
        }
        
        public static string lblProperties {
            get {
                return ResourceManager.GetString("lblProperties", resourceCulture);
            }
        }
        
        public static string lblRequired {
            get {
                return ResourceManager.GetString("lblRequired", resourceCulture);
            }
        }
        
        public static string lblSave {
            get {
                return ResourceManager.GetString("lblSave", resourceCulture);
            }
        }
        
        public static string lblSearch {
            get {
                return ResourceManager.GetString("lblSearch", resourceCulture);
            }
        }
        
        public static string lblSearchPattern {
            get {
                return ResourceManager.GetString("lblSearchPattern", resourceCulture);
            }
        }
        
        public static string lblSettBidding {
            get {
                return ResourceManager.GetString("lblSettBidding", resourceCulture);
            }
        }
        
        public static string lblSettEmailBidding {
            get {
                return ResourceManager.GetString("lblSettEmailBidding", resourceCulture);
            }
        }
        
        public static string lblSettEmailTemplate {
            get {
                return ResourceManager.GetString("lblSettEmailTemplate", resourceCulture);
            }
        }
        
        public static string lblSettEnableNewDesign {
            get {
                return ResourceManager.GetString("lblSettEnableNewDesign", resourceCulture);
            }
        }
        
        public static string lblSettEnablePayPal {
            get {
                return ResourceManager.GetString("lblSettEnablePayPal", resourceCulture);
            }
        }
        
        public static string lblSettEnableStock {
            get {
                return ResourceManager.GetString("lblSettEnableStock", resourceCulture);
            }
        }
        
        public static string lblSettProductsPerPage {
            get {
                return ResourceManager.GetString("lblSettProductsPerPage", resourceCulture);
            }
        }
        
        public static string lblSettSendEmail {
            get {
                return ResourceManager.GetString("lblSettSendEmail", resourceCulture);
            }
        }
        
        public static string lblSettSendEmailClient {
            get {
                return ResourceManager.GetString("lblSettSendEmailClient", resourceCulture);
            }
        }
        
        public static string lblSettSendFrom {
            get {
                return ResourceManager.GetString("lblSettSendFrom", resourceCulture);
            }
        }
        
        public static string lblSettVendorEmail {
            get {
                return ResourceManager.GetString("lblSettVendorEmail", resourceCulture);
            }
        }
        
        public static string lblSize {
            get {
                return ResourceManager.GetString("lblSize", resourceCulture);
            }
        }
        
        public static string lblSizes {
            get {
                return ResourceManager.GetString("lblSizes", resourceCulture);
            }
        }
        
        public static string lblSortPrice {
            get {
                return ResourceManager.GetString("lblSortPrice", resourceCulture);
            }
        }
        
        public static string lblStatus {
            get {
                return ResourceManager.GetString("lblStatus", resourceCulture);
            }
        }
        
        public static string lblStock {
            get {
                return ResourceManager.GetString("lblStock", resourceCulture);
            }
        }
        
        public static string lblSubcategory {
            get {
                return ResourceManager.GetString("lblSubcategory", resourceCulture);
            }
        }
        
        public static string lblType {
            get {
                return ResourceManager.GetString("lblType", resourceCulture);
            }
        }
        
        public static string lblTypes {
            get {
                return ResourceManager.GetString("lblTypes", resourceCulture);
            }
        }
        
        public static string lblUp {
            get {
                return ResourceManager.GetString("lblUp", resourceCulture);
            }
        }
        
        public static string LstSortDateAsc {
            get {
                return ResourceManager.GetString("LstSortDateAsc", resourceCulture);
            }
        }
        
        public static string LstSortDateDesc {
            get {
                return ResourceManager.GetString("LstSortDateDesc", resourceCulture);
            }
        }
        
        public static string msgNotAvailable {
            get {
                return ResourceManager.GetString("msgNotAvailable", resourceCulture);
            }
        }
        
        public static string msgOutOfStock {
            get {
                return ResourceManager.GetString("msgOutOfStock", resourceCulture);
            }
        }
        
        public static string msgPaidPayPal {
            get {
                return ResourceManager.GetString("msgPaidPayPal", resourceCulture);
            }
        }
    }
}
