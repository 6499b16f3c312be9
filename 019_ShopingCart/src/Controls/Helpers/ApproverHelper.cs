/*
 * Reads the Approvers list through the entity context, sorted by title or looked up by id. The
 * constructor checks once whether the list can be read; if not, every lookup returns an empty
 * result.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Linq;
using System.Data.SqlClient;


namespace ShopingCart.Controls.Helpers
{
    public class ApproverHelper : ListHelper
    {
        public HelperFactory HelperFactory { get; set; }
        private bool _listExists=true;

        public ApproverHelper(EntitiesDataContext entityContext, HelperFactory helperFactory)
            :base(entityContext)
        {
            HelperFactory = helperFactory;
            // Reading the Approvers property is only a probe: if it throws, the list is treated as
            // absent for the life of this helper.
            try
            {
                var n = EntityContext.Approvers;
            }
            catch
            {
                _listExists = false;
            }
        }

        public List<ApproversItem> GetApprovers()
        {
            if (!_listExists)
                return new List<ApproversItem>();
                
            return (from c in EntityContext.Approvers orderby c.Title select c).ToList();
        }

        public ApproversItem GetApprover(int id)
        {
            // An id of 0 is treated as "no approver" and returns null without a query.
            if(id ==0 || !_listExists)
                return null;

            return EntityContext.Approvers.FirstOrDefault(a => a.Id == id);
        }
    }
}
