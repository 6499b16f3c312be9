/*
 * Helpers for simple child elements: reading yields a child's inner text, or an empty string when
 * the child is absent; writing creates, fills and appends one child element.
 */
using System.Xml;

namespace CysaRix.License
{
	public static class XmlExtensions
	{
		public static string GetChildValue(this XmlNode node, string childName)
		{
			XmlNode childNode = node[childName];
			if (childNode != null)
			{
				return childNode.InnerText;
			}

			return "";
		}
		
		public static XmlNode AppendChild(this XmlNode node, string childName, string value)
		{
			XmlNode childNode = node.OwnerDocument.CreateElement(childName);
			childNode.InnerText = value;
			node.AppendChild(childNode);
		
			return childNode;
		}
	}
}
