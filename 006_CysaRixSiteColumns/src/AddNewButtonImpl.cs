/*
 * Adds an "add new item" link to a cascaded lookup field control and hands the item the user
 * creates through it back to that control. CreateChildControls builds the anchor in New or Edit
 * mode when the field uses the new-item form. UpdateLinkNewFormUrl then wires the link to a form
 * URL. On SharePoint 2010 it opens a dialog whose OK result posts back with the NewItemAdded
 * argument. On 2007 it navigates through a registered script. On that postback, IsEventTarget
 * recognizes the event and OnLoad finds the current user's newest item from the last minute,
 * passing it to OnItemAdded. Render lays the field's own output and the link out in a table.
 */
using Microsoft.SharePoint.WebControls;
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace CysaRix.SiteColumns
{
    class AddNewButtonImpl
    {
        /// <summary>
        /// Postback argument that the 2010 dialog callback sends and that IsEventTarget compares
        /// against, ignoring case.
        /// </summary>
        private const String ARGUMENT_NewItemAdded = "NewItemAdded";
        /// <summary>
        /// Host control. Its Field is cast directly to CascadedLookupField, and the postback paths
        /// cast the control itself to ICascadedLookupItemsAdding.
        /// </summary>
        BaseFieldControl _lookupField;
        /// <summary>
        /// Created only in CreateChildControls when the add type is UsingNewItemForm, and null
        /// otherwise; UpdateLinkNewFormUrl, OnLoad and Render use it afterwards.
        /// </summary>
        HtmlAnchor _linkAddNew;

        public AddNewButtonImpl(BaseFieldControl lookupField)
        {
            _lookupField = lookupField;
        }

        /// <summary>
        /// True only in New or Edit mode with an add-item type other than None; for example,
        /// Display mode gives false whatever the field settings are.
        /// </summary>
        bool AllowItemsAdding
        {
            get
            {
                return (_lookupField.ControlMode == SPControlMode.New ||
                        _lookupField.ControlMode == SPControlMode.Edit) &&
                       !(CascadedLookup.LookupAddItemType == CascadedLookupAddNewItemType.None);
            }
        }

        /// <summary>
        /// Direct cast, so a field of any other type throws InvalidCastException on every member
        /// that reads this.
        /// </summary>
        private CascadedLookupField CascadedLookup
        {
            get
            {
                return (CascadedLookupField)_lookupField.Field;
            }
        }

        /// <summary>
        /// Does nothing when adding is not allowed; otherwise expects _linkAddNew to have been
        /// built already by CreateChildControls.
        /// </summary>
        internal void UpdateLinkNewFormUrl(string newFormURL)
        {
            if (AllowItemsAdding)
            {
                var request = _lookupField.Page.Request;
                String newFormURLQuery = newFormURL;
                if (Utility.IsSharePoint2010)
                {
                    // The callback posts back with the host's EventTarget and NewItemAdded only
                    // when the dialog result is 1 (OK), and the trailing "return false" cancels
                    // the anchor's own navigation. The URL is encoded as a JavaScript string
                    // literal so quotes in it stay inside the string.
                    _linkAddNew.Attributes["onclick"] =
                        string.Format(
                        "OpenPopUpPageWithTitle( '{0}', function(result, arg){{if(result == 1){{__doPostBack('{1}','{2}')}}}} );return false;",
                        SPHttpUtility.EcmaScriptStringLiteralEncode(newFormURLQuery), ((ICascadedLookupItemsAdding)_lookupField).EventTarget, ARGUMENT_NewItemAdded);
                }
                else // 2007
                {
                    // The href carries the URL as well, while onclick calls AddNewItemNavigate
                    // from the script block registered in CreateChildControls and returns its
                    // false to cancel the plain href.
                    _linkAddNew.HRef = newFormURLQuery;
                    _linkAddNew.Attributes["onclick"] = string.Format("javascript:return AddNewItemNavigate('{0}', true);",
                        newFormURLQuery.ToString());
                }
            }
        }


        internal void CreateChildControls()
        {
            TryCatch.Run(() =>
            {
                if (AllowItemsAdding &&
                    CascadedLookup.LookupAddItemType == CascadedLookupAddNewItemType.UsingNewItemForm)
                {
                    _linkAddNew = new HtmlAnchor();
                    // A null or empty configured link text falls back to the field's default text
                    // constant.
                    String textLink = String.IsNullOrEmpty(CascadedLookup.AddNewLinkText)
                        ? CascadedLookupField.PROPERTY_AddNewLinkText_DEFAULT
                        : CascadedLookup.AddNewLinkText;
                    _linkAddNew.InnerHtml = textLink;

                    _linkAddNew.Attributes["class"] = "ms-addnew";
                    _linkAddNew.Style[HtmlTextWriterStyle.Cursor] = "pointer";
                    _linkAddNew.Target = "_self";
                    var request = _lookupField.Page.Request;


                    // Only the 2007 branch adds the link to the host's child controls and
                    // registers the navigation helper. The helper is checked by type and key, so
                    // several lookup fields on one page share one copy.
                    if (!Utility.IsSharePoint2010)
                    {
                        string scriptKey = "CascadedLookupAddNewItem";
                        if (!_lookupField.Page.ClientScript.IsClientScriptBlockRegistered(typeof(CascadedLookupField), scriptKey))
                        {
                            // The helper appends Source set to the escaped current page URL,
                            // joined with "&" if the URL already has a query and "?" otherwise;
                            // for example, "NewForm.aspx?List=X" becomes
                            // "NewForm.aspx?List=X&Source=…". It then navigates and returns false.
                            _lookupField.Page.ClientScript.RegisterClientScriptBlock(
                                typeof(CascadedLookupField),
                                scriptKey,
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
                        _lookupField.Controls.Add(_linkAddNew);
                    }
                }
            });
        }

        /// <summary>
        /// True only when adding is allowed, the page exists and is a postback, __EventTarget
        /// equals the host's EventTarget, and __EventArgument equals NewItemAdded, with both checks
        /// ignoring case.
        /// </summary>
        internal bool IsEventTarget()
        {
            var result = false;

            if (AllowItemsAdding)
            {
                var page = _lookupField.Page;
                if (page != null && page.IsPostBack)
                {
                    var evtTarget = page.Request["__EventTarget"];
                    var evtArgs = _lookupField.Page.Request["__EventArgument"];
                    result = String.Equals(evtTarget, (_lookupField as ICascadedLookupItemsAdding).EventTarget,
                                       StringComparison.InvariantCultureIgnoreCase)
                             && String.Equals(evtArgs, ARGUMENT_NewItemAdded, StringComparison.InvariantCultureIgnoreCase);
                }
            }

            return result;
        }

        /// <summary>
        /// Runs the search only on the NewItemAdded postback and only when the link exists, which
        /// means the new-item form path is in use.
        /// </summary>
        internal void OnLoad()
        {
            if (IsEventTarget() &&
                _linkAddNew != null && IsEventTarget())
            {
                var cascadedLookupCurrent = CascadedLookup;
                CommonLookupField.OpenLookupWeb(cascadedLookupCurrent,
                    (web, list, field) =>
                    {
                        // Find item by current Author on list with maximum Created
                        var spQuery = new SPQuery();
                        // Only the ID column is requested, because the item is only handed on to
                        // OnItemAdded.
                        spQuery.ViewFields = QueryBuilder.BuildViewFieldsPart("ID");

                        var authorField = Utility.GetFieldByInternalName(list.Fields, "Author");
                        var createdField = Utility.GetFieldByInternalName(list.Fields, "Created");
                        var qCurrentUser = QueryBuilder.BuildQueryOperandCurrentUser(authorField,
                            QueryBuilder.ArithmeticOperator.Eq);
                        // The window is one minute. At a postback at 10:05:30 UTC, only items
                        // created at or after 10:04:30 match, so an item saved more than a minute
                        // before the postback is not found.
                        var dateItemCreated = DateTime.UtcNow.AddMinutes(-1);
                        var qCreatedDate = QueryBuilder.BuildQueryOperand(createdField,
                            SPUtility.CreateISO8601DateTimeFromSystemDateTime(dateItemCreated),
                            QueryBuilder.ArithmeticOperator.Geq);
                        var qCombined = QueryBuilder.UnionOperands("And", qCurrentUser, qCreatedDate);

                        // RecursiveAll also finds items stored inside folders of the lookup list.
                        spQuery.ViewAttributes = "Scope=\"RecursiveAll\"";
                        // Newest-first ordering makes items[0] the most recently created match.
                        spQuery.Query = String.Format(@"
<Where>
    {0}
</Where>
<OrderBy><FieldRef Name='Created' Ascending='FALSE'/></OrderBy>", qCombined);

                        var items = list.GetItems(spQuery);
                        // A null or empty result means OnItemAdded is not called at all.
                        var newItem = items != null && 0 < items.Count ? items[0] : null;
                        if (newItem != null)
                        {
                            (_lookupField as ICascadedLookupItemsAdding).OnItemAdded(newItem);
                        }
                    }
                );
            }
        }

        /// <summary>
        /// The host control's own rendering, passed in so this class can wrap it.
        /// </summary>
        public delegate void RenderDelegate(HtmlTextWriter writer);

        /// <summary>
        /// When adding is allowed, the output is an outer table with two rows. The first cell,
        /// spanning two columns, holds the host's normal output; the second row holds the link
        /// drawn by RenderAddNewContent. Otherwise only the host's output is written.
        /// </summary>
        internal void Render(HtmlTextWriter writer, RenderDelegate render)
        {
            TryCatch.Run(() =>
            {
                if (AllowItemsAdding)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "1");
                    writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "1");
                    writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
                    writer.RenderBeginTag(HtmlTextWriterTag.Table);
                    writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                    writer.AddAttribute(HtmlTextWriterAttribute.Colspan, "2");
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    if (CascadedLookup.LookupAddItemType == CascadedLookupAddNewItemType.UsingNewItemForm)
                    {
                        // The link is hidden while the host renders, so that as the host's child
                        // control it does not appear in the first row. It is then shown again so
                        // RenderAddNewContent can draw it in the second row.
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
                else
                {
                    render(writer);
                }
            });
        }

        /// <summary>
        /// Inner table row; with the new-item form type, one cell holds the rect.gif icon, a
        /// non-breaking space and the link, and otherwise the row is empty.
        /// </summary>
        internal void RenderAddNewContent(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
            writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "99%");
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            if (CascadedLookup.LookupAddItemType == CascadedLookupAddNewItemType.UsingNewItemForm)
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
    }
}
