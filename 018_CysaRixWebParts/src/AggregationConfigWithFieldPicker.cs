/*
 * Adds the names of the columns that supply each item's start date, end date, title, location,
 * back color and text color. Every name defaults to an empty string. The properties are virtual,
 * so subclasses can replace how a name is stored or derived.
 */
using System;

namespace CysaRix.WebParts
{
    [System.CLSCompliant(false)]
    public abstract class AggregationConfigWithFieldPicker : AggregationConfigWithTooltip
    {
        string _startDateFieldName = "";
        string _endDateFieldName = "";
        string _titleFieldName = "";
        string _locationFieldName = "";
        string _backColorFieldName = "";
        string _textColorFieldName = "";

        public AggregationConfigWithFieldPicker()
        {
        }

        public virtual string StartDateFieldName
        {
            get { return _startDateFieldName; }
            set { _startDateFieldName = value; }
        }


        public virtual string EndDateFieldName
        {
            get { return _endDateFieldName; }
            set { _endDateFieldName = value; }
        }

        public virtual string TitleFieldName
        {
            get { return _titleFieldName; }
            set { _titleFieldName = value; }
        }

        public virtual string LocationFieldName
        {
            get { return _locationFieldName; }
            set { _locationFieldName = value; }
        }

        public virtual string BackColorFieldName
        {
            get { return _backColorFieldName; }
            set { _backColorFieldName = value; }
        }

        public virtual string TextColorFieldName
        {
            get { return _textColorFieldName; }
            set { _textColorFieldName = value; }
        }
    }
}
