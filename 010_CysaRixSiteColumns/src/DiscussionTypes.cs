/*
 * Declares the display options and comment-editing permissions of a discussion column, plus a site
 * action. That action's database implementation recognises DiscussionField columns and reports
 * them as visible, read-only, with the "Note" type. The editor stores the enum values as integers.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using System.Security.Permissions;
using CysaRix.SharePoint.Common;
using CysaRix.License;
using Microsoft.SharePoint.Utilities;
using System.Web.UI;

namespace CysaRix.SiteColumns
{
    /// <summary>
    /// The editor uses 0, 1 and 2 as the radio item values.
    /// </summary>
    public enum DateMode
    {
        WholeDate, DateOnly, WithoutDate
    }

    public enum DiscussionSignaturePosition
    {
        Top, Bottom,
        // The name the control and the records use for Top: the signature, ended by ":", above the comment.
        UnderComment = Top
    };

    public enum DiscussionChronologicalOrder
    {
        Chronological,
        ReverseChronological
    }

    /// <summary>
    /// Members are powers of two, so any set of them fits in one integer; the editor ORs them
    /// together and tests each with AND.
    /// </summary>
    [Flags]
    public enum DiscussionEditComments
    { 
        SiteAdmin=1,
        ListOwner=2,
        Users=4
    
    };

    [CLSCompliant(false)]
    public class DiscussionSiteAction : ColumnSiteAction
    {
        #region Content inserted for SPField Event Handler

        protected override CysaRix.SharePoint.Common.ColumnDatabaseImpl CreateDataBaseImpl()
        {
            return new DiscussionDatabaseImpl();
        }

        /// <summary>
        /// Supplies the answers that ColumnDatabaseImpl asks for about each field.
        /// </summary>
        public class DiscussionDatabaseImpl : CysaRix.SharePoint.Common.ColumnDatabaseImpl
        {
            protected override bool IsTargetCysaRixColumn(SPField field)
            {
                return (field is DiscussionField);
            }

            protected override bool IsHiddenInDatabase(SPField field)
            {
                return (false);
            }

            protected override bool IsReadOnlyInDatabase(SPField field)
            {
                return true;
            }

            protected override string GetFieldTypeInDatabase(SPField field)
            {
                // "Note" is SharePoint's type name for multi-line text.
                return ("Note");
            }
        }

        #endregion
    }
}
