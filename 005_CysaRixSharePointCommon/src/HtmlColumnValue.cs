using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint.Utilities;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint.Security;
using System.Security.Permissions;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// Represents an HTML column value 
    /// </summary>
    public class HtmlColumnValue
    {
        #region Constants

        /// <summary>
        /// The same element id marks the data in both the older span form and the hidden-input form
        /// that ToString writes.
        /// </summary>
        private const string DATA_SPAN_BIGIN_TAG =
            "<span id=\"d47bf772_2ce4_46e9_acba_b14508bc2801\" style=\"display:none\">";

        private const string DATA_SPAN_END_TAG = "</span>";

        private const string DATA_INPUT_BIGIN_TAG =
            "<input type=\"hidden\" id=\"d47bf772_2ce4_46e9_acba_b14508bc2801\" value=\"";

        private const string DATA_INPUT_END_TAG = "\" />";

        #endregion

        #region Data

        private string _html = string.Empty;
        private string _data = string.Empty;

        #endregion
        
        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlColumnValue"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public HtmlColumnValue(string value)
        {
            // Null or empty input leaves Data and Html as empty strings.
            if (!string.IsNullOrEmpty(value))
            {
                Parse(value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlColumnValue"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="html">The HTML.</param>
        public HtmlColumnValue(string data, string html)
        {
            _data = data == null ? string.Empty : data;
            _html = html == null ? string.Empty : html;
        }

        /// <summary>
        /// Gets or sets the HTML.
        /// </summary>
        /// <value>The HTML.</value>
        public virtual string Html
        {
            get { return _html; }
            set { _html = value; }
        }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public virtual string Data
        {
            get { return _data; }
            set { _data = value; }
        }
         
        /// <summary>
        /// Implement filed parsing that will parse given value
        /// and initialize Data and Html property accordingly.
        /// </summary>
        /// <param name="value">The value to be parsed.</param>
        protected virtual void Parse(string value)
        {
            // The hidden-input form is tried first; the span form is the fallback for values
            // stored that way.
            bool success = ParseInput(value);
            if (!success)
            {
                this.Parse(value, DATA_SPAN_BIGIN_TAG, DATA_SPAN_END_TAG);
            }
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            // The output always starts with the hidden input, even when Data is empty, and Data is
            // HTML-encoded so it can't close the value attribute early. For example, Data a"b
            // gives value="a&quot;b".
            string encodeData = string.IsNullOrEmpty(Data)
                ? ""
                : SPHttpUtility.HtmlEncode(Data);

            return DATA_INPUT_BIGIN_TAG
                + encodeData
                + DATA_INPUT_END_TAG
                + Html;
        }

        /// <summary>
        /// Accepts only values that start with "&lt;input" and contain the marker id; Html is
        /// whatever follows the first '&gt;' after the value.
        /// </summary>
        private bool ParseInput(string value)
        {
            bool success = false;
            if (value.StartsWith("<input")
                && value.Contains("d47bf772_2ce4_46e9_acba_b14508bc2801"))
            {
                int startValueIndex = value.IndexOf("value=\"");
                if (-1 != startValueIndex)
                {
                    startValueIndex += "value=\"".Length;
                    // The value ends at the first raw quote, which works because ToString encodes
                    // any quotes in the data.
                    int endValueIndex = value.IndexOf("\"", startValueIndex);
                    if (-1 != endValueIndex)
                    {
                        string inputValue =
                            value.Substring(startValueIndex, endValueIndex - startValueIndex);
                        int endTagIndex = value.IndexOf(">", endValueIndex);
                        if (-1 != endTagIndex)
                        {
                            Data = SPHttpUtility.HtmlDecode(inputValue);
                            Html = value.Substring(endTagIndex + 1);
                            success = true;
                        }
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Data is the text between the markers, HTML-decoded; Html is the input with the whole
        /// span removed. An empty span counts as a failure.
        /// </summary>
        private bool Parse(string value, string tagBeginData, string tagEndData)
        {
            bool result = false;
            int beginTagIndex = value.IndexOf(tagBeginData, StringComparison.Ordinal);

            if (beginTagIndex > -1)
            {
                int dataIndex = beginTagIndex + tagBeginData.Length;
                int endTagIndex = value.IndexOf(tagEndData, dataIndex, StringComparison.Ordinal);

                if (endTagIndex > -1 && dataIndex < endTagIndex)
                {
                    string dataString = value.Substring(dataIndex, endTagIndex - dataIndex);
                    this.Data = SPHttpUtility.HtmlDecode(dataString);

                    // extract html
                    this.Html = value.Remove(beginTagIndex, endTagIndex + tagEndData.Length - beginTagIndex);
                    result = true;
                }
            }

            return result;
        }
    }


}
