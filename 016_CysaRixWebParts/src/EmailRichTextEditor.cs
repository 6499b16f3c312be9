/*
 * Rich text editor for the email web part that adjusts the SharePoint ribbon. On load it makes the
 * editing, insert, image, link and table tabs available. Unless the owning web part reports design
 * view, it trims the commands for inserting web parts, images, SharePoint links and uploads. On
 * pages other than wiki edit pages it also trims the layout and check-out groups. On pre-render it
 * gives the editor region a fixed scrolling height. Both steps run inside TryCatch.Run.
 */
using System;
using System.Web.UI;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.Web.CommandUI;
using System.Web.UI.WebControls.WebParts;

namespace CysaRix.WebParts
{

    public class EmailRichTextEditor : RichTextEditor
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used, and is then treated as not being
        /// in design view.
        /// </summary>
        private EmailWebPart _webpart;
        public EmailRichTextEditor() { }

        public EmailRichTextEditor(EmailWebPart webPart) 
        {
            _webpart = webPart;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            TryCatch.Run(delegate {
                SPRibbon current = SPRibbon.GetCurrent(Page);
                // With no ribbon on the page, no tabs are changed.
                if (null != current)
                {
                    current.MakeTabAvailable("Ribbon.EditingTools.CPEditTab");
                    current.MakeTabAvailable("Ribbon.Image.Image");
                    current.MakeTabAvailable("Ribbon.EditingTools.CPInsert");
                    current.MakeTabAvailable("Ribbon.Link.Link");
                    current.MakeTabAvailable("Ribbon.Table.Layout");
                    current.MakeTabAvailable("Ribbon.Table.Design");

                    // Trimming applies whenever the web part is missing or not in design view.
                    if (_webpart == null || !_webpart.IsInDesignView())
                    {
                        current.TrimById("Ribbon.EditingTools.CPInsert.WebParts");
                        current.TrimById("Ribbon.EditingTools.CPInsert.Media.Image.Menu.Image.FromComputer");
                        current.TrimById("Ribbon.EditingTools.CPInsert.Media.Image.Menu.Image.FromSharePoint");
                        current.TrimById("Ribbon.EditingTools.CPInsert.Links.InsertLink.Link.Menu.Link.FromSharePoint");
                        current.TrimById("Ribbon.EditingTools.CPInsert.Links.UploadFile");

                        // Wiki edit pages keep the Layout and EditAndCheckout groups.
                        if (!(Page is Microsoft.SharePoint.WebPartPages.WikiEditPage))
                        {
                            current.TrimById("Ribbon.EditingTools.CPEditTab.Layout");
                            current.TrimById("Ribbon.EditingTools.CPEditTab.EditAndCheckout");
                        }
                    }
                }
            });
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            TryCatch.Run(delegate
           {
               // A fixed 300px height with overflow auto keeps long content scrolling inside the
               // editor instead of growing the page.
               EditorRegion.Style[HtmlTextWriterStyle.Overflow] = "auto";
               EditorRegion.Style[HtmlTextWriterStyle.Height] = "300px";
           });
        }
    }
}
