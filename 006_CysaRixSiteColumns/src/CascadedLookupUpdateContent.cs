/*
 * A div that, together with an UpdatePanel, wraps a lookup field control and relays cascade
 * refreshes and item-added notifications to it. On load the panel becomes Conditional. A postback
 * aimed at this div refreshes the parent chain and then the dependent controls, and
 * RefreshChildCascadedLookups switches panels to Always so they re-render. Data-source updates and
 * OnItemAdded pass straight through to the wrapped control.
 */
using System;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint;

namespace CysaRix.SiteColumns
{
    class CascadedLookupUpdateContent
        : HtmlGenericControl, IPostBackEventHandler, ICascadedLookup, ICascadedLookupItemsAdding
    {
        /// <summary>
        /// Wrapped control; ParentLookupFieldName requires its Field to be a CascadedLookupField,
        /// and OnItemAdded casts it to ICascadedLookupItemsAdding.
        /// </summary>
        BaseFieldControl _fiedlControl;
        UpdatePanel _updatePanel;

        public CascadedLookupUpdateContent(BaseFieldControl fieldControl, UpdatePanel updatePanel)
            : base("div")
        {
            _fiedlControl = fieldControl;
            _updatePanel = updatePanel;
        }

        /// <summary>
        /// Conditional mode stops the panel re-rendering on every asynchronous postback until a
        /// refresh switches it to Always.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            TryCatch.Run(() =>
            {
                _updatePanel.UpdateMode = UpdatePanelUpdateMode.Conditional;
            });
        }

        /// <summary>
        /// The parent refresh is called with true, so this control's own data source is not updated
        /// there; the child refresh, with siblings included, updates it.
        /// </summary>
        void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
        {
            TryCatch.Run(() =>
            {
                (this as ICascadedLookup).RefreshParentCascadedLookup(true);
                (this as ICascadedLookup).RefreshChildCascadedLookups(true);
            });
        }

        void ICascadedLookup.EnsureUpdateDataSource(bool force)
        {
            var ctrlLookup = _fiedlControl as ICascadedLookup;
            if (ctrlLookup != null)
            {
                ctrlLookup.EnsureUpdateDataSource(force);
            }
        }

        /// <summary>
        /// The walk reaches the root before any update, so updates run top-down. For the chain
        /// A←B←C, calling C with true runs B with false, then A with false: A updates, then B, and
        /// C is skipped.
        /// </summary>
        public void RefreshParentCascadedLookup(bool handler)
        {
            var ctrlParent = CascadedLookupHelper.GetParentCascadedControl(_fiedlControl);
            if (ctrlParent != null && ctrlParent is ICascadedLookup)
            {
                ((ICascadedLookup)ctrlParent).RefreshParentCascadedLookup(false);
            }

            if (!handler)
            {
                (this as ICascadedLookup).EnsureUpdateDataSource(false);
            }
        }

        public void RefreshChildCascadedLookups(bool includeSibling)
        {
            // Always doubles as a visited mark: a panel already set to Always returns at once,
            // which ends cycles between children and siblings. The mark is set before recursing.
            if (_updatePanel.UpdateMode != UpdatePanelUpdateMode.Always)
            {
                _updatePanel.UpdateMode = UpdatePanelUpdateMode.Always;
                (this as ICascadedLookup).EnsureUpdateDataSource(false);
                var childs = _fiedlControl.ItemContext.FormContext.FieldControlCollection;
                var currentFieldInternalName = FieldUtility.GetFieldInternalName(_fiedlControl);
                for (int i = 0, size = childs.Count; i < size; i++)
                {
                    var ctrlCascaded = childs[i] as BaseFieldControl;
                    if (ctrlCascaded != null)
                    {
                        var cLookup = ctrlCascaded as ICascadedLookup;
                        if (cLookup != null &&
                            FieldUtility.GetFieldInternalName(ctrlCascaded) != currentFieldInternalName)
                        {
                            // Selects direct children, meaning controls whose parent name equals
                            // this control's internal name. Siblings sharing this control's parent
                            // are selected only at the top call, because the recursive calls pass
                            // false.
                            if (currentFieldInternalName.Equals(cLookup.ParentLookupFieldName,
                                StringComparison.InvariantCultureIgnoreCase)
                                || (includeSibling &&
                                (_fiedlControl as ICascadedLookup).ParentLookupFieldName.Equals(
                                    cLookup.ParentLookupFieldName, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                ((ICascadedLookup)ctrlCascaded).RefreshChildCascadedLookups(false);
                            }
                        }
                    }
                }
            }
        }

        public string ParentLookupFieldName
        {
            get { return ((CascadedLookupField)_fiedlControl.Field).CascadedLookupParentColumnName; }
        }

        void ICascadedLookupItemsAdding.OnItemAdded(SPListItem item)
        {
            ((ICascadedLookupItemsAdding)_fiedlControl).OnItemAdded(item);
        }

        string ICascadedLookupItemsAdding.EventTarget
        {
            get { return ""; }
        }
    }
}
