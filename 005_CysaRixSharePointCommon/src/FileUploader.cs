/*
 * Renders an upload area and reads the uploaded files back on postback. OnPreRender registers the
 * scripts, the CSS and a per-instance construction script carrying the element IDs and the layout
 * flag. It also switches the form to multipart encoding so files are posted. On postback, Files
 * reads a hidden count field and numbered file inputs named after UniqueID. BlockedFiles then
 * checks those files against the web application's blocked extensions.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Configuration;
using System.Collections.Generic;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

using CysaRix.SharePoint.Common.Common;

namespace CysaRix.SharePoint.Common
{
    public class FileUploader : WebControl
    {
        private const string DEFAULT_UploadFileText = "Upload a file";
        private const string DEFAULT_UploadImageURL = "/_layouts/images/attach.gif";

        /// <summary>
        /// Stored in ViewState as an int, with Table passed as the default.
        /// </summary>
        public RepeatLayout RepeatLayout
        {
            get
            {
                return (RepeatLayout)ControlUtility.GetViewStateValue<int>(ViewState, "RepeatLayout", (int)RepeatLayout.Table);
            }
            set
            {
                ControlUtility.SetViewStateValue<int>(ViewState, "RepeatLayout", (int)value, (int)RepeatLayout.Table);
            }
        }

        /// <summary>
        /// Recomputed from the current request on every read; outside a postback it is empty.
        /// </summary>
        public List<string> BlockedFiles
        {
            get
            {
                return GetBlocekdFiles();
            }
        }

        /// <summary>
        /// Recomputed from the current request on every read, so repeated reads rescan the posted
        /// files.
        /// </summary>
        public List<HttpPostedFile> Files
        {
            get
            {
                return GetPostedFiles();
            }
        }

        public string UploadFileText
        {
            get
            {
                return ControlUtility.GetViewStateValue<string>(ViewState, "UploadFileText", DEFAULT_UploadFileText);
            }
            set
            {
                ControlUtility.SetViewStateValue<string>(ViewState, "UploadFileText", value, DEFAULT_UploadFileText);
            }
        }

        public string UploadImageURL
        {
            get
            {
                return ControlUtility.GetViewStateValue<string>(ViewState, "UploadImageURL", DEFAULT_UploadImageURL);
            }
            set
            {
                ControlUtility.SetViewStateValue<string>(ViewState, "UploadImageURL", value, DEFAULT_UploadImageURL);
            }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Div;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            WebResourceManager.RegisterCommonScriptResource(this, WebResourceManager.EResourceScript.Util);
            WebResourceManager.RegisterScriptResource(this, typeof(FileUploader), 
                "CysaRix.SharePoint.Common.Controls.FileUploader.Scripts.fileuploader.js"
                );
            WebResourceManager.RegisterCSSResource(this, typeof(Calendar),
                "CysaRix.SharePoint.Common.Controls.FileUploader.CSS.fileuploader.css"
                );

            string constructionCode = GetControlConstructionCode();
            WebResourceManager.RegisterControlConstructionCode(this, typeof(FileUploader), constructionCode);

            // Files are posted only with multipart encoding; an encoding already set on the form
            // is left as it is.
            HtmlForm ctrlForm = Page.Form;
            if ((null != ctrlForm) && (0 == ctrlForm.Enctype.Length))
            {
                ctrlForm.Enctype = "multipart/form-data";
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            base.RenderContents(writer);

            // The empty container gets the ID ClientID_Files and the button div gets ClientID_Btn.
            // The construction code passes that same button ID, so the two must stay in step.
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_Files");

            if (RepeatLayout.Table == RepeatLayout)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "1");
                writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
                writer.RenderBeginTag(HtmlTextWriterTag.Table);
            }
            else
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
            }
            writer.RenderEndTag();

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "ab-fileupload-btn");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_Btn");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.Write("<a class='email-attachfile' onclick='return false;' href='javascript://'><img align='absmiddle' alt='' src='{1}' style='border-width:0px;' />&nbsp;<span class='ms-splinkbutton-text'>{0}</span></a>",
                UploadFileText, UploadImageURL);
            writer.RenderEndTag();
        }

        private List<HttpPostedFile> GetPostedFiles()
        {
            List<HttpPostedFile> lstFiles = new List<HttpPostedFile>();

            if (null != Page && Page.IsPostBack)
            {
                // The count says how many numbered inputs to read: for "3", the inputs
                // UniqueID_upload0, _upload1 and _upload2 are looked up. A missing or non-numeric
                // count yields an empty list, and inputs that are absent, nameless or empty are
                // skipped.
                string sFilesCnt = Page.Request.Form[UniqueID + "_UploadCount"];

                int nFilesCnt = 0;
                if (int.TryParse(sFilesCnt, out nFilesCnt))
                {
                    System.Web.HttpFileCollection coll = Page.Request.Files;
                    
                    for (int i = 0; i < nFilesCnt; i++)
                    {
                        string sFileName = UniqueID + "_upload" + i;
                        HttpPostedFile f = coll[sFileName];

                        if (null != f && !string.IsNullOrEmpty(f.FileName) && 0 < f.ContentLength)
                        {
                            lstFiles.Add(f);
                        }
                    }
                }
            }

            return lstFiles;
        }

        private List<string> GetBlocekdFiles()
        {
            List<string> lstFiles = new List<string>();

            List<HttpPostedFile> lstPostedFiles = Files;

            if (null != lstPostedFiles && 0 < lstPostedFiles.Count)
            {
                foreach (HttpPostedFile file in lstPostedFiles)
                {
                    string sExtention = Utility.Url.GetFileExtension(file.FileName);
                    // A file with no extension counts as blocked, as does one whose extension
                    // appears in the local administration web application's blocked list.
                    if (string.IsNullOrEmpty(sExtention) || SPAdministrationWebApplication.Local.BlockedFileExtensions.Contains(sExtention))
                    {
                        lstFiles.Add(file.FileName);
                    }
                }
            }

            return lstFiles;
        }

        private string GetControlConstructionCode()
        {
            // Doubled braces produce the literal braces of a JavaScript object; LayoutTable is
            // written as a bare true or false.
            string ctrlData = string.Format("\r\n" +
            @"{{
ID : ""{0}"",
Name : ""{1}"",
BtnID: ""{2}"",
LayoutTable: {3}
}}", 
                   ClientID, UniqueID, ClientID + "_Btn", RepeatLayout.Table == RepeatLayout ? "true": "false");

            // For ClientID ctl00_up, the script sets window["ctl00_up_Data"] to that object and
            // then calls AB_FileUploader_CreateUpload("ctl00_up").
            string sCtrlInit = string.Format("window[\"{0}_Data\"] = {1};AB_FileUploader_CreateUpload(\"{0}\");",
                                                                                    ClientID, ctrlData);

            return sCtrlInit;
        }
    }
}
