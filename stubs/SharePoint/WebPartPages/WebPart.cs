// Stand-in for SharePoint's web part base class (Microsoft.SharePoint.WebPartPages.WebPart) over
// Mono's System.Web WebPart, which has no WebPartManager property: the manager of the page it is
// on, its tool parts, its client qualifier, and SaveProperties.
using System;
using System.Web.UI;

namespace Microsoft.SharePoint.WebPartPages
{
    public class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        internal System.Web.UI.WebControls.WebParts.WebPartManager _manager;
        internal SPWebPartData _data;
        internal int _index;
        private System.Web.UI.WebControls.ContentDirection _direction;

        /// <summary>The manager of the web part page the part is on; null for a part used on its own.</summary>
        protected System.Web.UI.WebControls.WebParts.WebPartManager WebPartManager { get { return _manager; } }

        /// <summary>True when the part is not on a web part page (Mono's base always answers true).</summary>
        public new bool IsStandalone { get { return _manager == null; } }

        /// <summary>A name unique on the page for the part's client script ("WPQ1", "WPQ2", ...).</summary>
        public string Qualifier { get { return "WPQ" + _index; } }

        /// <summary>The zone the part is in on its page.</summary>
        public string ZoneID { get { return _data == null ? null : _data.ZoneId; } }

        /// <summary>When set, the page keeps the part's personalizable properties at the end of the request.</summary>
        public bool SaveProperties { get; set; }

        /// <summary>The part's text direction (Mono's base does not implement it; Panel reads it when rendering).</summary>
        public override System.Web.UI.WebControls.ContentDirection Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }

        /// <summary>
        /// The part's child controls: the control's own collection, which it renders (Mono's Part
        /// declares a Controls of its own in a new slot, whose controls are never rendered).
        /// </summary>
        public override ControlCollection Controls
        {
            get { return ((Control)this).Controls; }
        }

        /// <summary>Binds the part's data as a plain control does (Mono's base does not implement it).</summary>
        public override void DataBind()
        {
            DataBind(true);
        }

        /// <summary>The tool parts of the part's tool pane: the standard ones unless the part has its own.</summary>
        public virtual ToolPart[] GetToolParts()
        {
            return new ToolPart[] { new WebPartToolPart(), new CustomPropertyToolPart() };
        }
    }

    public class WebPartPageUserException : Exception
    {
        public WebPartPageUserException()
        {
        }

        public WebPartPageUserException(string message) : base(message)
        {
        }

        public WebPartPageUserException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
