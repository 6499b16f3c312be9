// Stand-in for the ASP.NET Web Parts types Mono's System.Web lacks (WebPartManager and
// WebPartDisplayMode): the page's web part manager, with its display modes (browse, design, edit),
// the web part being edited and the deletion of a web part. SharePoint's SPWebPartManager builds
// on it to load and keep each page's web parts.
using System;
using System.Collections.Generic;

namespace System.Web.UI.WebControls.WebParts
{
    public abstract class WebPartDisplayMode
    {
        protected WebPartDisplayMode(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public virtual bool AllowPageDesign { get { return false; } }

        public virtual bool AssociatedWithToolZone { get { return false; } }

        public virtual bool ShowHiddenWebParts { get { return AllowPageDesign; } }

        private sealed class Mode : WebPartDisplayMode
        {
            private readonly bool _design;
            private readonly bool _toolZone;

            internal Mode(string name, bool design, bool toolZone) : base(name)
            {
                _design = design;
                _toolZone = toolZone;
            }

            public override bool AllowPageDesign { get { return _design; } }

            public override bool AssociatedWithToolZone { get { return _toolZone; } }
        }

        internal static WebPartDisplayMode Create(string name, bool design, bool toolZone)
        {
            return new Mode(name, design, toolZone);
        }
    }

    public class WebPartManager : Control
    {
        public static readonly WebPartDisplayMode BrowseDisplayMode = WebPartDisplayMode.Create("Browse", false, false);
        public static readonly WebPartDisplayMode DesignDisplayMode = WebPartDisplayMode.Create("Design", true, false);
        public static readonly WebPartDisplayMode EditDisplayMode = WebPartDisplayMode.Create("Edit", true, true);

        private static readonly object s_itemsKey = new object();

        internal readonly List<WebPart> _webParts = new List<WebPart>();
        private WebPartDisplayMode _displayMode = BrowseDisplayMode;

        public WebPartDisplayMode DisplayMode
        {
            get { return _displayMode; }
            set { _displayMode = value ?? BrowseDisplayMode; }
        }

        /// <summary>The web part whose tool pane is open (edit display mode), or null.</summary>
        public WebPart SelectedWebPart { get; private set; }

        /// <summary>The page's web parts, in zone order.</summary>
        public IList<WebPart> WebParts { get { return _webParts.AsReadOnly(); } }

        public static WebPartManager GetCurrentWebPartManager(Page page)
        {
            return page == null ? null : page.Items[s_itemsKey] as WebPartManager;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.Items[s_itemsKey] = this;
        }

        public void BeginWebPartEditing(WebPart webPart)
        {
            SelectedWebPart = webPart;
            DisplayMode = EditDisplayMode;
        }

        public void EndWebPartEditing()
        {
            SelectedWebPart = null;
            DisplayMode = DesignDisplayMode;
        }

        /// <summary>Removes the web part from the page (and, for SharePoint's manager, from the page's stored web parts).</summary>
        public void DeleteWebPart(WebPart webPart)
        {
            if (webPart == null || !_webParts.Contains(webPart))
            {
                throw new ArgumentException("The web part is not on this page.", "webPart");
            }
            RemoveWebPart(webPart);
        }

        protected virtual void RemoveWebPart(WebPart webPart)
        {
            _webParts.Remove(webPart);
            if (SelectedWebPart == webPart)
            {
                SelectedWebPart = null;
            }
            if (webPart.Parent != null)
            {
                webPart.Parent.Controls.Remove(webPart);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
        }
    }
}
