// Stand-in for a web's subwebs (SPWeb.Webs) and their creation.
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint
{
    public partial class SPWeb
    {
        /// <summary>The web's direct subwebs.</summary>
        public SPWebCollection Webs
        {
            get { return new SPWebCollection(_site.Webs.FindAll(w => w.ParentWeb == this)) { _parent = this }; }
        }
    }

    public sealed partial class SPWebCollection
    {
        internal SPWeb _parent;

        public SPWeb this[string name]
        {
            get { return _items.Find(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        /// <summary>Creates a subweb of the collection's web; unless useUniquePermissions, it inherits its parent's permissions.</summary>
        public SPWeb Add(string strWebUrl, string strTitle, string strDescription, uint nLCID, string strWebTemplate, bool useUniquePermissions, bool bConvertIfThere)
        {
            if (_parent == null)
            {
                throw new InvalidOperationException("Webs can only be added to a web's Webs collection.");
            }
            string url = SPUrlUtility.CombineUrl(_parent.ServerRelativeUrl, strWebUrl.Trim('/'));
            if (_parent._site.Webs.Exists(w => string.Equals(w.ServerRelativeUrl, url, StringComparison.OrdinalIgnoreCase)))
            {
                throw new SPException("A site with the URL " + url + " already exists.");
            }
            SPWeb web = new SPWeb(_parent._site, _parent, Guid.NewGuid(), url)
            {
                Title = strTitle ?? string.Empty,
                Description = strDescription ?? string.Empty,
                _hasUniqueRoleAssignments = useUniquePermissions
            };
            _parent._site.Webs.Add(web);
            _items.Add(web);
            Administration.SPFarm.Local.Save();
            return web;
        }
    }
}
