/*
 * Field control for the link-to-document column. In New and Edit mode it hosts a `DocumentPicker`
 * configured from the field's settings. The stored value is split by `HtmlColumnValue` into
 * serialized items and rendered HTML. Display mode renders the items, using the saved HTML as a
 * fallback. On save it writes back both a fresh serialization and fresh HTML. Child creation and
 * rendering are both gated by the license check.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using CysaRix.SharePoint.Common;
using CysaRix.SharePoint.Common.Common;
using Microsoft.SharePoint.Utilities;
using System.Resources;
using CysaRix.License;
using CysaRix.SiteColumns.Resources.RunTime;

namespace CysaRix.SiteColumns
{
    public class LinkToDocumentFieldControl : BaseFieldControl
    {
        /// <summary>
        /// Exists only after `CreateChildControls` ran in New or Edit mode with the license
        /// allowed. `UpdateFieldValueInItem` relies on it.
        /// </summary>
        protected DocumentPicker documentPicker;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Registered on every load, display mode included, because tooltips appear on rendered
            // links.
            ScriptLink.Register(Page, "CysaRix.SiteColumns/LinkToDocument/linktodocumenttooltip.js", false);
        }

        protected override void CreateChildControls()
        {
            if (LicenseProvider.AllowProductRendering(LinkToDocumentField.LinkToDocumentGuid))
            {
                base.CreateChildControls();

                // Display mode creates no picker and renders through `RenderFieldForDisplay`
                // instead.
                if (ControlMode == SPControlMode.New || ControlMode == SPControlMode.Edit)
                {
                    documentPicker = new DocumentPicker();

                    LinkToDocumentField linkField = this.Field as LinkToDocumentField;

                    if (linkField != null)
                    {
                        documentPicker.AllowMultiValues = linkField.AllowMultiValues;
                    }

                    string value = (string)base.ItemFieldValue;
                    // Splits the stored string into `Data` (serialized links) and `Html`
                    // (previously rendered markup).
                    HtmlColumnValue hcv = new HtmlColumnValue(value);

                    documentPicker.Items = new LinkToObjectCollection(SPContext.Current.Site.ID);
                    documentPicker.Items.Deserialize(hcv.Data);

                    // Web, List and Folder are always in the filter so the user can browse down to
                    // the allowed types. For example, AllowChoose File gives Web|List|Folder|File.
                    ESPObjectType filter = ESPObjectType.Web | ESPObjectType.List | ESPObjectType.Folder | linkField.AllowChoose;
                    
                    documentPicker.Filter = filter;
                    documentPicker.AllowChoose = linkField.AllowChoose;
                    documentPicker.DisplayIcon = linkField.DisplayIcon;
                    documentPicker.RootDocStr = linkField.RootDocument;
                    // The old HTML lets the picker show links whose documents can no longer be
                    // read.
                    documentPicker.InitHtml = hcv.Html;
                    documentPicker.AllowEditTitle = linkField.AllowEditTitle;
                    documentPicker.ToolTipId = linkField.ToolTipId;
                    this.Controls.Add(documentPicker);

                    // Texts are set only on the first request. On postbacks the picker's ViewState
                    // restores them.
                    if (this.Page.IsPostBack == false)
                    {
                        documentPicker.EditButtonText = CysaRix_LinkToDocument.FieldControl_documentPicker_EditBatton_Text;
                        documentPicker.ClearButtonText = CysaRix_LinkToDocument.FieldControl_documentPicker_ClearBatton_Text;
                    }
                }
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Address of `ProxyPage`, which the tooltip script posts to for a link's location
            // path.
            string pageUrl = Microsoft.SharePoint.Utilities.SPUrlUtility.CombineUrl(SPContext.Current.Site.ServerRelativeUrl, "/_layouts/CysaRix.SiteColumns/LinkToDocument/Proxy.aspx");
            string startupScript = string.Format(" window.ABLinkToDocument_ToolTipHandlerUrl = \"{0}\"; ", pageUrl);
            // Keyed by this control's ClientID, so each field instance registers its own script
            // block.
            WebResourceManager.RegisterStartupScript(this, typeof(DocumentPicker), this.ClientID, startupScript);

            CssRegistration.Register("/_layouts/CysaRix.SiteColumns/LinkToDocument/linktodocument.css");
        }

        protected override void RenderFieldForDisplay(HtmlTextWriter output)
        {
            string val = (string)base.ItemFieldValue;
            // Display reads the same two-part value as edit mode.
            HtmlColumnValue hcv = new HtmlColumnValue(val);
            LinkToObjectCollection items = new LinkToObjectCollection(SPContext.Current.Site.ID);
            items.Deserialize(hcv.Data);
            LinkToDocumentRender render = new LinkToDocumentRender(items);
            LinkToDocumentField linkField = (LinkToDocumentField)this.Field;
            // The saved HTML goes to the renderer for items that fail to load, together with the
            // error icon.
            output.Write(render.ToHtmlWithErrorIcon(linkField.DisplayIcon, hcv.Html));
        }

        public override void UpdateFieldValueInItem()
        {
            LinkToDocumentField linkField = (LinkToDocumentField)this.Field;
            LinkToDocumentRender render = new LinkToDocumentRender(documentPicker.Items);

            string originalVal = (string)base.ItemFieldValue;
            HtmlColumnValue originalHcv = new HtmlColumnValue(originalVal);
            // New HTML is rendered from the picker's current items, with the previously stored
            // HTML passed along to the renderer.
            string html = render.ToHtmlStringWithFlexibleUrls(linkField.DisplayIcon, originalHcv.Html);
             
            string data = documentPicker.Items.Serialize();

            HtmlColumnValue hcv = new HtmlColumnValue(data, html);
            // `Value` must be set before the base call, which writes it into the list item.
            this.Value = hcv.ToString();
            
            base.UpdateFieldValueInItem();
        }

        protected override void Render(HtmlTextWriter output)
        {
            // The license utility decides whether and how `base.Render` is called.
            LicenseUtility.Render(LinkToDocumentField.GetProductInfo(), base.Render, output, this);
        }

        /// <summary>
        /// Auto-property, so `Value` is exactly the combined string set in
        /// `UpdateFieldValueInItem`, and null until then.
        /// </summary>
        public override object Value
        {
            get;
            set;
        }
    }
}
