using System.Xml;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// A general-purpose static XML utility class.
    /// </summary>
    public static class XMLUtility
    {
        /// <summary>
        /// Gets an <see cref="XmlNode"/> attribute value.
        /// </summary>
        /// <param name="xmlField">Source <see cref="XmlNode"/>.</param>
        /// <param name="attrName">Attribute name.</param>
        /// <returns>Attribute value as string.</returns>
        public static string GetNodeAttribute(XmlNode xmlField, string attrName)
        {
            // A missing attribute reads as "", so absent and empty cannot be told apart.
            var xmlAttr = xmlField.Attributes[attrName];
            var result = xmlAttr == null
                             ? ""
                             : xmlAttr.Value;
            return result;
        }

        /// <summary>
        /// Sets an <see cref="XmlNode"/> attribute value.
        /// </summary>
        /// <param name="xmlField">Source <see cref="XmlNode"/>.</param>
        /// <param name="attrName">Attribute name.</param>
        /// <param name="attrValue">Attribute value.</param>
        public static void SetNodeAttribute(XmlNode xmlField, string attrName, string attrValue)
        {
            var xmlAttr = xmlField.Attributes[attrName];
            // A null value means the attribute should be absent: it is removed if present and
            // never created.
            if (xmlAttr == null)
            {
                if (attrValue != null)
                {
                    var newAttr = xmlField.OwnerDocument.CreateAttribute(attrName);
                    newAttr.Value = attrValue;
                    xmlField.Attributes.Append(newAttr);
                }
            }
            else
            {
                if (attrValue != null)
                {
                    xmlAttr.Value = attrValue;
                }
                else
                {
                    // ReSharper disable AssignNullToNotNullAttribute
                    xmlField.Attributes.Remove(xmlAttr);
                    // ReSharper restore AssignNullToNotNullAttribute
                }
            }
        }
    }
}
