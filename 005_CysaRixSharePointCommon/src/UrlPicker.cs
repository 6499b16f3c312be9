/*
 * Picks one SharePoint URL. The first selected entry is shown read-only in a text box next to a
 * button that opens a client-side dialog. OnPreRender finds the highest ancestor web the user can
 * browse and uses its serialized form as the dialog root and the default selection. It then
 * registers a startup script that creates a client UrlPicker object from a settings literal.
 * RenderContents writes the markup, whose input ID and onclick must match names built in
 * OnPreRender.
 */
namespace CysaRix.SharePoint.Common;

using CysaRix.SharePoint.Common;
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using CysaRix.SharePoint.Common.Common;


/// <summary>
/// UrlPicker allows to pick any url of SharePoint site.
/// </summary>
[ToolboxData("<{0}:UrlPicker runat=server></{0}:UrlPicker>")]
public class UrlPicker : PickerBase
{
    string _url;

    /// <summary>
    /// Url of selected site
    /// </summary>
    public string Url
    {
        get 
        {
            // Cached after the first successful read; an empty selection or an invalid object
            // leaves it null, so the next get tries again.
            if (_url == null)
            {
                if (Data != null && Data.Count> 0)
                {
                    // The deserialized object is disposed as soon as its URL has been read.
                    using (SPObject obj = SPObject.Deserialize(Data[0]))
                    {
                        if (obj.IsValide)
                        {
                            _url = obj.Url;
                        }
                    }
                }
            }
            return _url; 
        }
    }

    /// <summary>
    /// Serialized value
    /// </summary>
    public string SerializedValue
    {
        get
        {
            string val = string.Empty;
            if (Data != null && Data.Count > 0)
            {
                // Only the first entry counts; any further entries are ignored here.
                val = Data[0];
            }
            return val;
        }
        set
        {
            // Appends to the selection rather than replacing it, so on an empty selection the
            // added value becomes the one SerializedValue returns.
            Data.Add(value);
        }
    }

    private string displayUrlInputTextID;


    /// <summary>
    /// Gets or sets text, displayed as button hint
    /// </summary>
    public string ButtonToolTip
    {
        get { return ViewState["BtnToolTip"] as string ?? string.Empty; }
        set { ViewState["BtnToolTip"] = value; }
    }


    /// <summary>
    /// Gets type of page, used to open Modal dialog.
    /// </summary>
    protected int ModalDialogType
    {
        get
        {
            // Always 0; it is sent to the client as dialogType.
            return 0;
        }
    }


    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);

        RegisterScriptResource(this);
        WebResourceManager.RegisterScriptResource(this, typeof(UrlPicker), "CysaRix.SharePoint.Common.Controls.UrlPicker.Script.urlpicker.js");

        string ctrlInternalId = ClientID;
        string objName = "obj_" + ctrlInternalId;
        displayUrlInputTextID = ctrlInternalId + "_textRootUrl";

        string webUrl = String.Empty;

        // try to use root web if not set
        SPWeb currentWeb = SPContext.Current.Web;
        SPWeb parentWeb = currentWeb.ParentWeb;
        // Climbs while a parent exists and grants BrowseDirectories. For example, starting at
        // /a/b/c, where the user can browse /a/b but not /a, the root becomes /a/b.
        while (parentWeb != null && parentWeb.DoesUserHavePermissions(SPBasePermissions.BrowseDirectories))
        {
            currentWeb = parentWeb;
            parentWeb = currentWeb.ParentWeb;
        }

        using (SPObject siteObj = new SPObject(currentWeb))
        {
            webUrl = siteObj.Serialize();
        }
        // The root web becomes the selection only when nothing is selected yet.
        if (string.IsNullOrEmpty(this.SerializedValue))
        {
            this.SerializedValue = webUrl;
        }

        string selDocs = (Data == null) ? "[]" : Data.ToJavaScriptArrayString();
        // Doubled braces produce literal { and } around the settings object, and AllowChoose and
        // Filter are sent as integer flag values.
        string initProc = string.Format(
            "{{unicID:'{0}', retValHiddenID:'{1}', elemToRenderID:'{2}', rootDoc:'{3}', selectedDocs:{4}, siteID:'{5}', allowChoose:'{6}', filter:'{7}', dialogUrl:'{8}', dialogType:'{9}'}}",
            ctrlInternalId, UniqueID, displayUrlInputTextID, webUrl, selDocs, (SPContext.Current.Site.ID.ToString()), (int)AllowChoose, (int)Filter, DialogUrl, ModalDialogType); 
        
        // startup script for client side
        string scriptCode = string.Format(" window['{0}'] = new UrlPicker({1});", objName, initProc);
        // Keyed by ClientID, so each picker gets its own window['obj_' + ClientID] object, which
        // the button's onclick calls.
        WebResourceManager.RegisterStartupScript(this, typeof(UrlPicker), ClientID, scriptCode);
    }



    protected override void RenderContents(HtmlTextWriter output)
    {
        //<table>
        output.RenderBeginTag(HtmlTextWriterTag.Table);
        //<tr>
        output.RenderBeginTag(HtmlTextWriterTag.Tr);

        // Show URL
        //<td>
        output.RenderBeginTag(HtmlTextWriterTag.Td);
        //<input>
        output.AddAttribute(HtmlTextWriterAttribute.Id, displayUrlInputTextID);
        // Shows the first selected URL. displayUrlInputTextID is assigned in OnPreRender, which
        // has to run before rendering.
        output.AddAttribute(HtmlTextWriterAttribute.Value, Url);
        output.AddAttribute(HtmlTextWriterAttribute.Type, "text");
        output.AddAttribute(HtmlTextWriterAttribute.Class, "ms-input");
        output.AddAttribute(HtmlTextWriterAttribute.Style, "width:300px;");
        output.AddAttribute(HtmlTextWriterAttribute.ReadOnly, "true");
        output.RenderBeginTag(HtmlTextWriterTag.Input);
        //</input>
        output.RenderEndTag();
        //</td>
        output.RenderEndTag();

        // Show button
        string ctrlInternalId = this.ClientID;
        string objName = "obj_" + ctrlInternalId;

        output.RenderBeginTag(HtmlTextWriterTag.Td);

        //<a href='javascript://' onclick="window['objVar'].showDialog()">
        string showDlgScript = string.Format("window['{0}'].showDialog();", objName);
        output.AddAttribute(HtmlTextWriterAttribute.Onclick, showDlgScript);
        // The href is only a placeholder; the dialog opens from the onclick script.
        output.AddAttribute(HtmlTextWriterAttribute.Href, "javascript://");
        if (!String.IsNullOrEmpty(ButtonToolTip))
        {
            output.AddAttribute(HtmlTextWriterAttribute.Title, ButtonToolTip);
        }

        string UrlPresenceImgUrl = Page.ClientScript.GetWebResourceUrl(typeof(UrlPicker), "CysaRix.SharePoint.Common.Controls.UrlPicker.Images.UrlPickerButton.GIF");

        output.RenderBeginTag(HtmlTextWriterTag.A);

        // <img>
        output.AddAttribute(HtmlTextWriterAttribute.Src, UrlPresenceImgUrl);
        output.AddAttribute(HtmlTextWriterAttribute.Style, "border-width:0px");
        output.RenderBeginTag(HtmlTextWriterTag.Img);
        // </img>
        output.RenderEndTag();

        // </a>
        output.RenderEndTag();

        // </td>
        output.RenderEndTag();

        // </tr>
        output.RenderEndTag();
        // </table>
        output.RenderEndTag();
    }

}
