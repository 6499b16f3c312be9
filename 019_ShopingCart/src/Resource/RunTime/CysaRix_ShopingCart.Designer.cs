namespace ShopingCart.Resource.RunTime {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
       public class CysaRix_ShopingCart {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal CysaRix_ShopingCart() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ShopingCart.Resource.RunTime.CysaRix.ShopingCart", typeof(CysaRix_ShopingCart).Assembly);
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

        public static string BtnAddToCart {
            get {
                return ResourceManager.GetString("BtnAddToCart", resourceCulture);
            }
        }
        
        public static string BtnRemoveFromCart {
            get {
                return ResourceManager.GetString("BtnRemoveFromCart", resourceCulture);
            }
        }
        
        public static string BtnResend {
            get {
                return ResourceManager.GetString("BtnResend", resourceCulture);
            }
        }
        
        public static string CartEmpty {
            get {
                return ResourceManager.GetString("CartEmpty", resourceCulture);
            }
        }
        
        public static string ConfirmOrder {
            get {
                return ResourceManager.GetString("ConfirmOrder", resourceCulture);
            }
        }
        
        public static string ConfirmOrderCancel {
            get {
                return ResourceManager.GetString("ConfirmOrderCancel", resourceCulture);
            }
        }
        
        public static string ConfirmOrderPickUp {
            get {
                return ResourceManager.GetString("ConfirmOrderPickUp", resourceCulture);
            }
        }
        
        public static string ConfirmOrderSubmit {
            get {
                return ResourceManager.GetString("ConfirmOrderSubmit", resourceCulture);
            }
        }
        
        public static string ControlCart {
            get {
                return ResourceManager.GetString("ControlCart", resourceCulture);
            }
        }
        
        public static string ControlOrderNow {
            get {
                return ResourceManager.GetString("ControlOrderNow", resourceCulture);
            }
        }
        
        public static string ControlOrders {
            get {
                return ResourceManager.GetString("ControlOrders", resourceCulture);
            }
        }
        
        public static string ControlProducts {
            get {
                return ResourceManager.GetString("ControlProducts", resourceCulture);
            }
        }
        
        public static string EmailSubjectAdm {
            get {
                return ResourceManager.GetString("EmailSubjectAdm", resourceCulture);
            }
        }
        
        public static string EmailSubjectUser {
            get {
                return ResourceManager.GetString("EmailSubjectUser", resourceCulture);
            }
        }
        
        public static string EmailSuccess {
            get {
                return ResourceManager.GetString("EmailSuccess", resourceCulture);
            }
        }
        
        public static string GalleryNext {
            get {
                return ResourceManager.GetString("GalleryNext", resourceCulture);
            }
        }
        
        public static string GalleryPrevious {
            get {
                return ResourceManager.GetString("GalleryPrevious", resourceCulture);
            }
        }
        
        public static string lstAllCategories {
            get {
                return ResourceManager.GetString("lstAllCategories", resourceCulture);
            }
        }
        
        public static string LstSortNo {
            get {
                return ResourceManager.GetString("LstSortNo", resourceCulture);
            }
        }
        
        public static string LstSortPriceAsc {
            get {
                return ResourceManager.GetString("LstSortPriceAsc", resourceCulture);
            }
        }
        
        public static string LstSortPriceDesc {
            get {
                return ResourceManager.GetString("LstSortPriceDesc", resourceCulture);
            }
        }
        
        public static string ProductCartContains {
            get {
                return ResourceManager.GetString("ProductCartContains", resourceCulture);
            }
        }
        
        public static string ProductCartContainsTitle {
            get {
                return ResourceManager.GetString("ProductCartContainsTitle", resourceCulture);
            }
        }
        
        public static string SadFaceNoCart {
            get {
                return ResourceManager.GetString("SadFaceNoCart", resourceCulture);
            }
        }
        
        public static string SadFaceNoOrders {
            get {
                return ResourceManager.GetString("SadFaceNoOrders", resourceCulture);
            }
        }
        
        public static string SadFaceNoProducts {
            get {
                return ResourceManager.GetString("SadFaceNoProducts", resourceCulture);
            }
        }
        
        public static string Total {
            get {
                return ResourceManager.GetString("Total", resourceCulture);
            }
        }
    }
}
