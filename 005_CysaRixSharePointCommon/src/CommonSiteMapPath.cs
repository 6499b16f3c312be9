/*
 * Builds a breadcrumb trail for list-level pages. The base SiteMapPath first builds its normal
 * trail, and its last control is hidden. The trail then continues with the current list, its
 * settings page and, if set, a title for the current page. Each extra crumb is a SiteMapPathNode
 * made by CreateItem, filled by InitializeItem from the configured templates and styles or from
 * default literal or link controls, and then appended to Controls. RelativeType and
 * CurrentPageTitle live in view state and must be set before the hierarchy is created.
 */
namespace CysaRix.SharePoint.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing.Design;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

/// <summary>
/// Site map path that displays breadcrumbs for simple operations such as changing list settings.
/// </summary>
public class CommonSiteMapPath : SiteMapPath
{
    public enum SiteMapPathRelative
    {
        ListSettings
    }

    [DefaultValue(SiteMapPathRelative.ListSettings)]
    public virtual SiteMapPathRelative RelativeType
    {
        // Stored as an int in view state, and falls back to ListSettings when it was never set.
        get { return (SiteMapPathRelative)ControlUtility.GetViewStateValue<int>(ViewState, "RelativeType", (int)SiteMapPathRelative.ListSettings); }
        set { ControlUtility.SetViewStateValue<int>(ViewState, "RelativeType", (int)value, (int)SiteMapPathRelative.ListSettings); }
    }
    public virtual string CurrentPageTitle
    {
        get { return ControlUtility.GetViewStateValue<string>(ViewState, "CurrentPageTitle", ""); }
        set { ControlUtility.SetViewStateValue<string>(ViewState, "CurrentPageTitle", value, ""); }
    }
    
    /// <summary>
    /// Always false, and assignments are ignored, so without a CurrentNodeTemplate the current
    /// crumb is rendered as encoded text, never as a link.
    /// </summary>
    public override bool RenderCurrentNodeAsLink
    {
        get { return false; }
        set { }
    }


    protected override void CreateControlHierarchy()
    {
        base.CreateControlHierarchy();

        switch (RelativeType)
        {
            case SiteMapPathRelative.ListSettings:
                // Hides the last control the base trail produced, so the list crumbs added next
                // take its place at the end.
                if (0 < this.Controls.Count)
                {
                    Controls[this.Controls.Count - 1].Visible = false;
                }
                // The page must run in a list context, since the list's members are read here
                // without a check.
                SPList list = SPContext.Current.List;
                CreateItem(SiteMapNodeItemType.Parent, list.Title, list.DefaultViewUrl);
                CreateSeparator();
                // Example: a web at /sites/a/ gives /sites/a/_layouts/listedit.aspx?List= followed
                // by the encoded list GUID. TrimEnd avoids a double slash, and a root web "/"
                // yields /_layouts/listedit.aspx.
                string listSettingsUrl = string.Format("{0}/_layouts/listedit.aspx?List={1}", list.ParentWeb.ServerRelativeUrl.TrimEnd('/'), SPHttpUtility.UrlKeyValueEncode(list.ID));
                // The label comes from the resource lookup for the key lstsetng_settings.
                CreateItem(SiteMapNodeItemType.Parent, ResourceUtility.GetResourceString("lstsetng_settings"), listSettingsUrl);

                // With an empty CurrentPageTitle the trail ends at the list settings link, with no
                // trailing separator.
                if (!string.IsNullOrEmpty(CurrentPageTitle))
                {
                    CreateSeparator();
                    CreateItem(SiteMapNodeItemType.Current, CurrentPageTitle, "");
                }

                break;
            default:
                // Any other value, such as an unknown int cast to the enum, throws.
                throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// Chooses a template and style by item type, with Root and Current falling back to
    /// NodeTemplate. It instantiates the template when there is one; otherwise it builds a default
    /// control.
    /// </summary>
    protected virtual void InitializeItem(SiteMapPathNode item)
    {
        ITemplate node = null;
        Style style = null;

        SiteMapNodeItemType itemType = item.ItemType;
        switch (itemType)
        {
            case SiteMapNodeItemType.Root:
                node = (base.RootNodeTemplate != null) ? base.RootNodeTemplate : base.NodeTemplate;
                style = base.RootNodeStyle;
                break;

            case SiteMapNodeItemType.Parent:
                node = base.NodeTemplate;
                style = base.NodeStyle;
                break;

            case SiteMapNodeItemType.Current:
                node = (base.CurrentNodeTemplate != null) ? base.CurrentNodeTemplate : base.NodeTemplate;
                style = base.CurrentNodeStyle;
                break;

            case SiteMapNodeItemType.PathSeparator:
                node = base.PathSeparatorTemplate;
                style = base.PathSeparatorStyle;
                break;
        }

        // Without a template, separators become encoded PathSeparator text, the current node
        // becomes encoded title text, and every other item becomes a hyperlink.
        if (node == null)
        {
            if (itemType == SiteMapNodeItemType.PathSeparator)
            {
                Literal p = new Literal();
                p.Mode = LiteralMode.Encode;
                p.Text = PathSeparator;
                item.Controls.Add(p);
                item.ApplyStyle(style);
            }
            else if ((itemType == SiteMapNodeItemType.Current) && !RenderCurrentNodeAsLink)
            {
                Literal literal = new Literal();
                literal.Mode = LiteralMode.Encode;
                literal.Text = item.Title;
                item.Controls.Add(literal);
                item.ApplyStyle(style);
            }
            else
            {
                HyperLink link = new HyperLink();
                if (style != null)
                {
                    // Underline is switched off only when a style exists; that style is applied to
                    // the link once it has been added.
                    link.Font.Underline = false;
                }
                link.EnableTheming = false;
                link.Enabled = this.Enabled;
                // URLs starting with \\ are path-encoded and resolved, but skip
                // ApplyAppPathModifier.
                if (item.Url.StartsWith(@"\\", System.StringComparison.Ordinal))
                {
                    link.NavigateUrl = this.ResolveClientUrl(HttpUtility.UrlPathEncode(item.Url));
                }
                else
                {
                    // Other URLs are path-encoded, resolved against this control and passed
                    // through ApplyAppPathModifier. With no HttpContext the raw URL is used
                    // unchanged.
                    link.NavigateUrl = (base.Context != null) 
                        ? this.Context.Response.ApplyAppPathModifier(this.ResolveClientUrl(HttpUtility.UrlPathEncode(item.Url))) 
                        : item.Url;
                }
                // The title is HTML-encoded here, so callers pass plain text.
                link.Text = HttpUtility.HtmlEncode(item.Title);
                if (ShowToolTips)
                {
                    link.ToolTip = item.Description;
                }
                item.Controls.Add(link);
                link.ApplyStyle(style);
            }
        }
        else
        {
            node.InstantiateIn(item);
            item.ApplyStyle(style);
        }
    }

    /// <summary>
    /// Carries one crumb's data for InitializeItem, and renders its children inside the default
    /// WebControl tag.
    /// </summary>
    public class SiteMapPathNode : WebControl
    {
        /// <summary>
        /// Item url
        /// </summary>
        public string Url 
        {
            get;
            set;
        }
        /// <summary>
        /// Item title
        /// </summary>
        public string Title
        {
            get;
            set;
        }
        /// <summary>
        /// Item description
        /// </summary>
        public string Description 
        {
            get;
            set;
        }
        /// <summary>
        /// Item type
        /// </summary>
        public SiteMapNodeItemType ItemType
        {
            get;
            set;
        }
    }

    private SiteMapPathNode CreateSeparator()
    {
        // A separator has an empty title and URL; its visible text comes from PathSeparator or
        // PathSeparatorTemplate.
        return CreateItem(SiteMapNodeItemType.PathSeparator, "", "");
    }

    /// <summary>
    /// The node is initialized before it is added to Controls. View state is then turned off on it,
    /// so nothing from these crumbs is saved across requests.
    /// </summary>
    private SiteMapPathNode CreateItem(SiteMapNodeItemType itemType, string title, string url)
    {
        SiteMapPathNode item = new SiteMapPathNode() { Title = title, ItemType = itemType, Url = url};

        this.InitializeItem(item);
        this.Controls.Add(item);
        item.EnableViewState = false;

        return item;
    }
}
