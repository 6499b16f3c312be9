// Stand-in for SharePoint's column validation: when an item is saved, each column with a
// validation formula (<Validation Message="...">=formula</Validation> in its schema) must evaluate
// to TRUE for the item's values, or the save is refused with the column's message. The formulas are
// those of SharePoint's calculated columns, evaluated by SPCalculatedFormula.
namespace Microsoft.SharePoint
{
    internal static class SPValidationFormula
    {
        /// <summary>Refuses the item when a column's validation formula is not TRUE for its values.</summary>
        internal static void Check(SPListItem item)
        {
            foreach (SPField field in item.ParentList.Fields)
            {
                string formula = field.ValidationFormula;
                if (string.IsNullOrEmpty(formula) || formula.Trim().Length == 0)
                {
                    continue;
                }
                bool valid;
                try
                {
                    valid = SPCalculatedFormula.IsTrue(formula, item);
                }
                catch (System.FormatException)
                {
                    throw new SPFieldValidationException("The validation formula of the column " + field.Title + " contains a syntax error or is not supported.");
                }
                if (!valid)
                {
                    string message = field.ValidationMessage;
                    throw new SPFieldValidationException(string.IsNullOrEmpty(message) ? "The value of the column " + field.Title + " does not meet its validation formula." : message);
                }
            }
        }
    }
}
