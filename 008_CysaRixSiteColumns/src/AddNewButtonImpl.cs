/*
 * Lets lookup field controls add items to the lookup target list while a form is in New or Edit
 * mode. There are two ways to add: a textbox and button that create the item at once, or a link to
 * the list's new-item form. The host control forwards its CreateChildControls, OnLoad, OnPreRender
 * and render calls here in that page-lifecycle order. Once an item exists, either from the button
 * click or from the postback after the form dialog, the host is told through ILookupAddNewItem. On
 * render, the host's own output is wrapped in a table with the add-new controls in a second row.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint.Utilities;
using System.Web.UI.HtmlControls;
using System.Web;

namespace CysaRix.SiteColumns
{
    internal class AddNewButtonImpl
    {
        /// <summary>
        /// Callback that writes the host control's own rendering, which Render wraps in the add-new
        /// table.
        /// </summary>
        public delegate void RenderDelegate(HtmlTextWriter writer);
        /// <summary>
        /// Postback argument shared by the dialog callback script built in CreateChildControls and
        /// the check in OnLoad.
        /// </summary>
        const string ARGUMENT_NewItemAdded = "NewItemAdded";

        /// <summary>
        /// Host control; its Field must be a CrossSiteLookupField, or the CrossSiteLookup cast
        /// throws InvalidCastException.
        /// </summary>
        BaseFieldControl _lookupField;
        /// <summary>
        /// Created only in Online mode, together with _btnAddNew; in the other mode _linkAddNew is
        /// created instead.
        /// </summary>
        TextBox _textAddNew;
        Button _btnAddNew;
        HtmlAnchor _linkAddNew;


        public AddNewButtonImpl(BaseFieldControl lookupField)
        {
            _lookupField = lookupField;
        }

        CrossSiteLookupField CrossSiteLookup { get { return (CrossSiteLookupField)_lookupField.Field; } }

        internal void OnLoad()
        {
            // Acts only when the link mode created _linkAddNew, so CreateChildControls must
            // already have run for this request.
            if (AllowItemsAdding && _linkAddNew != null)
            {
                Page page = _lookupField.Page;
                if (null != page && page.IsPostBack)
                {
                    String eventTarget = page.Request["__EventTarget"];
                    String eventArgument = page.Request["__EventArgument"];
                    // Matches the __doPostBack call from the dialog callback, which passes this
                    // control's UniqueID and ARGUMENT_NewItemAdded once the dialog returns result
                    // 1.
                    if (string.Equals(eventTarget, _lookupField.UniqueID, StringComparison.InvariantCultureIgnoreCase) &&
                        string.Equals(eventArgument, ARGUMENT_NewItemAdded, StringComparison.InvariantCultureIgnoreCase))
                    {
                        var lf = CrossSiteLookup;
                        CommonLookupField.OpenLookupWeb(lf, (web, list, field) =>
                        {
                            SPQuery q = new SPQuery();
                            // Only ID and the lookup's shown field are fetched, which is what the
                            // OnItemAddded handlers read.
                            q.ViewFields = QueryBuilder.BuildViewFieldsPart(new string[] { "ID", field.InternalName });

                            SPField fAuthor = Utility.GetFieldByInternalName(list.Fields, "Author");
                            SPField fCreated = Utility.GetFieldByInternalName(list.Fields, "Created");

                            // Restricts the search to items whose Author is the current user, so
                            // items added by others in the same minute are not picked.
                            var queryAuthor = QueryBuilder.BuildQueryOperandCurrentUser(fAuthor, QueryBuilder.ArithmeticOperator.Eq);
                            // The window is one minute back from now in UTC. A form kept open
                            // longer than that before saving finds no item and changes nothing.
                            // Geq, as the cascaded lookup asks: the value has no IncludeTimeValue, so
                            // dates alone are compared, and Gt would miss the items of the same day.
                            var dateAddSeconds = DateTime.UtcNow.AddMinutes(-1);
                            var queryCreatedDate = QueryBuilder.BuildQueryOperand(fCreated, SPUtility.CreateISO8601DateTimeFromSystemDateTime(dateAddSeconds), QueryBuilder.ArithmeticOperator.Geq);

                            var queryWhere = QueryBuilder.UnionOperands(
                                "And",
                                new string[] { 
                                    queryAuthor, 
                                    queryCreatedDate 
                                });

                            // RecursiveAll includes items stored inside folders of the list.
                            q.ViewAttributes = @"Scope=""RecursiveAll""";
                            q.Query = string.Format(@"
<Where>
    {0}
</Where>
<OrderBy><FieldRef Name='Created' Ascending='FALSE'/></OrderBy>", queryWhere);
                            var items = list.GetItems(q);
                            // Sorted by Created descending, so the first row is the newest
                            // matching item; with no match nothing is passed on.
                            SPListItem item = (null != items && 0 < items.Count) ? items[0] : null;
                            if (null != item && _lookupField is ILookupAddNewItem)
                            {
                                ((ILookupAddNewItem)_lookupField).OnItemAddded(item, field);
                            }
                        });
                    }
                }
            }
        }

        internal void OnPreRender()
        {
            // Empties the textbox after a click so the added text is not shown again; view state
            // is off for it as well.
            if (_textAddNew != null)
                _textAddNew.Text = "";
        }

        internal void CreateChildControls()
        {
            if (AllowItemsAdding)
            {
                // Online gets a textbox and button; any other allowed mode gets a link to the
                // list's new form.
                if (CrossSiteLookup.LookupAddItemType == LookupAddItemType.Online)
                {
                    _textAddNew = new TextBox();
                    _textAddNew.EnableViewState = false;
                    _textAddNew.ID = "txtAddNew";
                    _textAddNew.CssClass = "ms-input";
                    _lookupField.Controls.Add(_textAddNew);

                    _btnAddNew = new Button();
                    string addNewButtonText = String.IsNullOrEmpty(CrossSiteLookup.AddNewButtonText) ? CrossSiteLookupField.PROPERTY_AddNewButtonText_DEFAULT : CrossSiteLookup.AddNewButtonText;
                    _btnAddNew.Text = addNewButtonText;
                    _btnAddNew.CausesValidation = false;
                    _btnAddNew.ID = "btnAddNew";
                    // Client-side check: returns false, cancelling the postback, when the textbox
                    // is empty. The server click handler does not check this again.
                    _btnAddNew.OnClientClick = string.Format("return (document.getElementById('{0}').value!='');", _textAddNew.ClientID);
                    _btnAddNew.CssClass = "ms-ButtonHeightWidth";
                    _btnAddNew.Click += AddNewButton_Click;
                    _lookupField.Controls.Add(_btnAddNew);
                }
                else
                {
                    _linkAddNew = new HtmlAnchor();
                    String listNewItemText = String.IsNullOrEmpty(CrossSiteLookup.AddNewLinkText) ? CrossSiteLookupField.PROPERTY_AddNewLinkText_DEFAULT : CrossSiteLookup.AddNewLinkText;
                    _linkAddNew.InnerHtml = listNewItemText;
                    _linkAddNew.Attributes["class"] = "ms-addnew";

                    string listNewFormPath = "";
                    // The new-form URL comes from the lookup list opened in its own web; if the
                    // callback does not run, the link points to an empty href.
                    CommonLookupField.OpenLookupWeb(CrossSiteLookup, (web, list, field) =>
                        listNewFormPath = list.Forms[PAGETYPE.PAGE_NEWFORM].ServerRelativeUrl
                    );

                    _linkAddNew.HRef = listNewFormPath;
                    _linkAddNew.Target = "_self";

                    HttpRequest request = _lookupField.Page.Request;
                    // On SharePoint 2010 the form opens in a dialog. On result 1 the page posts
                    // back with this control as target, which OnLoad then handles.
                    if (Utility.IsSharePoint2010)
                    {
                        _linkAddNew.Attributes["onclick"] = string.Format( 
                            "OpenPopUpPageWithTitle( '{0}', function(result, arg){{" + 
                            "if(result == 1){{__doPostBack('{1}','{2}')}}" + 
                            "}} );return false;", 
                            SPHttpUtility.EcmaScriptStringLiteralEncode(listNewFormPath), _lookupField.UniqueID, ARGUMENT_NewItemAdded);
                    }
                    else
                    {
                        // Elsewhere the link navigates to the new form with a Source parameter set
                        // to the current page, so the form returns here. Returning false stops the
                        // anchor's own navigation.
                        _linkAddNew.Attributes["onclick"] = string.Format("javascript:return AddNewItemNavigate('{0}', true);", listNewFormPath);

                        string key = "CrossSiteLookupAddNewItem";
                        // Registered once per page under this key, so several lookup controls
                        // share one script block.
                        if (!_lookupField.Page.ClientScript.IsClientScriptBlockRegistered(typeof(CrossSiteLookupField), key))
                        {
                            _lookupField.Page.ClientScript.RegisterClientScriptBlock(typeof(CrossSiteLookupField), key,
@"
function AddNewItemNavigate(url)
{
    var ch=url.indexOf('?') >=0 ? '&' : '?';
	var srcUrl=escapeProperly(STSPageUrlValidation(window.location.href));
	if (srcUrl !=null && srcUrl !='')
		url+=ch+'Source='+srcUrl;
	STSNavigate(url);
    return false;
}", true);
                        }

                    }
                    _lookupField.Controls.Add(_linkAddNew);
                }
            }
        }

        internal void Render(HtmlTextWriter writer, RenderDelegate render)
        {
            if (AllowItemsAdding)
            {
                // Output layout: a table whose first row, spanning two columns, holds the host's
                // rendering, and whose second row holds the add-new controls.
                writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "1");
                writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "1");
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
                writer.RenderBeginTag(HtmlTextWriterTag.Table);

                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                writer.AddAttribute(HtmlTextWriterAttribute.Colspan, "2");
                writer.RenderBeginTag(HtmlTextWriterTag.Td);

                if (CrossSiteLookup.LookupAddItemType == LookupAddItemType.Online)
                {
                    // The add-new controls are children of the host, so they are hidden while the
                    // host renders to keep them out of that output. They are then shown again so
                    // RenderAddNewContent can place them in the second row.
                    _textAddNew.Visible = false;
                    _btnAddNew.Visible = false;
                    render(writer);
                    _textAddNew.Visible = true;
                    _btnAddNew.Visible = true;
                }
                else
                {
                    _linkAddNew.Visible = false;
                    render(writer);
                    _linkAddNew.Visible = true;
                }

                writer.RenderEndTag();
                writer.RenderEndTag();

                writer.RenderBeginTag(HtmlTextWriterTag.Tr);

                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                RenderAddNewContent(writer);
                writer.RenderEndTag();
                writer.RenderEndTag();

                writer.RenderEndTag();
            }
            else render(writer);
        }
        /// <summary>
        /// Writes a one-row inner table: a textbox cell and a button cell in Online mode, otherwise
        /// one cell with a small image, a space and the link. It uses the controls made by
        /// CreateChildControls.
        /// </summary>
        internal void RenderAddNewContent(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "99%");
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);

            if (CrossSiteLookup.LookupAddItemType == LookupAddItemType.Online)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                // A pending style goes on the next tag written, here the textbox's input, so the
                // input fills its 99% cell while the button cell stays at 1px.
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "99%");
                _textAddNew.RenderControl(writer);
                writer.RenderEndTag();

                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "1px");
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "auto");
                _btnAddNew.RenderControl(writer);
                writer.RenderEndTag();
            }
            else
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                writer.AddAttribute(HtmlTextWriterAttribute.Src, "/_layouts/images/rect.gif");
                writer.AddAttribute(HtmlTextWriterAttribute.Alt, "");
                writer.RenderBeginTag(HtmlTextWriterTag.Img);
                writer.RenderEndTag();
                writer.Write("&nbsp;");
                _linkAddNew.RenderControl(writer);
                writer.RenderEndTag();
            }

            writer.RenderEndTag();
            writer.RenderEndTag();
        }

        /// <summary>
        /// Adds a new item to the lookup list with the shown field set to the typed text, saves it,
        /// then passes it to the host.
        /// </summary>
        internal void AddNewButton_Click(object sender, EventArgs e)
        {
            string newItemText = _textAddNew.Text;
            CommonLookupField.OpenLookupWeb(CrossSiteLookup, (web, list, field) =>
            {
                SPListItem newItem = list.Items.Add();
                newItem[field.Id] = newItemText;
                newItem.Update();
                if (_lookupField is ILookupAddNewItem)
                {
                    ((ILookupAddNewItem)_lookupField).OnItemAddded(newItem, field);
                }
            });
        }

        /// <summary>
        /// True only in New or Edit control mode when the field's add type is not None; Display
        /// mode never shows add-new controls.
        /// </summary>
        bool AllowItemsAdding
        {
            get
            {
                // Example: Edit mode with Online gives true; New mode with None gives false, and
                // Render then writes only the host's output.
                return (_lookupField.ControlMode == SPControlMode.New || _lookupField.ControlMode == SPControlMode.Edit) &&
                    CrossSiteLookup.LookupAddItemType != LookupAddItemType.None;
            }
        }
    }
}
