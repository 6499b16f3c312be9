// Stand-in for SharePoint's dependent (projected) lookup columns: such a column stores nothing of
// its own; its value is the items its primary lookup column chose, each with the text of the
// looked-up item's column the dependent column shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint
{
    public partial class SPListItem
    {
        private bool TryGetDependentLookup(SPField field, out string stored)
        {
            stored = null;
            SPFieldLookup dependent = field as SPFieldLookup;
            Guid primaryId;
            if (dependent == null || !Guid.TryParse(dependent.PrimaryFieldId, out primaryId))
            {
                return false;
            }
            SPField primary = null;
            foreach (SPField candidate in _list.Fields)
            {
                if (candidate.Id == primaryId)
                {
                    primary = candidate;
                }
            }
            string chosen;
            SPList target = LookupField.LookupList(dependent);
            if (primary == null || target == null || !_values.TryGetValue(primary.InternalName, out chosen))
            {
                return false;
            }
            List<string> values = new List<string>();
            foreach (string[] pair in SPFieldLookupValueCollection.SplitPairs(chosen))
            {
                int id;
                if (!int.TryParse(pair[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                {
                    continue;
                }
                try
                {
                    SPListItem item = target.GetItemById(id);
                    values.Add(pair[0] + ";#" + Convert.ToString(item[dependent.LookupField], CultureInfo.CurrentCulture).Replace(";", ";;"));
                }
                catch (ArgumentException)
                {
                    // The looked-up item was deleted: it shows nothing.
                }
            }
            stored = values.Count == 0 ? null : string.Join(";#", values.ToArray());
            return stored != null;
        }
    }
}
