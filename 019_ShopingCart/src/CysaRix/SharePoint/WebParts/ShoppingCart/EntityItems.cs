using System;
using System.ComponentModel;
using Microsoft.SharePoint.Linq;
using Microsoft.SharePoint;

namespace CysaRix.SP.Linq
{
    /// <summary>
    /// Bidding shopping cart item.  
    /// </summary>
    public partial class BiddingItem 
    {
        /// <summary>
        /// Sets the item owner.
        /// </summary>
        /// <param name="user">The user.</param>
        public void SetItemOwner(SPUser user)
        {
            // Both fields are set together so the check in MapTo passes.
            this.Editor = this.Author = user;
        }

        /// <summary>
        /// Maps to.
        /// </summary>
        /// <param name="listItem">The list item.</param>
        public void MapTo(object listItem)
        {
            // Author and Editor are written only after SetItemOwner; otherwise the list item keeps
            // its default owner fields.
            if (this.Editor != null && this.Author != null)
            {
                var spListItem = (SPListItem)listItem;
                spListItem["Author"] = this.Author;
                spListItem["Editor"] = this.Editor;
            }
        }

        /// <summary>
        /// Maps from.
        /// </summary>
        /// <param name="listItem">The list item.</param>
        public void MapFrom(object listItem)
        {
        }

        /// <summary>
        /// Resolves the specified mode.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <param name="originalListItem">The original list item.</param>
        /// <param name="databaseListItem">The database list item.</param>
        public void Resolve(RefreshMode mode, object originalListItem, object databaseListItem)
        {
        }
    }
    /// <summary>
    /// Bidding entity item.
    /// </summary>
    public partial class BiddingInfoItem
    {
        /// <summary>
        /// True if bidding has begun.
        /// </summary>
        public bool IsStarted
        {
            // A null StartDate makes this false, so an auction without a start date never counts
            // as started. Strict comparison: at exactly the start instant it is not yet started.
            get { return DateTime.Now > StartDate; }
        }

        /// <summary>
        /// True if bidding is over.
        /// </summary>
        public bool IsOver
        {
            // A null EndDate makes this false, so such an auction never ends.
            get { return DateTime.Now > EndDate; }
        }

        /// <summary>
        /// True if bidding is active.
        /// </summary>
        public bool IsActive
        {
            get { return IsStarted && !IsOver; }
        }
    }
}
