/*
 * An image control that adjusts its attributes at render time. An empty source gets a placeholder,
 * a PNG source on IE6 is drawn through a filter, a missing alt is rendered empty, and ToolTip
 * becomes the title.
 */
using System;
using System.Web;
using System.Web.UI.HtmlControls;

namespace CysaRix.SharePoint.Common.Common
{
 public class HtmlImageEx : HtmlImage
 {
  private String _tooltip = "";
  public String ToolTip
  {
   set { _tooltip = value; }
   get { return _tooltip; }
  }
  #region Methods.Accessibility.Public.Override.Control
  protected override void RenderAttributes(System.Web.UI.HtmlTextWriter writer)
  {
   string src = Src;
   var ctx = System.Web.HttpContext.Current;
   if (String.IsNullOrEmpty( src ))
   {
    if( ctx == null )
     Attributes[ "src" ] = "";
    else
    {
     // With a request, an empty src stays empty on secure connections or for Safari agents and
     // becomes javascript:'' otherwise. Without an HttpContext it is simply empty.
     var newSrc = Page != null && Page.Request != null &&
      ( Page.Request.IsSecureConnection ||
      ( Page.Request.UserAgent != null && -1 < Page.Request.UserAgent.IndexOf( "Safari" ) ) ) ? "" : "javascript:''";
     Attributes[ "src" ] = newSrc;
    }
   }
   else if( ctx != null && BrowserCompatibility.IsIE6( ctx ) )
   {
    // dotIndex is the position after the last dot, or 0 when there is none. For img/logo.PNG it
    // points at PNG, which lower-cases to png, so the filter loads the resolved URL and src is
    // written as blank.gif.
    var dotIndex = src.LastIndexOf( '.' ) + 1;
    if( 0 < dotIndex && dotIndex < src.Length &&
      src.Substring( dotIndex ).ToLowerInvariant() == "png" )
    {
     var resolved = ResolveClientUrl( src );
     Style[ System.Web.UI.HtmlTextWriterStyle.Filter ] = 
      String.Format( "progid:DXImageTransform.Microsoft.AlphaImageLoader(src='{0}',sizingMethod=scale);", resolved );
     writer.WriteAttribute( "src", "/_layouts/images/blank.gif" );
     Attributes[ "src" ] = "";
    }
   }
   if (String.IsNullOrEmpty(Alt))
    Attributes["alt"] = "";
   if (!String.IsNullOrEmpty(ToolTip))
    Attributes["title"] = ToolTip;
   base.RenderAttributes(writer);
  }
  #endregion
  #region Methods.Accessibility.Public.Control.Render
  protected override void Render( System.Web.UI.HtmlTextWriter writer )
  {
   base.Render( writer );
  }
  #endregion
 }
}
