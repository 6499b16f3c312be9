/*
 * Shows a lazily loaded ASP.NET tree of a SharePoint site's webs, lists, folders and files, from
 * which the user checks or selects items. Each node's Value holds a serialized SPObject;
 * OnTreeNodePopulate deserializes it and calls the matching Populate/Add method, which creates
 * child nodes through the virtual CreateNode overloads. Filter decides which object kinds appear,
 * ListFilter narrows lists by base type, and CheckBoxes with Multiselection decide how nodes can
 * be picked. On the first request only, OnPreRender builds the root node and then restores the
 * SelectedNodes values by walking up through GetParentNodeValue and expanding each ancestor on the
 * way back down. Settings live in ViewState, so they persist across postbacks, but SelectedNodes
 * lives only in a field.
 */
namespace CysaRix.SharePoint.Common
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;

    using Microsoft.SharePoint;
    using System.Web.Security;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.WebPartPages;
    using Microsoft.SharePoint.Utilities;

    #region BrowseTreeView

    public class BrowseTreeView : TreeView
    {
        #region Static members

        /// <summary>
        /// Decides whether a folder should appear as a browsable node. It returns false for a
        /// folder that has neither a containing document library nor a parent list, and for folders
        /// named "Forms" or "Attachments". Because ret starts as true, a folder counts as a user
        /// folder unless the test explicitly rejects it.
        /// </summary>
        internal static bool IsUserFolder(SPFolder folder)
        {
            bool ret = true;
            TryCatch.RunWithoutException(
                delegate()
                {
                    Guid docLibId = folder.ContainingDocumentLibrary;
                    if ((Guid.Empty.Equals(docLibId) && folder.ParentListId.Equals(Guid.Empty)) ||
                        folder.Name == "Forms" || folder.Name == "Attachments")
                    {
                        ret = false;
                    }
                }
            );
            return ret;
        }
        /// <summary>
        /// Returns true only when value contains every bit of every flag. For example, value
        /// SPFolder|SPFile with flag SPFolder gives true, and with flag SPWeb it gives false. With
        /// no flags passed, the loop never runs and the result is true.
        /// </summary>
        internal static bool CheckFlags(ESPObjectType value, params ESPObjectType[] flags)
        {
            foreach (ESPObjectType flag in flags)
            {
                if ((value & flag) != flag)
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region Properties


        /// <summary>
        /// Serialized SPObject for the tree's root. Empty means CreateRootNode falls back to the
        /// site's root web.
        /// </summary>
        public string RootNodeValue
        {
            get
            {
                string state = this.ViewState["rtNodVal"] as string;
                return (state != null ? state : string.Empty);
            }
            set { this.ViewState["rtNodVal"] = value; }
        }
        /// <summary>
        /// A stored Guid.Empty is treated the same as unset, so the getter falls back to the
        /// current context's site ID.
        /// </summary>
        public Guid SPSiteID
        {
            get
            {
                object res = this.ViewState["SPSiteID"];
                if (res == null || (Guid)res == Guid.Empty)
                {
                    return SPContext.Current.Site.ID;
                }
                return (Guid)res;
            }
            set { this.ViewState["SPSiteID"] = value; }
        }
        private List<string> _selectedNodes;
        /// <summary>
        /// Values to check or select on first render. They are held in a field rather than
        /// ViewState, so they must be set on each request that needs them, and the getter never
        /// returns null.
        /// </summary>
        public List<string> SelectedNodes
        {
            set { _selectedNodes = value; }
            get
            {
                if (_selectedNodes == null)
                {
                    _selectedNodes = new List<string>();
                }
                return _selectedNodes;
            }
        }

        /// <summary>
        /// Allowed list base types, where an empty list means all types pass. The getter stores a
        /// new list in ViewState so that items added to the returned list are kept.
        /// </summary>
        public List<SPBaseType> ListFilter
        {
            get
            {
                List<SPBaseType> lst = this.ViewState["ListFilter"] as List<SPBaseType>;
                if (lst == null)
                {
                    lst = new List<SPBaseType>();
                    this.ViewState["ListFilter"] = lst;
                }
                return lst;
            }
            set { this.ViewState["ListFilter"] = value; }
        }
        /// <summary>
        /// Object kinds that may appear in the tree. Defaults to ALL, and each Populate/Add step
        /// tests it with CheckFlags.
        /// </summary>
        public ESPObjectType Filter
        {
            get
            {
                object lst = this.ViewState["Filter"];
                return (lst == null ? ESPObjectType.ALL : (ESPObjectType)lst);
            }
            set { this.ViewState["Filter"] = value; }
        }
        /// <summary>
        /// Object kinds the user may pick. Defaults to folders and files, so web and list nodes
        /// only expand.
        /// </summary>
        public ESPObjectType CheckBoxes
        {
            get
            {
                object lst = this.ViewState["SelCheckBoxes"];
                return (lst == null ? (ESPObjectType.SPFolder | ESPObjectType.SPFile) : (ESPObjectType)lst);
            }
            set { this.ViewState["SelCheckBoxes"] = value; }
        }
        public bool Multiselection
        {
            get
            {
                object lst = this.ViewState["Multiselection"];
                return (lst == null ? false : (bool)lst);
            }
            set { this.ViewState["Multiselection"] = value; }
        }

        #endregion

        #region Create Node

        /// <summary>
        /// Builds a node from a serialized SPObject, resolved against SPSiteID, and applies the
        /// selection mode for its type. It returns null for empty data, for a combined web-and-list
        /// type, for unmatched types, or when the referenced object is missing. CreateRootNode
        /// relies on this null to fall back to the root web.
        /// </summary>
        private BrowseTreeNode CreateNode(string data)
        {
            BrowseTreeNode node = null;
            if (!String.IsNullOrEmpty(data))
            {
                using (SPObject info = SPObject.Deserialize(data, this.SPSiteID))
                {
                    switch (info.ObjectType)
                    {
                        case ESPObjectType.SPWeb:
                            if (info.Web != null) node = this.CreateNode(info.Web, null); break;
                        case ESPObjectType.SPList:
                            if (info.List != null) node = this.CreateNode(info.List, null); break;
                        case ESPObjectType.SPFolder:
                            if (info.Folder != null) node = this.CreateNode(info.Folder, null); break;
                        case ESPObjectType.SPFile:
                            if (info.File != null) node = this.CreateNode(info.File, null); break;
                        case ESPObjectType.SPWeb | ESPObjectType.SPList: break;
                    }

                    if (node != null)
                    {
                        this.SetNodeSelectionMode(node, info.ObjectType);
                    }
                }
            }
            return node;
        }
        /// <summary>
        /// The base overloads ignore parent. They are virtual so a derived tree can supply its own
        /// node type.
        /// </summary>
        internal virtual BrowseTreeNode CreateNode(SPFolder folder, TreeNode parent)
        {
            return new BrowseTreeNode(this, folder);
        }
        internal virtual BrowseTreeNode CreateNode(SPList list, TreeNode parent)
        {
            return new BrowseTreeNode(this, list);
        }
        internal virtual BrowseTreeNode CreateNode(SPWeb web, TreeNode parent)
        {
            return new BrowseTreeNode(this, web);
        }
        internal virtual BrowseTreeNode CreateNode(SPFile file, TreeNode parent)
        {
            return new BrowseTreeNode(this, file);
        }

        #endregion

        #region Get Checked Nodes

        /// <summary>
        /// Collects the Value of every checked node in depth-first pre-order, so a checked parent
        /// is listed before its checked descendants.
        /// </summary>
        public List<string> GetSelectedNodes()
        {
            List<string> result = new List<string>();
            GetCheckedNodes(this.Nodes, result);
            return result;
        }
        private static void GetCheckedNodes(TreeNodeCollection nodes, List<string> selectedNodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Checked)
                {
                    selectedNodes.Add(node.Value);
                }
                if (node.ChildNodes.Count > 0)
                {
                    GetCheckedNodes(node.ChildNodes, selectedNodes);
                }
            }
        }

        #endregion

        #region Setup selection tree node

        /// <summary>
        /// Expands down to each value and checks its node. Each value has its own try, so one value
        /// that cannot be resolved does not stop the rest from being checked.
        /// </summary>
        private void CheckNodes(List<string> selectedNodes)
        {
            if (selectedNodes != null)
            {
                foreach (string nodeValue in selectedNodes)
                {
                    try
                    {
                        TreeNode targeNode = this.ExpandParentNodes(nodeValue);
                        if (targeNode != null)
                        {
                            targeNode.Checked = true;
                        }
                    }
                    catch { }
                }
            }
        }
        /// <summary>
        /// Walks up from value with GetParentNodeValue until it gets null or empty, pushing each
        /// ancestor. The stack then pops the topmost ancestor first, for example web, then list,
        /// then folder for a file. At each level the matching node, compared by deserialized ID, is
        /// expanded and its children become the next search set. When an ancestor has no match at
        /// that level, children stays unchanged and the next ancestor is searched in the same
        /// collection. The method returns the node whose ID equals value's, or null.
        /// </summary>
        private TreeNode ExpandParentNodes(string value)
        {
            Stack<string> paredRslt = new Stack<string>();
            for (string parentValue = this.GetParentNodeValue(value); !string.IsNullOrEmpty(parentValue); parentValue = this.GetParentNodeValue(parentValue))
            {
                paredRslt.Push(parentValue);
            }
            TreeNodeCollection children = this.Nodes;
            while (paredRslt.Count > 0)
            {
                string itemValue = paredRslt.Pop();
                foreach (TreeNode item in children)
                {
                    using (SPObject infoNodeValue = SPObject.Deserialize(itemValue))
                    {
                        using (SPObject infoCheck = SPObject.Deserialize(item.Value))
                        {
                            if (infoNodeValue.ID == infoCheck.ID)
                            {
                                item.Expand();
                                children = item.ChildNodes;
                                break;
                            }
                        }
                    }
                }
            }
            foreach (TreeNode item in children)
            {
                using (SPObject infoValue = SPObject.Deserialize(value))
                {
                    using (SPObject infoItemNodeValue = SPObject.Deserialize(item.Value))
                    {
                        if (infoValue.ID == infoItemNodeValue.ID)
                        {
                            return item;
                        }
                    }
                }
            }
            return null;
        }
        private string GetParentNodeValue(string nodeValue)
        {
            string sRet = null;
            // Returns the serialized parent of nodeValue, or null when there is none or the
            // Filter/ListFilter settings exclude the relevant kinds. That null ends the ancestor
            // walk in ExpandParentNodes.
            using (SPObject nodeInfo = SPObject.Deserialize(nodeValue, this.SPSiteID))
            {
                switch (nodeInfo.ObjectType)
                {
                    case ESPObjectType.SPWeb:
                        if (CheckFlags(this.Filter, ESPObjectType.SPWeb) && nodeInfo.Web != null)
                        {
                            using (SPWeb web = nodeInfo.Web.ParentWeb)
                            {
                                if (web != null)
                                {
                                    using (SPObject info = new SPObject(nodeInfo.Web.ParentWeb))
                                    {
                                        sRet = info.Serialize();
                                    }
                                }
                            }
                        }
                        break;
                    case ESPObjectType.SPList:
                        // A list's parent is its web, but only when both webs and lists are shown
                        // and the list's base type passes ListFilter.
                        if (CheckFlags(this.Filter, ESPObjectType.SPWeb, ESPObjectType.SPList) &&
                            nodeInfo.List != null && (this.ListFilter.Count == 0 || this.ListFilter.Contains(nodeInfo.List.BaseType)))
                        {
                            using (SPObject info = new SPObject(nodeInfo.Web))
                            {
                                sRet = info.Serialize();
                            }
                        }
                        break;
                    case ESPObjectType.SPFolder:
                        if (CheckFlags(this.Filter, ESPObjectType.SPFolder) && nodeInfo.Folder != null && nodeInfo.List != null)
                        {
                            // A folder directly under the list root, or under a folder
                            // IsUserFolder rejects, takes the list as its parent, which mirrors
                            // how AddListNodes and AddFolderNodes place nodes.
                            if (nodeInfo.Folder.ParentFolder == null || nodeInfo.Folder.ParentFolder == nodeInfo.List.RootFolder
                                 || !BrowseTreeView.IsUserFolder(nodeInfo.Folder.ParentFolder))
                            {
                                if (CheckFlags(ESPObjectType.SPList))
                                {
                                    using (SPObject info = new SPObject(nodeInfo.List))
                                    {
                                        sRet = info.Serialize();
                                    }
                                }
                            }
                            else
                            {
                                using (SPObject info = new SPObject(nodeInfo.Folder.ParentFolder))
                                {
                                    sRet = info.Serialize();
                                }
                            }
                        }
                        break;
                    case ESPObjectType.SPFile:
                        if (CheckFlags(this.Filter, ESPObjectType.SPFolder, ESPObjectType.SPFile) &&
                            nodeInfo.File != null && nodeInfo.Folder != null)
                        {
                            // Files use the same rule as folders: a file in the list root or in a
                            // rejected folder takes the list as its parent, and otherwise its
                            // containing folder.
                            if (nodeInfo.Folder == null || nodeInfo.Folder == nodeInfo.List.RootFolder
                                || !BrowseTreeView.IsUserFolder(nodeInfo.Folder))
                            {
                                if (CheckFlags(ESPObjectType.SPList))
                                {
                                    using (SPObject info = new SPObject(nodeInfo.List))
                                    {
                                        sRet = info.Serialize();
                                    }
                                }
                            }
                            else
                            {
                                using (SPObject info = new SPObject(nodeInfo.Folder))
                                {
                                    sRet = info.Serialize();
                                }
                            }
                        }
                        break;
                }
            }
            return sRet;
        }

        #endregion

        #region Populate with data

        /// <summary>
        /// Subwebs are added before lists, so within a web node the subsites are listed first.
        /// </summary>
        private void PopulateWeb(TreeNode parentNode, SPWeb web)
        {
            if (CheckFlags(this.Filter, ESPObjectType.SPWeb))
            {
                // Only subwebs the current user can access are returned.
                SPWebCollection webs = web.GetSubwebsForCurrentUser();
                if (webs != null)
                {
                    this.AddWebNodes(parentNode, webs);
                }
            }
            if (CheckFlags(this.Filter, ESPObjectType.SPList))
            {
                SPListCollection lists = web.Lists;
                if (lists != null)
                {
                    this.AddListNodes(parentNode, lists);
                }
            }
        }
        private void AddWebNodes(TreeNode targetNode, SPWebCollection webs)
        {
            foreach (SPWeb web in webs)
            {
                BrowseTreeNode newNode = this.CreateNode(web, targetNode);
                // A subweb gets an expand marker only when it has lists, so a subweb that contains
                // only subwebs shows none.
                newNode.PopulateOnDemand = web.Lists.Count > 0;
                newNode.Expanded = false;
                this.SetNodeSelectionMode(newNode, ESPObjectType.SPWeb);
                targetNode.ChildNodes.Add(newNode);
                // Each enumerated subweb is disposed as soon as its node is built, so nodes must
                // not keep a reference to it.
                web.Dispose();
            }
        }
        private void AddListNodes(TreeNode targetNode, SPListCollection lists)
        {
            // Temporarily limits enumeration to lists the current user can see. The previous
            // setting is restored after the loop.
            bool showsLists = lists.ListsForCurrentUser;
            lists.ListsForCurrentUser = true;

            foreach (SPList list in lists)
            {
                // Each list is processed in its own delegate, so a failure on one list skips only
                // that list.
                TryCatch.RunCode run =
                    delegate()
                    {
                        if (!list.Hidden)
                        {
                            if (this.ListFilter.Count == 0 || this.ListFilter.Contains(list.BaseType))
                            {
                                BrowseTreeNode newNode = this.CreateNode(list, targetNode);
                                if (list.BaseType == SPBaseType.DocumentLibrary)
                                {
                                    // Document libraries expand only when GetFolderItemCount finds
                                    // items under the root folder and the library has no external
                                    // data source. Other list types never expand.
                                    bool ToPopulate = this.GetFolderItemCount(list.RootFolder) > 0;
                                    ToPopulate = ToPopulate && !list.HasExternalDataSource;
                                    newNode.PopulateOnDemand = ToPopulate;
                                }
                                else
                                {
                                    newNode.PopulateOnDemand = false;
                                }
                                newNode.Expanded = false;
                                this.SetNodeSelectionMode(newNode, ESPObjectType.SPList);
                                targetNode.ChildNodes.Add(newNode);
                            }
                        }
                    };
                TryCatch.RunWithoutException(run);
            }
            lists.ListsForCurrentUser = showsLists;
        }

        /// <summary>
        /// When CheckBoxes includes flag, multiselection shows a checkbox and a click only expands,
        /// while single selection makes a click select and expand. Otherwise a click only expands.
        /// For example, with the default CheckBoxes a web node only expands.
        /// </summary>
        private void SetNodeSelectionMode(BrowseTreeNode node, ESPObjectType flag)
        {
            if (CheckFlags(this.CheckBoxes, flag))
            {
                if (this.Multiselection)
                {
                    node.SelectAction = TreeNodeSelectAction.Expand;
                    node.ShowCheckBox = true;
                }
                else
                {
                    node.SelectAction = TreeNodeSelectAction.SelectExpand;
                }
            }
            else
            {
                node.SelectAction = TreeNodeSelectAction.Expand;
            }
        }
        /// <summary>
        /// Subfolders are added before files, each group gated by Filter.
        /// </summary>
        private void PopulateFolder(TreeNode parentNode, SPFolder folder)
        {
            if (CheckFlags(this.Filter, ESPObjectType.SPFolder))
            {
                SPFolderCollection folders = folder.SubFolders;
                if (folders != null)
                {
                    this.AddFolderNodes(parentNode, folders);
                }
            }
            if (CheckFlags(this.Filter, ESPObjectType.SPFile))
            {
                SPFileCollection files = folder.Files;
                if (files != null)
                {
                    this.AddFileNodes(parentNode, files);
                }
            }
        }
        private void AddFolderNodes(TreeNode targetNode, SPFolderCollection folders)
        {
            TryCatch.RunWithoutException(
                delegate()
                {
                    List<SPFolder> folderList = new List<SPFolder>();
                    foreach (SPFolder folder in folders)
                    {
                        if (BrowseTreeView.IsUserFolder(folder))
                        {
                            folderList.Add(folder);
                        }
                    }
                    // Sorts folders by name using culture-sensitive string comparison.
                    folderList.Sort(delegate(SPFolder x, SPFolder y) { return x.Name.CompareTo(y.Name); });
                    foreach (SPFolder folder in folderList)
                    {
                        BrowseTreeNode newNode = this.CreateNode(folder, targetNode);
                        // The folder is expandable only if the count that fits the current Filter
                        // is above zero.
                        newNode.PopulateOnDemand = this.GetFolderItemCount(folder) > 0;
                        newNode.Expanded = false;
                        this.SetNodeSelectionMode(newNode, ESPObjectType.SPFolder);
                        targetNode.ChildNodes.Add(newNode);
                    }
                }
            );
        }
        /// <summary>
        /// The both-kinds test must come first. Since CheckFlags is a subset test, a Filter holding
        /// folders and files would also pass the folders-only branch. With both kinds the total
        /// item count is used, with only folders the subfolder count, and with only files
        /// Files.Count. With neither kind the count stays 0.
        /// </summary>
        private int GetFolderItemCount(SPFolder folder)
        {
            int count = 0;
            if (CheckFlags(this.Filter, ESPObjectType.SPFile, ESPObjectType.SPFolder))
            {
                count = (int)folder.Properties["vti_folderitemcount"];
            }
            else if (CheckFlags(this.Filter, ESPObjectType.SPFolder))
            {
                count = (int)folder.Properties["vti_foldersubfolderitemcount"];
            }
            else if (CheckFlags(this.Filter, ESPObjectType.SPFile))
            {
                count = folder.Files.Count;
            }
            return count;
        }
        private void AddFileNodes(TreeNode targetNode, SPFileCollection files)
        {
            TryCatch.RunWithoutException(
                delegate()
                {
                    List<SPFile> fileList = new List<SPFile>();
                    foreach (SPFile file in files)
                    {
                        fileList.Add(file);
                    }
                    fileList.Sort(delegate(SPFile x, SPFile y) { return x.Name.CompareTo(y.Name); });
                    foreach (SPFile file in fileList)
                    {
                        BrowseTreeNode newNode = this.CreateNode(file, targetNode);
                        // Files are leaves and never populate.
                        newNode.PopulateOnDemand = false;
                        newNode.Expanded = false;
                        this.SetNodeSelectionMode(newNode, ESPObjectType.SPFile);
                        targetNode.ChildNodes.Add(newNode);
                    }
                }
            );
        }
        #endregion

        #region Refresh Tree

        /// <summary>
        /// Populates the node directly when it has no children yet, then marks it expanded.
        /// PopulateOnDemand is cleared so the node is not populated a second time and its children
        /// are not duplicated.
        /// </summary>
        internal void ExpandTreeNode(TreeNode treeNode)
        {
            if (treeNode != null)
            {
                if (treeNode.ChildNodes.Count <= 0)
                {
                    this.OnTreeNodePopulate(new TreeNodeEventArgs(treeNode));
                }
                treeNode.Expand();
                treeNode.Expanded = true;
                treeNode.PopulateOnDemand = false;
            }
        }
        /// <summary>
        /// Drops the children and reloads them at once if the node was expanded; a null Expanded
        /// counts as collapsed. Otherwise the node is collapsed and marked PopulateOnDemand, so the
        /// next expansion reloads it.
        /// </summary>
        internal void RefreshTreeNode(TreeNode treeNode)
        {
            bool? oldStatus = treeNode.Expanded;
            treeNode.ChildNodes.Clear();

            if (oldStatus.GetValueOrDefault() && oldStatus.HasValue)
            {
                this.ExpandTreeNode(treeNode);
            }
            else
            {
                treeNode.Expanded = false;
                treeNode.PopulateOnDemand = true;
            }
        }

        #endregion

        #region Implement Event


        /// <summary>
        /// Makes the base TreeView create BrowseTreeNode instances, including nodes it rebuilds on
        /// postback.
        /// </summary>
        [AspNetHostingPermission(System.Security.Permissions.SecurityAction.LinkDemand, Level = AspNetHostingPermissionLevel.Minimal)]
        [AspNetHostingPermission(System.Security.Permissions.SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal)]
        protected override TreeNode CreateNode()
        {
            return new BrowseTreeNode(this);
        }
        protected override void OnPreRender(EventArgs e)
        {
            // The tree is built only on the first request, before base prerendering. On postbacks
            // the nodes come from view state, so RootNodeValue or SelectedNodes changed then are
            // not applied here.
            if (!this.Page.IsPostBack)
            {
                this.CreateRootNode();
                this.DoSelect();
            }
            base.OnPreRender(e);
        }

        /// <summary>
        /// With multiselection every value is checked. With single selection a node is selected
        /// only when exactly one value is given; otherwise nothing is selected.
        /// </summary>
        protected virtual void DoSelect()
        {
            if (this.SelectedNodes != null)
            {
                if (this.Multiselection)
                {
                    this.CheckNodes(this.SelectedNodes);
                }
                else if (this.SelectedNodes.Count == 1)
                {
                    TryCatch.RunWithoutException(
                        delegate()
                        {
                            TreeNode targetNode = this.ExpandParentNodes(this.SelectedNodes[0]);
                            if (targetNode != null)
                            {
                                targetNode.Select();
                            }
                        }
                    );
                }
            }
        }
        /// <summary>
        /// Uses RootNodeValue when it resolves to a node, and otherwise the root web of SPSiteID.
        /// The root is always marked PopulateOnDemand, so its children load on first expansion.
        /// </summary>
        protected virtual void CreateRootNode()
        {
            string value = this.RootNodeValue;
            BrowseTreeNode node = this.CreateNode(value);
            if (node == null)
            {
                SPWeb web = null;
                bool newWeb = false;
                SPSite site = null;
                try
                {
                    site = SPContext.Current.Site;
                    // A separate SPSite is opened only for a different site, and only that one is
                    // disposed in finally. The context site is owned by SPContext.
                    if (this.SPSiteID != site.ID)
                    {
                        newWeb = true;
                        site = new SPSite(this.SPSiteID);
                    }
                    web = site.RootWeb;
                    node = this.CreateNode(web, null);

                    this.SetNodeSelectionMode(node, ESPObjectType.SPWeb);
                }
                finally
                {
                    if (newWeb)
                    {
                        site.Dispose();
                    }
                }
            }
            node.PopulateOnDemand = true;
            this.Nodes.Add(node);
        }
        /// <summary>
        /// Fills a node being expanded. A web gets subwebs and lists, a list gets the contents of
        /// its root folder, and a folder gets subfolders and files, while file nodes add nothing.
        /// The base call then raises the TreeNodePopulate event for any subscribers.
        /// </summary>
        protected override void OnTreeNodePopulate(TreeNodeEventArgs e)
        {
            TreeNode treeNode = e.Node;
            if (treeNode != null)
            {
                using (SPObject info = SPObject.Deserialize(treeNode.Value, this.SPSiteID))
                {
                    switch (info.ObjectType)
                    {
                        case ESPObjectType.SPWeb:
                            if (info.Web != null)
                            {
                                this.PopulateWeb(treeNode, info.Web);
                            }
                            break;
                        case ESPObjectType.SPList:
                            if (info.List != null)
                            {
                                this.PopulateFolder(treeNode, info.List.RootFolder);
                            }
                            break;
                        case ESPObjectType.SPFolder:
                            if (info.Folder != null)
                            {
                                this.PopulateFolder(treeNode, info.Folder);
                            }
                            break;
                    }
                }
            }
            base.OnTreeNodePopulate(e);
        }
        #endregion
    }
    #endregion
}
