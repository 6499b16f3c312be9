/*
 * An HtmlTable that always starts with zero cell spacing and padding, optionally pre-filled with a
 * grid of empty rows and cells.
 */
using System;
using System.Web;
using System.Web.UI.HtmlControls;

namespace CysaRix.SharePoint.Common.Common
{
    public class HtmlTableEx : HtmlTable
    {
        public HtmlTableEx()
        {
            NullifyCellSpacing();
            NullifyCellPadding();
        }

        /// <summary>
        /// Chains to the default constructor for the zeroed spacing, then adds rowsCount rows of
        /// cellsCount cells each. For example, (2, 3) gives 2 rows of 3 cells, and a zero or
        /// negative count adds nothing.
        /// </summary>
        public HtmlTableEx(int rowsCount, int cellsCount):this()
        {
            for (int rowIndex = 0; rowIndex < rowsCount; rowIndex++)
            {
                HtmlTableRow Row = new HtmlTableRow();
                Rows.Add(Row);
                for (int cellIndex = 0; cellIndex < cellsCount; cellIndex++)
                {
                    HtmlTableCell Cell = new HtmlTableCell();
                    Row.Cells.Add(Cell);
                }
            }
        }

        #region Obsolete
        public void NullifyCellSpacing()
        {
            CellSpacing = 0;
        }

        public void NullifyCellPadding()
        {
            CellPadding = 0;
        }
        #endregion
    }
}
