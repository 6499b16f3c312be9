/*
 * Lists the installed products with their license edition and status in a grid, and offers a
 * feedback form that posts a product rating, comment and e-mail to a remote handler. Products come
 * from LicenseProvider and are kept only when their solution is in the local farm's solution
 * store. Whether the feedback form is shown, and how many feedbacks were sent per product, are
 * kept as string properties on the local SPFarm, so all users share them. CreateChildControls
 * looks up controls and builds the grid and product list, click handlers then run, and OnPreRender
 * sets panel visibility and copies the counts into a hidden field for browser script.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.IO;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CysaRix.License;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint.Utilities;

namespace CysaRix.LicenseManager
{
    public class LicenseManagerPage : LayoutsPageBase
    {
        #region Constants

        /// <summary>
        /// The feedback address is a default that the FeedbackServerPath appSetting overrides; the
        /// two keys name entries in the farm property bag.
        /// </summary>
        private const string
            cFeedbackServerPath = "http://www.licensing-vendor.example/AppSales/_private/SharePointFeedback.ashx",
            cShowFeedbackProperty = "_CysaRix_ShowFeedback",
            cFeedbackListProperty = "_CysaRix_Feedback_Info";
    
        /// <summary>
        /// cShowTip and cShowFeedback fix the tip and feedback panel visibility in OnPreRender.
        /// </summary>
        private const bool
            cShowIcon = true,
            cShowTip = true,
            cShowFeedback = true;

        #endregion

        /// <summary>
        /// Replaced by a freshly loaded provider on every GetProductsData call.
        /// </summary>
        private LicenseProvider mLicenseProvider;

        protected ContentPlaceHolder PlaceHolderMain;
        protected Panel
            panelProducts, 
            panelTip,
            panelFeedback,
            panelSendFeedback;
        protected SPGridView gvProducts;
        protected Button
            btnDeleteProducts,
            btnDeleteFeedbackInfo;
        protected LinkButton btnShowHideFeedback;
        protected DropDownList ddlProducts;
        protected RadioButtonList rblRate;
        protected TextBox
            txtComment,
            txtMail;
        protected Label 
            lbCount,
            lbFeedbackError,
            lbNoProducts;
        protected HiddenField hfFeedback;

        protected bool IsForceDebug
        {
            get
            {
                Boolean isForceDebug = false;
                Boolean.TryParse(this.Page.Request.QueryString["ForceDebug"], out isForceDebug);
                return isForceDebug;
            }
        }

        private Boolean FeedbackVisible
        {
            // Stored as "True" or "False", and Boolean.Parse throws on any other text. The first
            // read on a farm without the key writes true through the setter, so reading can cause
            // a farm update.
            get
            {
                if (SPFarm.Local.Properties.ContainsKey(cShowFeedbackProperty))
                    return Boolean.Parse(SPFarm.Local.Properties[cShowFeedbackProperty].ToString());
                else
                {
                    FeedbackVisible = true;
                    return true;
                }
            }
            set
            {
                // The property is set in memory first; an exception from SPFarm.Update is caught
                // and ignored, and AllowUnsafeUpdates on the current web is restored in finally.
                SPFarm.Local.Properties[cShowFeedbackProperty] = value.ToString();
                SPWeb webHost = SPContext.Current.Web;
                bool oldUnsVal = webHost.AllowUnsafeUpdates;
                try
                {
                    webHost.AllowUnsafeUpdates = true;
                    SPFarm.Local.Update();
                }
                catch
                {}
                finally
                {
                    webHost.AllowUnsafeUpdates = oldUnsVal;
                }
            }
        }
        private FeedbackInfo FeedbackList
        {
            // Parses the stored string on every read, so each read returns a new object, and
            // changes persist only when that object is assigned back. An empty stored string
            // parses to an empty list.
            get
            {
                if (SPFarm.Local.Properties.ContainsKey(cFeedbackListProperty))
                    return FeedbackInfo.Parse(SPFarm.Local.Properties[cFeedbackListProperty].ToString());
                else
                    return new FeedbackInfo();
            }
            set
            {
                // Serializes through FeedbackInfo.ToString, e.g. "idA:2;idB:1", then saves it the
                // same way as FeedbackVisible.
                SPFarm.Local.Properties[cFeedbackListProperty] = value.ToString();
                SPWeb webHost = SPContext.Current.Web;
                bool oldUnsVal = webHost.AllowUnsafeUpdates;
                try
                {
                    webHost.AllowUnsafeUpdates = true;
                    SPFarm.Local.Update();
                }
                catch
                {}
                finally
                {
                    webHost.AllowUnsafeUpdates = oldUnsVal;
                }
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            TryCatch.Run(
                delegate
                {
                    // Leaves AllowUnsafeUpdates on for the page's web for the rest of the request.
                    Web.AllowUnsafeUpdates = true;
                }
                );
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            TryCatch.Run(
                delegate
                {
                    //get the contentplaceholder & get controls 
                    PlaceHolderMain = (ContentPlaceHolder)this.Master.FindControl("PlaceHolderMain");
                    // Controls are found by ID inside PlaceHolderMain; an ID not in the markup
                    // yields null, and the first use of it throws inside TryCatch.Run.
                    this.panelProducts = (Panel)PlaceHolderMain.FindControl("panelProducts");
                    this.panelTip = (Panel)PlaceHolderMain.FindControl("panelTip");
                    this.panelFeedback = (Panel)PlaceHolderMain.FindControl("panelFeedback");
                    this.panelSendFeedback = (Panel)PlaceHolderMain.FindControl("panelSendFeedback");
                    this.btnShowHideFeedback = (LinkButton)PlaceHolderMain.FindControl("btnShowHideFeedback");
                    this.ddlProducts = (DropDownList)PlaceHolderMain.FindControl("ddlProducts");
                    this.rblRate = (RadioButtonList)PlaceHolderMain.FindControl("rblRate");
                    this.txtMail = (TextBox)PlaceHolderMain.FindControl("txtMail");
                    this.txtComment = (TextBox)PlaceHolderMain.FindControl("txtComment");
                    this.lbCount = (Label)PlaceHolderMain.FindControl("lbCount");
                    this.lbFeedbackError = (Label)PlaceHolderMain.FindControl("lbFeedbackError");
                    this.hfFeedback = (HiddenField)PlaceHolderMain.FindControl("hfFeedback");

                    //build UI Controls
                    BuildProductsGridView();
                    // The dropdown is filled only on the first load, so postbacks don't add its
                    // items again.
                    if (!IsPostBack)
                    {
                        BuildProductsDropDown();
                    }
                    // The debug buttons are created on every request, postbacks included, because
                    // a dynamically added button must exist again when the postback is processed
                    // for its Click handler to run.
                    if (IsForceDebug)
                    {
                        this.btnDeleteProducts = new Button();
                        this.btnDeleteProducts.CausesValidation = false;
                        this.btnDeleteProducts.CssClass = "ms-ButtonHeightWidth2";
                        this.btnDeleteProducts.Text = "Delete Products Info";
                        this.panelProducts.Controls.Add(btnDeleteProducts);
                        this.btnDeleteProducts.Click += new EventHandler(btnDeleteProducts_Click);

                        this.btnDeleteFeedbackInfo = new Button();
                        this.btnDeleteFeedbackInfo.CausesValidation = false;
                        this.btnDeleteFeedbackInfo.CssClass = "ms-ButtonHeightWidth2";
                        this.btnDeleteFeedbackInfo.Text = "Delete Feedback Info";
                        this.panelProducts.Controls.Add(btnDeleteFeedbackInfo);
                        this.btnDeleteFeedbackInfo.Click += new EventHandler(btnDeleteFeedbackInfo_Click);
                    }

                    //Build product feedback op panel
                    ddlProducts.Attributes.Add("onchange", "RefreshFeedbackCount('" + hfFeedback.ClientID + "','" + lbCount.ClientID + "','" + ddlProducts.ClientID + "');");
                    // The error label starts hidden on each request; ShowFeedbackErrorMessage
                    // shows it after a failed send.
                    lbFeedbackError.Visible = false;
                }
                );
        }
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            TryCatch.Run(
                delegate
                {
                    panelTip.Visible = cShowTip;
                    panelFeedback.Visible = cShowFeedback;
                    RefreshFeedback();
                    // Runs after click handlers, so the hidden field gets counts that include a
                    // feedback just sent, e.g. "idA:3" after a third send for idA.
                    hfFeedback.Value = FeedbackList.ToString();
                }
                );
        }
        protected void btnShowHideFeedback_Click(Object sender, EventArgs e)
        {
            // Toggles the farm-wide flag, so hiding the form hides it for every user of the page;
            // it runs outside TryCatch.Run.
            FeedbackVisible = !FeedbackVisible;
            RefreshFeedback();
        }
        protected void btnSendFeedback_Click(Object sender, EventArgs e)
        {
            TryCatch.Run(
                delegate
                {
                    // Create a request using a URL that can receive a post. 
                    string productId = ddlProducts.SelectedValue;
                    // Comment and e-mail are URL-encoded, which turns non-ASCII characters into
                    // %XX escapes, so ASCII encoding of the body loses nothing from them; farm ID,
                    // product ID and rate are added as they are.
                    ASCIIEncoding encoder = new ASCIIEncoding();
                    string postData = "farmId=" + SPFarm.Local.Id.ToString();
                    postData += "&productId=" + productId;
                    postData += "&productRate=" + rblRate.SelectedValue;
                    postData += "&comment=" + HttpUtility.UrlEncode(txtComment.Text);
                    postData += "&email=" + HttpUtility.UrlEncode(txtMail.Text);
                    byte[] data = encoder.GetBytes(postData);
                    // A FeedbackServerPath appSetting takes precedence over the built-in address.
                    HttpWebRequest feedbackRequest = (HttpWebRequest)WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["FeedbackServerPath"] ?? cFeedbackServerPath);
                    feedbackRequest.Method = "POST";
                    feedbackRequest.ContentType = "application/x-www-form-urlencoded";
                    // ContentLength must match the bytes written below or the request fails.
                    feedbackRequest.ContentLength = data.Length;
                    Stream requestStream = null;
                    TryCatch.Run(
                        delegate
                        {
                            using (requestStream = feedbackRequest.GetRequestStream())
                            {
                                requestStream.Write(data, 0, data.Length);
                                requestStream.Close();
                            }

                            //Read the response and update the local list
                            HttpWebResponse feedbackResponse = (HttpWebResponse)feedbackRequest.GetResponse();
                            // GetResponse throws WebException for error statuses, so those reach
                            // the handler below; this branch only sees non-OK statuses that
                            // GetResponse returns normally.
                            if (feedbackResponse.StatusCode == HttpStatusCode.OK)
                            {
                                // Values read back from the farm string are strings and values set
                                // here are ints, so the count goes through ToString and int.Parse:
                                // a stored "3" becomes 4, and a product with no entry starts at 1.
                                FeedbackInfo currentFeedbackList = FeedbackList;
                                if (currentFeedbackList[productId] != null)
                                {
                                    int count = int.Parse(currentFeedbackList[productId].ToString());
                                    currentFeedbackList[productId] = ++count;
                                }
                                else
                                {
                                    currentFeedbackList.Add(productId, 1);
                                }
                                // Assigning back through the setter is what saves the new count to
                                // the farm.
                                FeedbackList = currentFeedbackList;
                                // Only the rating and comment are cleared; the e-mail stays for
                                // the next send.
                                rblRate.SelectedIndex = -1;
                                txtComment.Text = string.Empty;
                                txtComment.Focus();
                            }
                            else
                            {
                                ShowFeedbackErrorMessage(((int)feedbackResponse.StatusCode).ToString());
                            }
                            // Frees the response's connection; left open, they use up the two allowed per
                            // server and a later send waits until it times out.
                            feedbackResponse.Close();
                        },
                        (ex)=>
                        {
                            // Every exception in the send, including timeouts and error statuses
                            // raised by GetResponse, is reported as status 404.
                            ShowFeedbackErrorMessage(((int)HttpStatusCode.NotFound).ToString());
                        }
                        );
                }
                );
        }
        #region For debugging only
        private void btnDeleteProducts_Click(Object sender, EventArgs e)
        {
            // After the delete, redirecting to the same URL reloads the page as a GET, so the grid
            // is rebuilt from the new state rather than from the posted one.
            TryCatch.Run(
                delegate
                {
                    LicenseProvider.DeleteProductsInfo();
                    this.Response.Redirect(this.Page.Request.Url.ToString());
                }
                );
        }
        private void btnDeleteFeedbackInfo_Click(Object sender, EventArgs e)
        {
            TryCatch.Run(
                delegate
                {
                    // Removes the counts from the farm; the next FeedbackList read then returns an
                    // empty list.
                    if (SPFarm.Local.Properties[cFeedbackListProperty] != null)
                    {
                        SPFarm.Local.Properties.Remove(cFeedbackListProperty);
                        SPFarm.Local.Update();
                    }
                    this.Response.Redirect(this.Page.Request.Url.ToString());
                }
                );
        }
        #endregion

        /// <summary>
        /// Binding helpers: a data item that isn't a ProductInfo gives an empty string.
        /// </summary>
        protected string GetProductEditionString(object dataItem)
        {
            string result="";
            ProductInfo currInfo = (dataItem as ProductInfo);
            if (currInfo != null) result = currInfo.GetProductEditionString();
            return result;
        }
        protected string GetLicenseStatusString(object dataItem)
        {
            string result = "";
            ProductInfo currInfo = (dataItem as ProductInfo);
            if (currInfo != null) result = currInfo.GetLicenseStatusHTML(false);
            return result;
        }

        /// <summary>
        /// Keeps only products whose SolutionId is found in the local farm's solutions. Products
        /// flagged LicenseManager are left out unless withLicenseManager is true, so the grid omits
        /// them and the feedback dropdown lists them.
        /// </summary>
        private List<ProductInfo> GetProductsData(Boolean withLicenseManager)
        {
            List<ProductInfo> products = new List<ProductInfo>();
            
            mLicenseProvider = new LicenseProvider();
            mLicenseProvider.Load();

            foreach (var curProduct in mLicenseProvider.Products)
            {
                if (SPFarm.Local.Solutions[curProduct.SolutionId] != null)
                {
                    ProductInfo curInfo = ProductInfo.GetProductInfo(curProduct, null);
                    if (!curInfo.LicenseManager || withLicenseManager)
                        products.Add(curInfo);
                }
            }
            return products;
        }
        private void BuildProductsGridView()
        {
            List<ProductInfo> products = GetProductsData(false);
            // An empty list shows the no-products label instead of binding the grid.
            if (products != null && products.Count > 0)
            {
                List<ProductInfo> sortProducts = GetProductsData(false);
                sortProducts.Sort(CompareProductInfo);
                gvProducts.DataSource = sortProducts;
                gvProducts.DataBind();
                lbNoProducts.Visible = false;
            }
            else
            {
                lbNoProducts.Visible = true;
            }
        }
        /// <summary>
        /// Orders by ShortName with culture-sensitive string comparison; a null ShortName on x
        /// throws.
        /// </summary>
        private static int CompareProductInfo(ProductInfo x, ProductInfo y)
        {
            return x.ShortName.CompareTo(y.ShortName);
        }
        private void BuildProductsDropDown()
        {
            foreach (var curInfo in GetProductsData(true))
            {
                // The item value is the product ID, which also keys the feedback counts and the
                // hidden field data.
                ListItem ddlItem = new ListItem(curInfo.ShortName, curInfo.ID);
                ddlProducts.Items.Add(ddlItem);
            }
        }
        private void RefreshFeedback()
        {
            // Reading the flag can also write it on a farm that lacks the property.
            if (FeedbackVisible)
            {
                panelSendFeedback.Visible = true;
                btnShowHideFeedback.Text = "Hide Feedback Form";
            }
            else
            {
                panelSendFeedback.Visible = false;
                btnShowHideFeedback.Text = "Show Feedback Form";
            }
        }
        private void ShowFeedbackErrorMessage(string errorCode)
        {
            // The code is the numeric HTTP status, or 404 for any exception during the send.
            lbFeedbackError.Text = "Feedback not sent (status: " + errorCode + "). Try later.";
            lbFeedbackError.Visible = true;
        }
    }
}
