// Stand-in for a web's subwebs (SPWeb.Webs, GetSubwebsForCurrentUser) and their creation.
// (Placeholder until merged with the list model's SPWeb.Misc.cs and SPSite.cs, which hold the
// same members; then this file goes.)
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint
{
    public partial class SPWeb
    {
        /// <summary>The webs directly below this one.</summary>
        public SPWebCollection Webs
        {
            get { return new SPWebCollection(this, _site.Webs.FindAll(w => w.ParentWeb == this)); }
        }

        /// <summary>The subwebs of this web the current user may open.</summary>
        public SPWebCollection GetSubwebsForCurrentUser()
        {
            return new SPWebCollection(this, _site.Webs.FindAll(w => w.ParentWeb == this && w.DoesUserHavePermissions(SPBasePermissions.Open)));
        }
    }

    public sealed partial class SPWebCollection
    {
        private readonly SPWeb _parent;

        internal SPWebCollection(SPWeb parent, List<SPWeb> items) : this(items)
        {
            _parent = parent;
        }

        /// <summary>Creates a subweb below the collection's web; it inherits its parent's permissions.</summary>
        public SPWeb Add(string strWebUrl, string strTitle, string strDescription, uint nLCID, string strWebTemplate, bool useUniquePermissions, bool bConvertIfThere)
        {
            SPWeb web = new SPWeb(_parent._site, _parent, Guid.NewGuid(), SPUrlUtility.CombineUrl(_parent.ServerRelativeUrl, strWebUrl))
            {
                Title = strTitle,
                Description = strDescription
            };
            _parent._site.Webs.Add(web);
            Administration.SPFarm.Local.Save();
            return web;
        }
    }
}
