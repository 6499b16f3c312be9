/*
 * Builds the attachment area of an email form: a read-only row of links to files already attached,
 * then a SharePoint file picker and a local file uploader, each preceded by a separator line.
 * OnInit creates the child controls in their render order. OnPreRender shows or hides them from
 * the two view-state flags and from whether any attachments exist. Render writes the attachment
 * table before the children. Validate reads the uploader's blocked-file list, so it gives a useful
 * answer only after the uploader has processed the posted files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web;
using System.Web.UI.WebControls;
using CysaRix.SharePoint.Common;
using CysaRix.WebParts.Resources.RunTime;

namespace CysaRix.WebParts
{
    class EmailAttachmentsControl : WebControl
    {
        #region Fields (8)

        /// <summary>
        /// Raw HTML shared by both separator literals; the non-breaking space gives the div
        /// content.
        /// </summary>
        private const string SEPARATOR_HTML = "<div class='ab-emails-partline'>&nbsp;</div>";
        protected LiteralControl _separatorFromComputer;
        protected LiteralControl _separatorFromSharePoint;

        /// <summary>
        /// Maps an attachment URL (key) to its display title (value); Render uses the key for the
        /// link and icon and the value as link text, so each URL appears at most once.
        /// </summary>
        public Dictionary<string, string> _attachments;
        protected EmailAttachmentsPicker _attachmentsPicker;
        protected FileUploader _fileUpload;
        /// <summary>
        /// Both results are set by Validate; before the first call, IsValid is false and the
        /// message is empty.
        /// </summary>
        private string _errorMessage = "";
        private bool _valid;

        #endregion Fields

        #region Properties (1)

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        #endregion Properties

        #region Public Properties (8)

        public bool AllowAttachFromSharePoint
        {
            // Kept in view state so the setting survives postbacks; false is passed as the
            // fallback when nothing was stored.
            get { return ControlUtility.GetViewStateValue<bool>(this.ViewState, "AllowAttachFromSharePoint", false); }
            set { ControlUtility.SetViewStateValue<bool>(this.ViewState, "AllowAttachFromSharePoint", value, false); }
        } // AllowAttachFromSharePoint

        public bool AllowAttachFromComputer
        {
            get { return ControlUtility.GetViewStateValue<bool>(this.ViewState, "AllowAttachFromComputer", false); }
            set { ControlUtility.SetViewStateValue<bool>(this.ViewState, "AllowAttachFromComputer", value, false); }
        } // AllowAttachFromComputer

        public Dictionary<string, string> Attachments
        {
            get
            {
                // Created on first read so callers can add entries without a null check.
                if (this._attachments == null) { this._attachments = new Dictionary<string, string>(); }
                return this._attachments;
            }
            internal set { this._attachments = value; }
        } // Attachments

        public SPObjectCollection AttachmentsFromSharePoint
        {
            // Works only after OnInit has created the picker.
            get { return this._attachmentsPicker.Attachments; }
        } // AttachmentsFromSharePoint

        public List<HttpPostedFile> AttachmentsFromComputer
        {
            get { return this._fileUpload.Files; }
        } // AttachmentsFromComputer

        public bool IsValid { get { return _valid; } }
        public string ErrorMessage { get { return _errorMessage; } }

        /// <summary>
        /// Resets the result on every call, then checks only the uploader, and only when computer
        /// uploads are allowed. With blocked files a.exe and b.bat, the message becomes two
        /// formatted lines, each prefixed by a line break, and IsValid is false.
        /// </summary>
        public void Validate()
        {
            _valid = true;
            _errorMessage = "";
            if (AllowAttachFromComputer)
            {
                List<string> blocks = _fileUpload.BlockedFiles;
                if (blocks != null && 0 < blocks.Count)
                {
                    _valid = false;
                    foreach (string fileName in blocks)
                    {
                        _errorMessage += "<br/>" + string.Format(Resources.RunTime.CysaRix_Email.Error_FileHasBeenBlockedByAdministrator, fileName);
                    }
                }
            }
        }

        #endregion Public Properties

        #region Methods (3)

        /// <summary>
        /// Child controls are added in render order: SharePoint separator, picker, computer
        /// separator, uploader. Child IDs derive from this control's ID, so that ID should be set
        /// before initialisation.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            _separatorFromSharePoint = new LiteralControl(SEPARATOR_HTML);
            this.Controls.Add(_separatorFromSharePoint);

            this._attachmentsPicker = new EmailAttachmentsPicker();
            this._attachmentsPicker.ID = this.ID + "_Picker";
            this._attachmentsPicker.Filter = ESPObjectType.Document | ESPObjectType.Item;
            this._attachmentsPicker.AllowChoose = ESPObjectType.File;
            // The dialog page is addressed relative to the current site collection, so a
            // SharePoint context is required here.
            this._attachmentsPicker.DialogUrl = Microsoft.SharePoint.Utilities.SPUrlUtility.CombineUrl(Microsoft.SharePoint.SPContext.Current.Site.ServerRelativeUrl, "_layouts/CysaRix.WebParts/Emailing/FilePicker.aspx");
            this.Controls.Add(_attachmentsPicker);

            _separatorFromComputer = new LiteralControl(SEPARATOR_HTML);
            this.Controls.Add(_separatorFromComputer);

            this._fileUpload = new FileUploader();
            this._fileUpload.ID = this.ID + "_Upload";
            this._fileUpload.UploadFileText = Resources.RunTime.CysaRix_Email.Text_EmailAttachLocalFiles;
            this._fileUpload.RepeatLayout = RepeatLayout.Flow;
            this.Controls.Add(this._fileUpload);
        }

        /// <summary>
        /// A separator shows only when something is rendered above it. The SharePoint separator
        /// needs existing attachments. The computer separator needs the picker or existing
        /// attachments. Example: SharePoint off, computer on, no attachments: only the uploader
        /// shows, with no line above it.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            bool hasAttachedCurrent = 0 < this.Attachments.Count;
            this._separatorFromSharePoint.Visible = this.AllowAttachFromSharePoint && hasAttachedCurrent;
            this._attachmentsPicker.Visible = this.AllowAttachFromSharePoint;

            this._separatorFromComputer.Visible = this.AllowAttachFromComputer
                            && ((this.AllowAttachFromSharePoint) || hasAttachedCurrent);
            this._fileUpload.Visible = this.AllowAttachFromComputer;
            base.OnPreRender(e);
        } // OnPreRender(e)

        protected override void Render(HtmlTextWriter writer)
        {
            // Testing the field first avoids creating an empty dictionary just to render nothing.
            if (this._attachments != null && 0 < this.Attachments.Count)
            {

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-vb");
                writer.RenderBeginTag(HtmlTextWriterTag.Table);
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                writer.RenderBeginTag(HtmlTextWriterTag.Td);

                int cnt = this.Attachments.Count;
                int j = 0;
                foreach (KeyValuePair<string, string> item in this.Attachments)
                {
                    string url = item.Key;
                    string title = item.Value;

                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "ab-email-attacheditem");
                    writer.RenderBeginTag(HtmlTextWriterTag.Span);
                    writer.RenderBeginTag(HtmlTextWriterTag.Span);
                    writer.AddAttribute(HtmlTextWriterAttribute.Align, "absMiddle");
                    // The icon is chosen per attachment URL against the current web.
                    string imgUrl = CysaRix.SharePoint.Common.Utility.Url.GetIconUrl(Microsoft.SharePoint.SPContext.Current.Web, url);
                    writer.AddAttribute(HtmlTextWriterAttribute.Src, imgUrl);
                    writer.RenderBeginTag(HtmlTextWriterTag.Img); writer.RenderEndTag(); // img

                    writer.AddAttribute(HtmlTextWriterAttribute.Href, url);
                    writer.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                    // The title is written encoded, so markup in a file name shows as text.
                    writer.WriteEncodedText(title);
                    writer.RenderEndTag(); // a

                    writer.RenderEndTag(); // span
                    // The "; " separator goes between items, not after the last: with three items,
                    // only j = 0 and j = 1 get it.
                    if (j < cnt - 1) { writer.Write("; &nbsp;"); }

                    writer.RenderEndTag(); // span

                    j++;
                }

                writer.RenderEndTag(); // td
                writer.RenderEndTag(); // tr
                writer.RenderEndTag(); // table
            }

            // Children render after the attachment table, below the existing links.
            base.Render(writer);
        } // Render(writer)

        #endregion Methods
    } // class
}
