/*
 * Wraps a three-slot SharePoint multi-column field value for a KPI: slot 0 holds the item id as
 * text, slot 1 the rendered HTML and slot 2 the XML settings. Values read from a field or from its
 * string form are copied into a fresh three-slot value. The numeric Value and the error flags live
 * only on this object and are not part of the stored text.
 */
using System;
using System.Web.UI.WebControls;
using System.ComponentModel.Design;
using CysaRix.SiteColumns.Resources.RunTime;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.SiteColumns
{
    [CLSCompliant(false)]
    public class KPIValue
    {
        #region Private Members

        private SPFieldMultiColumnValue _multiValue = null;

        private double _value;
        /// <summary>
        /// Passed to KPIField.ConvertStringToInteger as the fallback item id when reading slot 0.
        /// </summary>
        private const int DEFAULT_ItemID = -1;

        #endregion

        /// <summary>
        /// Empty value that is used to create newly added items.
        /// </summary>
        static public readonly KPIValue Empty = new KPIValue(0, " ", 0);

        #region Constructors

        public KPIValue(int itemId)
            : this("", itemId)
        {
        }

        public KPIValue(string html, int itemId)
            : this(0.0, html, itemId)
        {
        }

        internal KPIValue(double value, string html, int itemId)
        {
            // Creates the three slots that KPIItemId, HTML and XML index into.
            _multiValue = new SPFieldMultiColumnValue(3);
            HTML = html;
            KPIItemId = itemId;
            _value = value;
        }

        public KPIValue(SPFieldMultiColumnValue multiColumnValue)
        {
            _multiValue = GetKPIMultiColumnValue(multiColumnValue);
        }

        public KPIValue(string value)
        {
            // Parses the stored string form, then keeps only its first three slots.
            SPFieldMultiColumnValue multiValue = new SPFieldMultiColumnValue(value);
            _multiValue = GetKPIMultiColumnValue(multiValue);
        }

        #endregion

        #region Public Properties

        public bool IsError { get; set;}

        public string ErrorMessage { get; set;}
        
        public SPFieldMultiColumnValue MultiColumnValue
        {
            get { return _multiValue; }
        }

        public string HTML
        {
            get { return _multiValue[1]; }
            private set { _multiValue[1] = value; }
        }

        public string XML
        {
            get { return _multiValue[2]; }
            set { _multiValue[2] = value; }
        }

        public int KPIItemId
        {
            get { return KPIField.ConvertStringToInteger(_multiValue[0], DEFAULT_ItemID); }
            set { _multiValue[0] = KPIField.ConvertIntegerToString(value); }
        }

        /// <summary>
        /// Get Value associated with that KPI items (in percentage format).
        /// </summary>
        public double Value { get { return _value; } internal set { _value = value; } }

        #endregion

        #region Public Members

        public override string ToString()
        {
            return _multiValue.ToString();
        }

        /// <summary>
        /// Builds a new KPIValue, which copies the slots instead of keeping the given object.
        /// </summary>
        public static implicit operator KPIValue(SPFieldMultiColumnValue multiColumnValue)
        {
            return new KPIValue(multiColumnValue);
        }

        public static explicit operator SPFieldMultiColumnValue(KPIValue kpiValue)
        {
            // Returns the wrapped object itself, not a copy, so changes made to it show up in this
            // KPIValue.
            return kpiValue.MultiColumnValue;
        }

        #endregion

        /// <summary>
        /// Turns a value flagged by IsError into a KPIException that carries ErrorMessage.
        /// </summary>
        public void ThrowExceptionIfError()
        {
            if ( IsError )
            {
                throw new KPIException(ErrorMessage);
            }
        }

        private SPFieldMultiColumnValue GetKPIMultiColumnValue( SPFieldMultiColumnValue multiValue )
        {
            SPFieldMultiColumnValue result = new SPFieldMultiColumnValue(3);

            // Copies at most three entries: extra entries are dropped, and slots the source lacks
            // stay as the new value created them. Value is not restored here and stays 0.
            for (int index = 0, count = Math.Min(multiValue.Count, 3); index < count; index++)
            {
                result[index] = multiValue[index];
            }

            return result;
        }
    }
}
