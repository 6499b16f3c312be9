using System;
using Microsoft.SharePoint.WebPartPages;
using System.Web;
using System.Web.UI;

using CysaRix.License;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// Abstract web part which implements the common logic for CysaRix web part, by handling 
    /// the product licensing, rendering badging and tool pane.
    /// </summary>
    public abstract class CommonWebPart : Microsoft.SharePoint.WebPartPages.WebPart
    {
        /// <summary>
        /// Gets the product of the web part, which will be used to verify the license and provide
        /// the product badging.
        /// </summary>
        /// <value>The product of the web part.</value>
        protected abstract ProductInfo ProductInfo
        {
            get;
        }

        /// <summary>
        /// Creates the web part tool pane.
        /// </summary>
        /// <remarks>
        /// Override this method to supply the tool pane UI of the web part, if any.
        /// </remarks>
        /// <returns>The web part tool pane.</returns>
        protected virtual CommonToolPart CreateToolPart()
        {
            return null;
        }

        /// <summary>
        /// Gets the content of the web part.
        /// </summary>
        /// <returns>The content of the web part if already initialized, otherwise it is null.</returns>
        protected virtual Control ContentControl
        {
            get
            {
                // ensure child controls creation
                // and return the first one, if any
                EnsureChildControls();
                // Child controls are created first so that a web part whose CreateChildControls
                // adds nothing still reports null here instead of failing on an empty collection.
                if( 0 >= Controls.Count ) return null;
                return Controls[0];
            }
        }

        /// <summary>
        /// Determines whether the web part is in edit mode or design view.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if the web part is in edit mode or design view; otherwise, <c>false</c>.
        /// </returns>
        public bool IsInDesignView()
        {
            bool bInDesignView = false;

            // Any failure while reading the display mode is swallowed, and the method then reports
            // false, which means normal browse mode.
            TryCatch.Run( delegate()
            {
                if( WebPartManager != null )
                {
                    System.Web.UI.WebControls.WebParts.WebPartDisplayMode currentMode = WebPartManager.DisplayMode;
                    // Design and edit display modes both count as design view, because the tool
                    // pane can be open in either of them.
                    bInDesignView = ( currentMode == System.Web.UI.WebControls.WebParts.WebPartManager.DesignDisplayMode || currentMode == System.Web.UI.WebControls.WebParts.WebPartManager.EditDisplayMode );
                }
            } );

            return bInDesignView;
        }

        /// <summary>
        /// Determines whether the web part is in web part gallery preview view.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if the web part is in web part gallery preview view; otherwise, <c>false</c>.
        /// </returns>
        public bool IsInPreviewView()
        {
            bool bInPreviewView = false;

            TryCatch.Run( delegate()
            {
                // Preview is only checked outside design or edit mode, so an edited page never
                // counts as a gallery preview even when its path matches.
                if( !DesignMode && !IsInDesignView() )
                {
                    string sPath = Page.Request.Path;
                    // The match is a case-insensitive substring anywhere in the request path, so
                    // any path that contains the gallery preview page name counts as preview.
                    bInPreviewView = ( !String.IsNullOrEmpty( sPath ) && ( -1 != sPath.IndexOf( "WPPrevw.aspx", StringComparison.InvariantCultureIgnoreCase ) ) );
                }
            } );

            return bInPreviewView;
        }
        
        /// <summary>
        /// This method is called after Controls are initialized. It notifies the web part that execution is about to begin.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> that contains the event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            // track, if we need to show the web part content to the user
            TryCatch.Run( delegate()
            {
                // Reading ContentControl forces child control creation, so the visibility decision
                // below is made against the real content control.
                Control contentControl = ContentControl;
                if( contentControl != null )
                {
                    bool bInPreviewView = IsInPreviewView();
                    ProductInfo productInfo = ProductInfo;

                    // A control that the derived part has already hidden stays hidden; the licence
                    // check can only hide content, it never shows it.
                    if( contentControl.Visible )
                    {
                        // if not licensed - we don't show its content to user,
                        // otherwise there may be issues on other machines that user might have
                        // copy/pasted license file (Web.Config into ~/bin directory);
                        // if we are in preview mode, then we show the web part content anyway,
                        // so users get interest to try/buy the web parts
                        contentControl.Visible = bInPreviewView || LicenseProvider.AllowProductRendering( productInfo );
                    }                    
                }
            } );

            // The base call comes after the visibility change, so the base pre-render already sees
            // the licence-driven visibility.
            base.OnPreRender( e );
        }

        /// <summary>
        /// Renders the badging for the web part.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            // Badge rendering failures are swallowed so that the web part's own contents are still
            // written below.
            TryCatch.Run( delegate ()
            {
                if( !DesignMode ) 
                {
                    TryCatch.Run( delegate()
                    {
                        // Do not perform security trimming, because 
                        // 1) it may not work with Anonymous users
                        // 2) it is a potential security threat
                        
                        // render web part badge
                        string sEncodedSourceUrl = Microsoft.SharePoint.Utilities.SPHttpUtility.UrlKeyValueEncode( Microsoft.SharePoint.SPContext.Current.Web.Site.MakeFullUrl( Page.Request.RawUrl ) );
                        // The full URL of the current request is key-value encoded before it is
                        // passed as the source URL for the badge.
                        LicenseUtility.Render( ProductInfo, delegate( HtmlTextWriter output )
                        {
                            // intentionally left empty;
                            // used for rendering the web part information only
                        }, writer, sEncodedSourceUrl, this, false );
                    } );
                }
            } );
            
            // The badge is written before the base contents, so it always appears ahead of the web
            // part body.
            base.RenderContents( writer );
        }

        /// <summary>
        /// Gets the collection of ToolPart objects that define the tool pane for the Web Parts page.
        /// </summary>
        /// <returns>
        /// A collection of ToolPart objects that define the tool pane for the Web Parts page.
        /// </returns>
        /// <PermissionSet><IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="Assertion, UnmanagedCode"/><IPermission class="Microsoft.SharePoint.Security.SharePointPermission, Microsoft.SharePoint.Security, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c" version="1" ObjectModel="Unsafe"/></PermissionSet>
        public override ToolPart[] GetToolParts()
        {
            // If CreateToolPart throws, the exception is swallowed and null is returned instead of
            // the base tool parts.
            ToolPart[] toolParts = null;

            TryCatch.Run( delegate()
            {
                CommonToolPart commonTool = CreateToolPart();
                if( commonTool != null ) 
                {
                    // The custom tool part is placed ahead of the standard web part tool part, so
                    // it shows first in the tool pane.
                    toolParts = new ToolPart[2];
                    toolParts[0] = commonTool;
                    toolParts[1] = new WebPartToolPart();
                }
                else
                {
                    toolParts = base.GetToolParts();
                }
            } );

            return toolParts;
        }
    }
}
