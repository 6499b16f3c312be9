/*
 * Holds one KPI's display rule and list-calculation settings as a plain object that XmlSerializer
 * writes into, and reads back from, the XML slot of a KPIValue. Deserialize rebuilds it and then
 * attaches the owning KPIField, which is not serialized. List and view lookups are handed to a
 * KPIListValueCalculationImpl built over this object.
 */
using System;
using System.ComponentModel;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint;
using System.Xml.Serialization;
using CysaRix.SiteColumns.Resources.RunTime;

namespace CysaRix.SiteColumns
{
    [XmlType("KPIValue")]
    [CLSCompliant(false)]
    public class KPIListViewData : IKPIListViewData, IKPIDisplayRuleData, IKPIListValueCalculationData
    {
        private KPIField _field = null;

        public KPIListViewData()
        {
        }

        public KPIListViewData(KPIField kpiField)
        {
            this._field = kpiField;
        }

        public static KPIListViewData Deserialize(KPIField kpiField, KPIValue kpiValue)
        {
            KPIListViewData kpiData = null;
            // Returns null when there is no value or its XML is null or empty, so callers must
            // handle a missing object.
            if (kpiValue != null && !string.IsNullOrEmpty(kpiValue.XML))
            {
                kpiData = (KPIListViewData)XMLSerializer.Deserialize(kpiValue.XML, typeof(KPIListViewData));
                // Field is XmlIgnore, so it has to be attached after deserializing.
                kpiData.Field = kpiField;
            }
            return kpiData;
        }

        #region IKPIListViewData Members

        [XmlIgnore]
        public KPIField Field
        {
            get { return _field; }
            private set { _field = value; }
        }

        public KPIBetterValue BetterValue { get; set; }
        public string GoalValue { get; set; }
        public string WarningValue { get; set; }

        /// <summary>
        /// Column-based goals are not kept here: the getter always returns "", the setter discards
        /// its value, and neither is serialized.
        /// </summary>
        [XmlIgnore]
        public string GoalColumn { get { return ""; } set { } }

        [XmlIgnore]
        public string WarningColumn { get { return ""; } set { } }

        public KPICalculationType CalculationType { get; set; }
        public string WebId { get; set; }
        public string ListId { get; set; }
        public string ViewId { get; set; }

        /// <summary>
        /// With DefaultValue(""), XmlSerializer leaves the element out when the value is "".
        /// </summary>
        [DefaultValue("")]
        public string CalculationViewId { get; set; }

        [DefaultValue("")]
        public string CalculationFieldId { get; set; }
        public KPICalculationValueType CalculationValueType { get; set; }
        public KPIAggregationFunction AggregationFunctionType { get; set; }
        public string AggregationFunctionFieldId { get; set; }

        public void GetListAndView(SPWeb web, bool throwException, out SPList list, out SPView view)
        {
            // Builds a new helper over this object on each call; the list and view lookup happens
            // inside that helper.
            KPIListValueCalculationImpl impl = new KPIListValueCalculationImpl(this);
            impl.GetListAndView(web, throwException, out list, out view);
        }

        public SPView GetCalcualtionView(SPList list, bool throwException)
        {
            KPIListValueCalculationImpl impl = new KPIListValueCalculationImpl(this);
            return impl.GetCalcualtionView(list, throwException);
        }

        #endregion
    }
}
