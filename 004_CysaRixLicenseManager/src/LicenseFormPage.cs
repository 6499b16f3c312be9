/*
 * Shows the license status of one product, picked by the ProductID query value, and lets the user
 * paste a license key to activate it. The product and its ProductInfo are loaded lazily and cached
 * for the request; ProductInfo is dropped after a successful activation so the next read rebuilds
 * it. Page_Load fills the fixed product text on first load only, while OnPreRender, which runs
 * after click handlers, refreshes the license-dependent text on every request. The activation
 * panel is opened by the convert button and closed by cancel or a successful activation.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using CysaRix.License;
using CysaRix.SharePoint.Common;

namespace CysaRix.LicenseManager
{
    public class LicenseFormPage : LayoutsPageBase
    {
        protected Literal literalPageDescription;
        protected Literal literalProductName;
        protected Literal literalProductDescription;
        protected Literal literalLicenseStatus;
        protected Literal literalLicenseVersion;
        protected Literal literalLicenseEdition;
        protected Literal literalPageTitle;
        protected Literal literalPageTitleInTitleArea;
        protected ToolBarButton ButtonConvert;
        protected ToolBarButton ButtonCopyFarmID;
        protected HtmlControl ButtonGetFreeTrial;
        protected HtmlControl ButtonPurchase;
        protected TextBox TxtFarmID;
        protected InputFormSection formLicenseOperations;
        protected Panel panelActivate;
        protected TextBox txtLicense;
        protected Button btnActivate;
        protected Label lbLicenceError;
        protected Panel PanelDeleteLicense;
        private LicenseProvider _licProvider;
        private Product _prod;
        private ProductInfo _prodInfo;

        /// <summary>
        /// Null when the query has no ProductID; GetProduct then receives null.
        /// </summary>
        public string ProductId
        {
            get { return Request.QueryString[Constants.ReqProductID]; }
        }
        /// <summary>
        /// Creates and loads the provider on first use, then looks the product up once and caches
        /// it for the rest of the request.
        /// </summary>
        public Product CurrentProduct
        {
            get
            {
                if (_prod == null)
                {
                    if (_licProvider == null)
                    {
                        _licProvider = new LicenseProvider();
                        _licProvider.Load();
                    }
                    _prod = _licProvider.GetProduct(ProductId);
                }
                return _prod;
            }
        }
        /// <summary>
        /// Built from CurrentProduct on first read; ClearProductInfo resets it so the next read
        /// reflects a newly added license.
        /// </summary>
        public ProductInfo CurrentProductInfo
        {
            get
            {
                if (_prodInfo == null)
                {
                    _prodInfo = ProductInfo.GetProductInfo(CurrentProduct, null);
                }
                return _prodInfo;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            TryCatch.Run(
                delegate
                {
                    // The product text is set only on the first load, not on postbacks.
                    if (!IsPostBack)
                    {
                        this.literalPageDescription.Text = String.Format("This page shows license status for the {0}.", CurrentProduct.ProductName);
                        this.literalProductName.Text = CurrentProduct.FullName;
                        this.literalProductDescription.Text = CurrentProduct.ProductDescription;

                        string pTitle = String.Format("{0} License Management", CurrentProduct.FullName);
                        this.literalPageTitle.Text = pTitle;
                        this.literalPageTitleInTitleArea.Text = pTitle;

                        string fid = GetFarmID();

                        TxtFarmID.Text = fid;
                        BrowserCapabilities browsCaps = new BrowserCapabilities(Request);
                        // window.clipboardData exists only in Internet Explorer, so other browsers
                        // get no copy button and must copy from the text box.
                        if (browsCaps.IsBrowserIE)
                        {
                            ButtonCopyFarmID.OnClientClick = String.Format("window.clipboardData.setData( \"Text\", \"{0}\" )", fid);
                        }
                        else
                        {
                            ButtonCopyFarmID.Visible = false;
                        }
                        panelActivate.Visible = false;
                        // The delete panel appears only with ForceDebug=true in the query string.
                        PanelDeleteLicense.Visible = IsForceDebug;
                        formLicenseOperations.Visible = CurrentProduct.Commercial;
                    }
                }
                );
        }
        /// <summary>
        /// Runs after click handlers, so once btnActivate_Click clears the cache, the status here
        /// comes from a freshly built ProductInfo.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            TryCatch.Run(
                delegate
                {
                    ProductInfo info = this.CurrentProductInfo;
                    this.literalLicenseStatus.Text = info.GetLicenseStatusHTML(true);
                    this.literalLicenseVersion.Text = info.GetProductLicenceVersionString();
                    this.literalLicenseEdition.Text = info.GetProductEditionString();
                    // Compares the license type's underlying integer rather than a named member.
                    ButtonGetFreeTrial.Visible = ((int)info.LicenseType == -1);
                    ButtonConvert.Text = info.ButtonText;
                    ButtonConvert.ToolTip = info.ButtonText;
                }
                );
        }
        protected void btnActivate_Click(object sender, EventArgs e)
        {
            TryCatch.Run(
                delegate
                {
                    // On success the cached ProductInfo is cleared and the form closed and
                    // emptied; on failure only the error label is shown and the typed key stays in
                    // the box.
                    if (LicenseProvider.AddLicense(this.CurrentProductInfo, txtLicense.Text))
                    {
                        this.ClearProductInfo();
                        this.panelActivate.Visible = false;
                        this.txtLicense.Text = "";
                        
                    }
                    else
                    {
                        this.lbLicenceError.Visible = true;
                    }
                }
                );
        }
        protected void btnDelete_Click(object sender, EventArgs e)
        {
            TryCatch.Run(
                delegate
                {
                    // A missing or non-GUID ProductId makes the Guid constructor throw, inside
                    // TryCatch.Run.
                    LicenseProvider.DeleteLicense(new Guid(ProductId));
                }
                );
        }
        protected void btnConvert_Click(object sender, EventArgs e)
        {
            // Runs without TryCatch.Run; it only shows the activation panel and puts the cursor in
            // the key box.
            panelActivate.Visible = true;
            txtLicense.Focus();
        }
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            this.txtLicense.Text = "";
            this.panelActivate.Visible = false;
        }
        protected void btnGoBack_Click(object sender, EventArgs e)
        {
            // With UseSource, a Source query parameter, when present, is used as the target
            // instead of the fixed manager page.
            SPUtility.Redirect("/_admin/CysaRix.LicenseManager/LicenseManager.aspx", SPRedirectFlags.UseSource, this.Context);
        }

        protected bool IsForceDebug
        {
            get
            {
                // TryParse leaves false for a missing or non-boolean value; "true" in any letter
                // case turns it on.
                bool isForceDebug = false;
                bool.TryParse(Page.Request.QueryString["ForceDebug"], out isForceDebug);
                return isForceDebug;
            }
        }
        protected string GetProductName()
        {
            return CurrentProduct.ProductName;
        }
        /// <summary>
        /// Adds the farm ID and product ID as query values, e.g. FarmID set to the hyphenated farm
        /// GUID and ProductID to the raw query value.
        /// </summary>
        protected string GetLicenseUrl()
        {
            return string.Format("http://www.licensing-vendor.example/products/sharepoint/sales/get-trial-license.aspx?FarmID={0}&ProductID={1}", 
                GetFarmID(), ProductId);
        }
        protected string GetPurchaseUrl()
        {
            return string.Format("http://www.licensing-vendor.example/purchase/purchase.aspx?FarmID={0}&ProductID={1}&Edition={2}",
                GetFarmID(), ProductId, CurrentProductInfo.GetProductEditionString());
        }
        protected string GetFeatureComparisonUrl()
        {
            return string.Format("http://www.licensing-vendor.example/products/sharepoint/?ProductID={0}&Edition={1}&View=Features",
                 ProductId, CurrentProductInfo.GetProductEditionString());
        }

        /// <summary>
        /// Default Guid.ToString form (32 hex digits with hyphens), the same value shown in
        /// TxtFarmID and sent in each vendor URL.
        /// </summary>
        private string GetFarmID()
        {
            return SPFarm.Local.Id.ToString();
        }
        /// <summary>
        /// Only the ProductInfo is reset; the provider and product stay cached.
        /// </summary>
        private void ClearProductInfo()
        {
            _prodInfo = null;
        }

    }
}
