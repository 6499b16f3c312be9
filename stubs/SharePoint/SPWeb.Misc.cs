// Stand-in for more of SharePoint's web: its subwebs, string property bag, content types, the
// site's user information list and handles that the code closes.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Microsoft.SharePoint
{
    /// <summary>A web's string property bag; Update saves it (for a user who may manage the web).</summary>
    public class SPPropertyBag : StringDictionary
    {
        private readonly SPWeb _web;

        internal SPPropertyBag(SPWeb web)
        {
            _web = web;
        }

        public void Update()
        {
            _web.DemandUpdate(SPBasePermissions.ManageWeb);
            Administration.SPFarm.Local.Save();
        }
    }

    public partial class SPWeb
    {
        private SPPropertyBag _properties;
        private SPContentTypeCollection _contentTypes;

        public SPPropertyBag Properties { get { return _properties ?? (_properties = new SPPropertyBag(this)); } }

        public SPContentTypeCollection ContentTypes { get { return _contentTypes ?? (_contentTypes = new SPContentTypeCollection(this)); } }

        /// <summary>
        /// Returns only this web's own content types in this stub, whereas SharePoint's
        /// AvailableContentTypes also includes those inherited from parent webs.
        /// </summary>
        public SPContentTypeCollection AvailableContentTypes { get { return ContentTypes; } }

        /// <summary>The webs directly below this one.</summary>
        public SPWebCollection Webs
        {
            get { return new SPWebCollection(this, _site.Webs.FindAll(w => w.ParentWeb == this)); }
        }

        public SPWebCollection GetSubwebsForCurrentUser()
        {
            return new SPWebCollection(this, _site.Webs.FindAll(w => w.ParentWeb == this && w.DoesUserHavePermissions(SPBasePermissions.Open)));
        }

        /// <summary>
        /// Always 4 here and the setter discards its value, whereas SharePoint returns and stores
        /// each web's own UI version.
        /// </summary>
        public int UIVersion { get { return 4; } set { } }

        public bool Exists { get { return _site.Webs.Contains(this); } }

        public bool RecycleBinEnabled { get { return false; } }

        public string WebTemplate { get { return "STS"; } }

        public DateTime Created { get; internal set; }

        public DateTime LastItemModifiedDate { get; internal set; }

        /// <summary>The site's user information list (in its root web).</summary>
        public SPList SiteUserInfoList
        {
            get
            {
                SPWeb root = _site.Webs[0];
                SPList list = root.Lists.TryGetList("User Information List");
                if (list == null)
                {
                    list = root.Lists.Create(Guid.NewGuid(), "User Information List", string.Empty, "_catalogs/users", SPListTemplateType.UserInformation, true);
                    list.Hidden = true;
                    list.Update();
                }
                return WithSiteUsers(list);
            }
        }

        public void Close()
        {
        }

        /// <summary>Creates a subweb below this web.</summary>
        public SPWeb AddWeb(string strWebUrl, string strTitle, string strDescription)
        {
            SPWeb web = new SPWeb(_site, this, Guid.NewGuid(), Utilities.SPUrlUtility.CombineUrl(ServerRelativeUrl, strWebUrl));
            web.Title = strTitle;
            web.Description = strDescription;
            web.Created = DateTime.Now;
            _site.Webs.Add(web);
            Administration.SPFarm.Local.Save();
            return web;
        }
    }

    public partial class SPSite
    {
        public void Close()
        {
        }

        public Administration.SPUrlZone Zone { get { return Administration.SPUrlZone.Default; } }
    }

    public sealed partial class SPWebCollection
    {
        /// <summary>
        /// The locale, template, unique-permissions and convert flags are ignored in this stub,
        /// whereas SharePoint applies them to the new web.
        /// </summary>
        public SPWeb Add(string strWebUrl, string strTitle, string strDescription, uint nLCID, string strWebTemplate, bool useUniquePermissions, bool bConvertIfThere)
        {
            return _parent.AddWeb(strWebUrl, strTitle, strDescription);
        }
    }
}
