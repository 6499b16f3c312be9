/*
 * Tree nodes for BrowseTreeView that each stand for a SharePoint web, list, folder or file. Each
 * item constructor shows the HTML-encoded title or name, stores the item's SPObject serialization
 * in Value and its icon in ImageUrl, and keeps the owning tree in ownerTreeView. The SPObject is
 * disposed at the end of the constructor, so only the serialized string and the icon URL outlive
 * it.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Web.UI.WebControls;

namespace CysaRix.SharePoint.Common
{
  public class BrowseTreeNode : TreeNode
  {
    protected BrowseTreeView ownerTreeView;

    // Mono's TreeNodeCollection restores nodes from view state through the node type's public
    // parameterless constructor (.NET's asks the tree's CreateNode).
    public BrowseTreeNode()
    {
    }

    /// <summary>
    /// Passes the owner to the base TreeNode with isRoot false and sets no text, value or image.
    /// </summary>
    internal BrowseTreeNode(BrowseTreeView owner) : base(owner, false)
    {
      this.ownerTreeView = owner;
    }

    /// <summary>
    /// HtmlEncode makes names that contain markup characters show as literal text instead of
    /// rendering as HTML.
    /// </summary>
    internal BrowseTreeNode(BrowseTreeView owner, SPFolder folder) : base(SPHttpUtility.HtmlEncode(folder.Name))
    {
      using (SPObject spObj = new SPObject(folder))
      {
        this.Value = spObj.Serialize();
        this.ImageUrl = spObj.IconUrl;
        this.ownerTreeView = owner;
      }
    }

    internal BrowseTreeNode(BrowseTreeView owner, SPList list) : base(SPHttpUtility.HtmlEncode(list.Title))
    {
      using (SPObject spObj = new SPObject(list))
      {
        this.Value = spObj.Serialize();
        this.ImageUrl = spObj.IconUrl;
        this.ownerTreeView = owner;
      }
    }

    internal BrowseTreeNode(BrowseTreeView owner, SPWeb web) : base(SPHttpUtility.HtmlEncode(web.Title))
    {
      using (SPObject spObj = new SPObject(web))
      {
        this.Value = spObj.Serialize();
        this.ImageUrl = spObj.IconUrl;
        this.ownerTreeView = owner;
      }
    }

    internal BrowseTreeNode(BrowseTreeView owner, SPFile file) : base(SPHttpUtility.HtmlEncode(file.Name))
    {
      using (SPObject spObj = new SPObject(file))
      {
        this.Value = spObj.Serialize();
        this.ImageUrl = spObj.IconUrl;
        this.ownerTreeView = owner;
      }
    }
  }
}
