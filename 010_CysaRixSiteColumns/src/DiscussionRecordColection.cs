/*
 * Represents discussion comments and converts them between stored XML, objects and HTML.
 * DiscussionRecordColection parses an XML string of item elements into DiscussionRecord objects,
 * writes them back under a data root, and renders them in stored or reversed order.
 * ToMultiColumnValue pairs the XML and HTML forms in one DiscussionValue. Each record holds an
 * author name and ID, an optional date and an HTML body, and builds its own signature and HTML
 * block.
 */
namespace CysaRix.SiteColumns
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Xml;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;
    using CysaRix.SharePoint.Common;

    internal class DiscussionRecord
    {
        public DiscussionRecord()
        {

        }

        /// <summary>
        /// Missing attributes fall back to defaults: the name to an empty string, UserID to 0
        /// unless it is a positive integer, and the date to null when absent or empty. Dates are
        /// read as ISO 8601.
        /// </summary>
        public DiscussionRecord(XmlNode node)
        {
            var userNameNode = node.Attributes.GetNamedItem("userName");
            this.UserName = userNameNode != null ?  userNameNode.Value : "";

            int tmpInt = -1;
            var userIDNode = node.Attributes.GetNamedItem("userID");
            this.UserID = userIDNode != null && int.TryParse(userIDNode.Value, out tmpInt) && 0 < tmpInt ? tmpInt : 0;

            var dateNode = node.Attributes.GetNamedItem("date");
            this.DateTime = dateNode != null && !string.IsNullOrEmpty(dateNode.Value) ? new DateTime?( SPUtility.CreateDateTimeFromISO8601DateTimeString(dateNode.Value)) : null;

            // ToXmlNode writes the body as InnerText, which escapes markup, so InnerXml holds the
            // escaped form and decoding restores the HTML; for example, "&lt;b&gt;" becomes "<b>".
            this.HTML = SPEncode.HtmlDecode( node.InnerXml);

        }

        public string UserName { get; set; }

        public int UserID { get; set; }

        public DateTime? DateTime { get; set; }

        public string HTML { get; set; }

        /// <summary>
        /// Empty attributes are left out, matching the constructor's defaults, so a record survives
        /// a round trip.
        /// </summary>
        public XmlNode ToXmlNode( XmlDocument xdoc)
        {
            var result = xdoc.CreateElement("item");
            if (!string.IsNullOrEmpty(this.UserName))
            {
                var userNameAttr = xdoc.CreateAttribute("userName");
                userNameAttr.Value = this.UserName;
                result.Attributes.Append(userNameAttr);
            }


            if (0 < this.UserID)
            {
                var userIDAttr = xdoc.CreateAttribute("userID");
                userIDAttr.Value = this.UserID.ToString();
                result.Attributes.Append(userIDAttr);

            }


            if (this.DateTime != null)
            {
                var dateAttr = xdoc.CreateAttribute("date");
                dateAttr.Value = SPUtility.CreateISO8601DateTimeFromSystemDateTime(this.DateTime.Value);
                result.Attributes.Append(dateAttr);
            }
            result.InnerText = string.IsNullOrEmpty(this.HTML) ? "" : this.HTML;
            return result;
        }

        public string ToHTML(bool showUserLogin, DateMode dateMode, DiscussionSignaturePosition signaturePosition, SPWeb web)
        {
            string signatureHTML = this.GetSignatureHTML(showUserLogin, dateMode,  signaturePosition, web);
            return this.ToHTML(showUserLogin, dateMode, signaturePosition,  web, signatureHTML);
        }

        public string ToHTML(bool showUserLogin, DateMode dateMode,  DiscussionSignaturePosition signaturePosition, SPWeb web , string signatureHTML)
        {

            string signatureHTMLFormat = "";
            // In the format strings {0} is the body and {1} the signature; with no signature only
            // the body is wrapped. UnderComment puts the signature before the body, any other
            // position puts it after, and SharePoint 2010 uses flatter markup.
            if (string.IsNullOrEmpty(signatureHTML))
            {
                signatureHTMLFormat = "<div>{0}</div>";
            }
            else if (signaturePosition == DiscussionSignaturePosition.UnderComment)
            {
                signatureHTMLFormat = Utility.IsSharePoint2010 ? "<div>{1}</div>{0}<br/>" : "<div>{1}</div><div style='padding-left:10px;padding-bottom:5px;'><div>{0}</div></div>";                                                                                                                                                                                                                                                                             
            }
            else
            {
                signatureHTMLFormat = Utility.IsSharePoint2010 ? "<div>{0}</div>{1}<br/>" : "<div><div>{0}</div></div><div style='padding-bottom:5px;'>{1}</div>";
                               
            }
            string result = string.Format(signatureHTMLFormat, this.HTML, signatureHTML);
            return result;
        }

        public string GetSignatureHTML(bool showUserLogin, DateMode dateMode, DiscussionSignaturePosition signaturePosition, SPWeb web)
        {
            string result = "";

            string author = "";
            string uriTemplate;
            // The author becomes a link to the user display page only with a web, a positive ID
            // and a name; otherwise it is the encoded name, which may be empty.
            if (showUserLogin)
            {
                if(web != null  && 0 < this.UserID && !string.IsNullOrEmpty(this.UserName))
                {
                    uriTemplate = string.Format("{0}/_layouts/userdisp.aspx?ID={1}" , web.Url,  this.UserID);
                    author = string.Format("<a href='{0}'>{1}</a>", uriTemplate, SPEncode.HtmlEncode(this.UserName));
                }
                else
                {
                    author = SPEncode.HtmlEncode(this.UserName);
                }
            }

            string date = "";
            if (dateMode != DateMode.WithoutDate)
            {
                if (this.DateTime != null)
                {
                    DateTime dateValue = this.DateTime.Value;
                    // The date is formatted by the web's settings, or by server culture when there
                    // is no web; any other mode produces no date.
                    switch (dateMode)
                    {
                        case DateMode.WholeDate:
                            date = web == null ? dateValue.ToLongDateString() : SPUtility.FormatDate(web, dateValue, SPDateFormat.DateTime);
                            break;
                        case DateMode.DateOnly:
                            date = web == null ? dateValue.ToShortDateString() : SPUtility.FormatDate(web, dateValue, SPDateFormat.DateOnly);
                            break;
                    }
                }
            }

            if (!string.IsNullOrEmpty(date) || !string.IsNullOrEmpty(author))
            {
                if (!string.IsNullOrEmpty(author) && !string.IsNullOrEmpty(date))
                {
                    // Both parts join as "name&nbsp;&nbsp;(date)"; with UnderComment a colon is
                    // appended, and an empty result stays empty.
                    result = string.Format("{0}&nbsp;&nbsp;({1})", author, date);
                }
                else if (!string.IsNullOrEmpty(author))
                {
                    result = author;
                }
                else if (!string.IsNullOrEmpty(date))
                {
                    result = date;
                }
                if (signaturePosition == DiscussionSignaturePosition.UnderComment)
                {
                    result = result + ":";
                }
            }

            return result;
        }
    }

    internal class DiscussionRecordColection : List<DiscussionRecord>
    {
        public DateMode DateMode { get; set; }

        public bool ShowUserLogin { get; set; }

        public DiscussionChronologicalOrder ChronologicalOrder { get; set; }

        public DiscussionSignaturePosition SignaturePosition { get; set; }

        public DiscussionRecordColection()
        {
            
        }

        public DiscussionRecordColection(string xml)
        {
            XmlDocument doc = new XmlDocument();
            // Null or empty input is treated as an empty list. LoadXml throws on malformed XML,
            // and GetElementsByTagName collects item elements at any depth in document order.
            if( string.IsNullOrEmpty(xml)) xml ="<data/>";
            doc.LoadXml(xml);
            XmlNodeList nodeList = doc.GetElementsByTagName("item");
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlNode item = nodeList[i];
                DiscussionRecord record = new DiscussionRecord(item);
                this.Add(record);
            }
        }

        public string ToHTML(bool showUserLogin, DateMode dateMode,  DiscussionChronologicalOrder chronologicalOrder , DiscussionSignaturePosition signaturePosition, SPWeb web)
        {
            StringBuilder result = new StringBuilder();
            
            int count = this.Count;
            for (int i = 0; i < count; i++)
            {
                // Reverse order walks from the last stored record to the first.
                var index = chronologicalOrder == DiscussionChronologicalOrder.ReverseChronological ? count - i - 1 : i;
                DiscussionRecord record = this[index];
                string html = record.ToHTML(showUserLogin, dateMode, signaturePosition,  web);
                result.Append(html);
               
            }
            return result.ToString();
        }

        /// <summary>
        /// Always writes in stored order, whatever the display order, so indexes used by the field
        /// control stay stable.
        /// </summary>
        public string ToXML()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml( "<data/>" );
            for (int i = 0; i < this.Count; i++)
            {
                var r = this[i];
                var node = r.ToXmlNode(doc);
                doc.DocumentElement.AppendChild(node);
            }
            return doc.DocumentElement.OuterXml;
        }

 
        public DiscussionValue ToMultiColumnValue(bool showUserLogin, DateMode dateMode, DiscussionChronologicalOrder chronologicalOrder ,    DiscussionSignaturePosition signaturePosition, SPWeb web)
        {
            return new DiscussionValue() { XML = this.ToXML(),  Html = this.ToHTML(showUserLogin, dateMode, chronologicalOrder, signaturePosition,  web) } ;
           }
    }
}
