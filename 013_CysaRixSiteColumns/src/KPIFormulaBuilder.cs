/*
 * Builds a formula for a KPI field from a related SharePoint column and assigns it to the field's
 * Formula. A choice column becomes a nested IF that scores goal choices 2, warning choices 1 and
 * all other values 0, with choices picked by index. A number column becomes a reference to that
 * column by its title. Each formula then passes through CheckFormula.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using System;

namespace CysaRix.SiteColumns
{
    static class KPIFormulaBuilder
    {
        /// <summary>
        /// Null or blank input gives an empty string; otherwise " [Score] " becomes "=[Score]", and
        /// "=1" stays as it is.
        /// </summary>
        public static string CheckFormula(string formula)
        {
            string result = "";

            if (!String.IsNullOrEmpty(formula))
            {
                result = formula.Trim();
            }

            if (!String.IsNullOrEmpty(result) && !result.StartsWith("="))
            {
                result = "=" + result;
            }

            return result;
        }
        
        /// <summary>
        /// Returns true only when a non-empty formula was assigned; null arguments, other field
        /// types or an empty choice formula leave kpiField unchanged.
        /// </summary>
        public static bool AddFormulaForKPI(KPIField kpiField, SPField fieldRelated, int[] idxGoal, int[] idxWarning)
        {
            bool bResult = false;

            if (null != kpiField && null != fieldRelated)
            {
                string formula = "";

                SPFieldChoice fieldChoice = fieldRelated as SPFieldChoice;
                if (null != fieldChoice)
                {
                    formula = GetKPIFormula(
                                    fieldChoice,
                                    BuildValues(fieldChoice, idxGoal),
                                    BuildValues(fieldChoice, idxWarning));
                }
                else
                {
                    SPFieldNumber fieldNumber = fieldRelated as SPFieldNumber;
                    if (null != fieldNumber)
                    {
                        formula = String.Format("[{0}]", fieldNumber.Title);
                    }
                }
                formula = KPIFormulaBuilder.CheckFormula(formula);
                if (!String.IsNullOrEmpty(formula))
                {
                    kpiField.Formula = formula;
                    bResult = true;
                }
            }
            return bResult;
        }

        /// <summary>
        /// Maps indexes to choice texts in the given order, skipping negative or out-of-range
        /// indexes and keeping duplicates.
        /// </summary>
        static List<string> BuildValues(SPFieldChoice fieldChoice, int[] idxs)
        {
            List<string> result = new List<string>();

            System.Collections.Specialized.StringCollection choices = ((SPFieldMultiChoice)fieldChoice).Choices;
            if (null != choices && null != idxs)
            {
                for (int i = 0; i < idxs.Length; i++)
                {
                    if(0 <= idxs[i] && idxs[i] < choices.Count)
                    {
                        result.Add(choices[idxs[i]]);
                    }
                }
            }

            return result;
        }

        static string GetKPIFormula(SPFieldChoice fieldChoice, List<string> arrGoalValues, List<string> arrWarningBalues)
        {
            string result = "";
            // Needs at least two choices. Warnings fill the false branch of the goal test, so a
            // choice in both lists scores 2, and with no goal values the result is empty even if
            // warnings exist.
            if (null != fieldChoice && null != ((SPFieldMultiChoice)fieldChoice).Choices && 1 < ((SPFieldMultiChoice)fieldChoice).Choices.Count)
            {
                string idxNeutral = 0 < arrWarningBalues.Count ? KPIFormulaBuilder.BuildFormulaIfOperand(fieldChoice.Title, arrWarningBalues, "1", "0") : "0";
                result = KPIFormulaBuilder.BuildFormulaIfOperand(fieldChoice.Title, arrGoalValues, "2", idxNeutral);
            }
            return result;
        }

        /// <summary>
        /// For Status with values A and B, true 2 and false 0, this gives
        /// IF([Status]="A",2,IF([Status]="B",2,0)).
        /// </summary>
        static string BuildFormulaIfOperand(string formulaName, List<string> values, string resultTrue, string resultFalse)
        {
            string result = "";
            if (!String.IsNullOrEmpty(formulaName) && 0 < values.Count)
            {
                string ifStatement = "IF([{0}]=\"{1}\",{2},{3})";
                if (1 == values.Count)
                {
                    result = String.Format(ifStatement, formulaName, values[0], resultTrue, resultFalse);
                }
                else
                {
                    string cur = values[0];
                    // Drops the used head so the recursive call sees the rest, which empties the
                    // caller's list.
                    values.RemoveAt(0);
                    result = String.Format(ifStatement, formulaName, cur, resultTrue, BuildFormulaIfOperand(formulaName, values, resultTrue, resultFalse));
                }
            }
            return result;
        }
    }
}
