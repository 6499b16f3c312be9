/*
 * Configures one SharePoint list view as an aggregation source. It identifies the source by web
 * URL and by web, list and view IDs, all kept as strings so they serialize as plain text. The Guid
 * helpers convert these strings to and from Guid values, and an empty string reads as Guid.Empty.
 * CreateRelatedAggregation pairs this config with an AggregationList.
 */
using System;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.WebParts
{
    [System.CLSCompliant(false)]
    public class AggregationConfigList: AggregationConfigWithFieldPicker
    {
        #region public Guids

        string _webUrl = "";
        string _webId = "";
        string _listId = "";
        string _viewId = "";

        #endregion

        public AggregationConfigList() : base()
        {
        }

        #region public ID

        public override string ID
        {
            get {
                // The identity is the plain concatenation of the list and view ID strings, so it
                // depends on the exact text format each setter wrote.
                string id = this.ListId + this.ViewId;
                return id;
            }
        }

        #endregion

        #region public object properties

        public string WebURL
        {
            get { return _webUrl; }
            set { _webUrl = value; }
        }

        public string WebId
        {
            get { return _webId; }
            set { _webId = value; }
        }

        public string ListId
        {
            get { return _listId; }
            set { _listId = value; }
        }

        public string ViewId
        {
            get { return _viewId; }
            set { _viewId = value; }
        }

        #endregion


        #region public Guid helper functions

        public Guid GetWebGuid()
        {
            // A non-empty string that is not GUID text makes the Guid constructor throw
            // FormatException.
            Guid gid = string.IsNullOrEmpty(this.WebId) ? Guid.Empty: new Guid(this.WebId);
            return gid;
        }
        public void SetWebGuid(Guid webId)
        {
            this.WebId = webId.ToString();
        }


        public Guid GetListGuid()
        {
            Guid gid = string.IsNullOrEmpty(this.ListId) ? Guid.Empty : new Guid(this.ListId);
            return gid;
        }

        public void SetListGuid(Guid listId)
        {
            // The list ID is stored in braced "B" form, while the web and view IDs use the default
            // hyphenated form; the Guid constructor parses both, but ID compares the text itself.
            this.ListId = listId.ToString("B");
        }

        public Guid GetViewGuid()
        {
            Guid gid = string.IsNullOrEmpty(ViewId) ? Guid.Empty : new Guid(ViewId);
            return gid;
        }

        public void SetViewGuid(Guid viewId)
        {
            this.ViewId = viewId.ToString();
        }
        #endregion

        public override AggregationBase CreateRelatedAggregation(SPCalendarViewType viewType)
        {
            return new AggregationList(this, viewType);
        }
    }
}
