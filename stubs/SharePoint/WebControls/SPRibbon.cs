// Stand-in for SharePoint's ribbon (SPRibbon): the page's ribbon control, found by GetCurrent when
// the page holds one, with the tabs made available and the controls trimmed by the page's code.
// The host's master pages hold one, as SharePoint's do; it shows no commands of its own.
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public class SPRibbon : WebControl
    {
        private readonly List<string> _availableTabs = new List<string>();
        private readonly List<string> _trimmedIds = new List<string>();

        /// <summary>Whether the ribbon's commands are shown.</summary>
        public bool CommandUIVisible { get; set; }

        /// <summary>The ribbon of this page, or null when the page has none.</summary>
        public static SPRibbon GetCurrent(Page page)
        {
            return page == null ? null : page.Items[typeof(SPRibbon)] as SPRibbon;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.Items[typeof(SPRibbon)] = this;
        }

        /// <summary>Whether the ribbon shows only its tab titles.</summary>
        public bool Minimized { get; set; }

        /// <summary>The tab the ribbon opens on.</summary>
        public string InitialTabId { get; set; }

        public bool IsTabAvailable(string tabId)
        {
            return _availableTabs.Contains(tabId);
        }

        public void MakeTabAvailable(string tabId)
        {
            if (!_availableTabs.Contains(tabId))
            {
                _availableTabs.Add(tabId);
            }
        }

        /// <summary>Removes the ribbon control with this id (and what it holds) from the ribbon.</summary>
        public void TrimById(string id)
        {
            if (!_trimmedIds.Contains(id))
            {
                _trimmedIds.Add(id);
            }
        }
    }
}
