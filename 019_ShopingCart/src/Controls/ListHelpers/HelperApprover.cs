/*
 * Reads approver records through the shared entity context and copes with an approvers source that
 * cannot be reached. The constructor touches EntityContext.Approvers once. If that throws,
 * _listExists is cleared, and from then on both query methods return an empty list or null without
 * querying.
 */
namespace ShopingCart.Controls.ListHelpers {
    #region using

    using System.Collections.Generic;
    using System.Linq;

    #endregion

    /// <summary>
    /// Helper class for Approvers List.
    /// </summary>
    public class HelperApprover : HelperBase {
        #region constructor

        public HelperApprover(HelperFactory helperFactory) : base(helperFactory) {
            try {
                // Only the access itself is tested here; the value is never used, and any
                // exception marks the list as absent.
                var approvers=EntityContext.Approvers;
            } catch {
                _listExists = false;
            }
        }
        private bool _listExists = true;

        #endregion

        /// <summary>
        /// Get approvers.
        /// </summary>
        /// <returns></returns>
        public List<ApproversItem> GetApprovers() {
            if (!_listExists) {
                return new List<ApproversItem>();
            }
            // Each call runs a fresh query, sorted by Title.
            return EntityContext.Approvers.OrderBy(c=>c.Title).ToList();
        }

        /// <summary>
        /// Get approver by id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ApproversItem GetApprover(int id) {
            // An id of 0 is treated as no approver. An id with no match also yields null.
            if (0 == id  || !_listExists) {
                return null;
            }
            return EntityContext.Approvers.FirstOrDefault(a=>a.Id==id);
        }
    }
}
