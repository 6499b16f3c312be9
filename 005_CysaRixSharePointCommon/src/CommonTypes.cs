using System;
using Microsoft.SharePoint;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// Describes which items and folders a lookup document view shows.
    /// </summary>
    public enum LookupDocumentViewMode
    {
        /// <summary>
        /// All items and folders.
        /// </summary>
        ItemsAndFolders = 0,

        /// <summary>
        /// All items and folders recursively.
        /// </summary>
        ItemsAndFoldersRecursively = 1,

        /// <summary>
        /// All items (no folders).
        /// </summary>
        ItemsOnly = 2,

        /// <summary>
        /// All items (no folders) recursively.
        /// </summary>
        ItemsOnlyRecursively = 3,

        /// <summary>
        /// All folders.
        /// </summary>
        FoldersOnly = 4,

        /// <summary>
        /// All folders recursively.
        /// </summary>
        FoldersOnlyRecursively = 5
    }

    /// <summary>
    /// Indicates how the user is bound to group specified in <see cref="GroupFilterFieldValue.Value"/>.
    /// Applicable only when GroupFilterFieldValue.Value contains value of the SharePoint group.
    /// </summary>
    public enum UserIncludedType
    {
        /// <summary>
        /// Default.
        /// </summary>
        None = 0,

        /// <summary>
        /// In group.
        /// </summary>
        InGroup = 1,

        /// <summary>
        /// As user.
        /// </summary>
        AsUser = 2
    }
    
    /// <summary>
    /// Generic SharePoint object enumeration.
    /// <remarks>
    /// Keep this enumeration like a bitmask structure (powers of 2);
    /// - SPWeb = 1
    /// - SPList = 2
    /// - SPFolder = 4
    /// - SPFile = 8
    /// </remarks>
    /// </summary>
    [Flags]
    public enum ESPObjectType
    {
        /// <summary>
        /// Unknown.
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// SPWeb.
        /// </summary>
        SPWeb = 1,

        /// <summary>
        /// SPList.
        /// </summary>
        SPList = 2,

        /// <summary>
        /// SPFolder.
        /// </summary>
        SPFolder = 4,

        /// <summary>
        /// SPFile.
        /// </summary>
        SPFile = 8,

        /// <summary>
        /// All.
        /// </summary>
        ALL = SPWeb | SPList | SPFolder | SPFile,

        // The newer names 014 and 016 use for the same flags.
        Web = SPWeb,
        List = SPList,
        Folder = SPFolder,
        File = SPFile,
        All = ALL,

        /// <summary>A document: a library's file (the "files only" choice).</summary>
        Document = SPFile,

        /// <summary>What holds list items: webs, lists and folders.</summary>
        Item = SPWeb | SPList | SPFolder,

        /// <summary>Folders and files.</summary>
        both = SPFolder | SPFile
    }

    /// <summary>
    /// Instructs CAML2SQLSelectsBuilder how to construct query over multiple fields.
    /// </summary>
    /// <example>
    /// The usual query could consist from one or more calls as follows:
    /// <code>
    /// builder.AddBooleanExpression(ELogicOperator.And);
    /// builder.AddExpression("CreatedBy", Convert.ToInt32(userid), ECompareOperator.Equal);
    /// builder.AddExpression("ModifiedBy", Convert.ToInt32(userid), ECompareOperator.Equal);
    /// </code>
    /// </example>
    public enum ELogicOperator
    {
        /// <summary>
        /// Instructs to combine next expression with OR keyword.
        /// </summary>
        Or = 0,

        /// <summary>
        /// Instructs to combine next expression with AND keyword.
        /// </summary>
        And = 1
    }

    /// <summary>
    /// Type of comparison used in CAML2SQLSelectsBuilder.AddExpression().
    /// </summary>
    public enum ECompareOperator
    {
        /// <summary>
        /// Equal.
        /// </summary>
        Equal = 0,

        /// <summary>
        /// Not equal.
        /// </summary>
        NotEqual = 1,

        /// <summary>
        /// Greater.
        /// </summary>
        Greater = 2,

        /// <summary>
        /// Less.
        /// </summary>
        Less = 3,

        /// <summary>
        /// Greater or equal.
        /// </summary>
        GreaterOrEqual = 4,

        /// <summary>
        /// Less or equal.
        /// </summary>
        LessOrEqual = 5,

        /// <summary>
        /// Begins with.
        /// </summary>
        BeginsWith = 6,

        /// <summary>
        /// Contains.
        /// </summary>
        Contains = 7
    }

    public interface IEmailStore
    {
        /// <summary>
        /// Gets or sets the email store web ID.
        /// </summary>
        /// <value>The email store web ID.</value>
        string StoreEmailWebID { get; set; }

        /// <summary>
        /// Gets or sets the email store list ID.
        /// </summary>
        /// <value>The email store list ID.</value>
        string StoreEmailListID { get; set; }

        /// <summary>
        /// Gets or sets the email store content type ID.
        /// </summary>
        string StoreEmailContentTypeID { get; set; }

        /// <summary>
        /// Gets or sets the email store To column.
        /// </summary>
        /// <value>The email store To column.</value>
        string StoreEmailToColumn { get; set; }

        /// <summary>
        /// Gets or sets the email store Cc column.
        /// </summary>
        /// <value>The email store Cc column.</value>
        string StoreEmailCcColumn { get; set; }

        /// <summary>
        /// Gets or sets the email store Bcc column.
        /// </summary>
        /// <value>The email store Bcc column.</value>
        string StoreEmailBccColumn { get; set; }

        /// <summary>
        /// Gets or sets the email store Subject column.
        /// </summary>
        /// <value>The email store subject column.</value>
        string StoreEmailSubjectColumn { get; set; }

        /// <summary>
        /// Gets or sets the email store Body column.
        /// </summary>
        /// <value>The email store body column.</value>
        string StoreEmailBodyColumn { get; set; }

        /// <summary>
        /// Gets or sets the email store web URL.
        /// </summary>
        /// <value>The email store web URL.</value>
        string StoreEmailWebUrl { get; set; }

        /// <summary>
        /// Gets or sets the email store list URL.
        /// </summary>
        /// <value>The email store list URL.</value>
        string StoreEmailListUrl { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether email should be stored along with the attachments.
        /// </summary>
        /// <value>
        /// <c>true</c> if email store should include attachment; otherwise, <c>false</c>.
        /// </value>
        bool StoreEmailAttachment { get; set; }
    }

    public interface ICommonColumn
    {
        CommonFieldHelper Helper { get; }
        void OnUpdated();
        void Update();

        void OnAdded(SPAddFieldOptions op);
    }
}
