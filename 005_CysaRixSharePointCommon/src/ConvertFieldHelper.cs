/*
 * Abstract helper that changes a list column's type to the CysaRix type or back to a custom type.
 * Derived classes supply the target type names and the UI texts. Conversion rewrites the field's
 * Type attribute through CommonFieldHelper, commits it with Update, and then redirects: to
 * FldEditEx.aspx for the converted field, or to the list's listedit.aspx page.
 */
namespace CysaRix.SharePoint.Common
{
    using Microsoft.SharePoint;
    using System;
    using System.Web;
    using Microsoft.SharePoint.Utilities;

    public abstract class ConvertFieldHelper
    {
        #region Private members
        private SPField _field;
        private SPList _list;
        #endregion

        #region Abstract overridable methods
        /// <summary>
        /// Receives the field, so the target type can depend on the column being converted.
        /// </summary>
        protected abstract string GetNewFieldCysaRixType(SPField field);
        protected abstract string GetNewFieldCustomType(SPField field);
        protected abstract string ConvertTo_FormSectionTitle { get; }
        protected abstract string ConvertTo_FormSectionDescription { get; }
        protected abstract string ConvertTo_FormControlTitle { get; }
        protected abstract string ConvertTo_ButtonText { get; }
        protected abstract string ConvertTo_ConfirmMessage { get; }
        protected abstract string ConvertFrom_FormSectionTitle { get; }
        protected abstract string ConvertFrom_FormSectionDescription { get; }
        protected abstract string ConvertFrom_FormControlTitle { get; }
        protected abstract string ConvertFrom_ButtonText { get; }
        protected abstract string ConvertFrom_ConfirmMessage { get; }
        protected internal abstract string Convert_ListColumns_SelectColumn { get; }
        #endregion

        #region Constructors
        public ConvertFieldHelper(SPField field, SPList list)
        {
            _field = field;
            _list = list;
        }
        #endregion

        #region Public members
        /// <summary>
        /// True when no field was passed in (a new column's page, which converts a standard column
        /// to the enhanced type). In that case the "ConvertTo" texts are used instead of the
        /// "ConvertFrom" texts.
        /// </summary>
        public bool IsNewField
        {
            get
            {
                return null == Field;
            }
        }

        public SPField Field
        {
            get
            {
                return _field;
            }
        }

        public SPList List
        {
            get
            {
                return _list;
            }
        }
        #endregion

        #region Internal properties

        /// <summary>
        /// Each Convert_* property picks the ConvertTo text (to the enhanced type) when there is no
        /// field, and the ConvertFrom text (from the enhanced type back) otherwise.
        /// </summary>
        internal string Convert_FormSectionTitle
        {
            get
            {
                return (IsNewField ?
                    ConvertTo_FormSectionTitle :
                    ConvertFrom_FormSectionTitle);
            }
        }

        internal string Convert_FormSectionDescription
        {
            get
            {
                return (IsNewField ?
                    ConvertTo_FormSectionDescription :
                    ConvertFrom_FormSectionDescription);
            }
        }

        internal string Convert_FormControlTitle
        {
            get
            {
                return (IsNewField ?
                    ConvertTo_FormControlTitle :
                    ConvertFrom_FormControlTitle);
            }
        }

        internal string Convert_ButtonText
        {
            get
            {
                return (IsNewField ?
                    ConvertTo_ButtonText :
                    ConvertFrom_ButtonText);
            }
        }

        internal string Convert_ConfirmMessage
        {
            get
            {
                return (IsNewField ?
                    ConvertTo_ConfirmMessage :
                    ConvertFrom_ConfirmMessage);
            }
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// A field qualifies when it is visible, writable and not already of the CysaRix type. The
        /// type comparison ignores case, so the same type name in other casing also counts as
        /// already converted.
        /// </summary>
        internal protected virtual bool CanFieldBeConvertedToCysaRixColumn(SPField field)
        {
            return !field.Hidden &&
                !field.ReadOnlyField &&
                !field.TypeAsString.Equals(this.GetNewFieldCysaRixType(field), StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// After the conversion, the user is sent to the new field's edit page.
        /// </summary>
        internal protected virtual void ConvertToCysaRixColumn(SPField field)
        {
            string artfullbitsType = this.GetNewFieldCysaRixType(field);
            ConvertFieldTo(field, artfullbitsType);

            AfterFieldConvertedToCysarixColumn(field);
        }

        internal protected virtual void ConvertToCustomColumn(SPField field)
        {
            string artfullbitsType = GetNewFieldCustomType(field);
            ConvertFieldTo(field, artfullbitsType);

            AfterFieldConvertedToCustomColumn(field);
        }

        /// <summary>
        /// Only the Type attribute changes, and the same field instance is returned; Update saves
        /// the changed schema to the list.
        /// </summary>
        protected virtual SPField ConvertFieldTo(SPField field, string newType)
        {
            var helper = new CommonFieldHelper(field);

            helper.SetFieldAttributeValue("Type", newType);

            field.Update();

            return field;
        }

        protected virtual void AfterFieldConvertedToCysarixColumn(SPField field)
        {
            // For example, this gives "<web url>/_layouts/FldEditEx.aspx?List=<list
            // guid>&Field=<internal name>". The list id is HTML-encoded and the internal name is
            // inserted as it is.
            var url = string.Format("{0}/_layouts/FldEditEx.aspx?List={1}&Field={2}",
                List.ParentWeb.Url, SPHttpUtility.HtmlEncode(List.ID.ToString()), field.InternalName);

            // Both redirects read List, so the helper must be built with a non-null list before
            // any conversion.
            SPUtility.Redirect(url, SPRedirectFlags.Default, HttpContext.Current);
        }

        protected virtual void AfterFieldConvertedToCustomColumn(SPField field)
        {
            var url = string.Format("{0}/_layouts/listedit.aspx?List={1}",
                List.ParentWeb.Url, SPHttpUtility.HtmlEncode(List.ID.ToString()));

            SPUtility.Redirect(url, SPRedirectFlags.Default, HttpContext.Current);
        }

        #endregion
    }
}
