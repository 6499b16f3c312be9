/*
 * Stores the public read-write properties of an object as a flat XML fragment and rebuilds an
 * object from it. Serialize writes an element named after the type, with one child element per
 * property holding its ToString text. Deserialize creates an instance through the public
 * parameterless constructor and assigns each child element to the property of the same name.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Reflection;

namespace CysaRix.SharePoint.Common
{
    public class PrimitivePropertiesSerializer
    {
        public static string Serialize(object obj, Type type)
        {
            StringBuilder result = new StringBuilder();
            StringWriter w = new StringWriter(result);

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.Indent = true;
            XmlWriter writer = XmlWriter.Create(w, settings);

            writer.WriteStartElement(type.Name);

            PropertyInfo[] properties = type.GetProperties();
            foreach (PropertyInfo prop in properties)
            {
                // Properties that lack a public getter or a public setter are left out. A null
                // value is written as an empty element.
                if (prop.GetSetMethod() != null && prop.GetGetMethod() != null)
                {
                    object value = prop.GetValue(obj, null);
                    writer.WriteElementString(prop.Name, value == null ? string.Empty : value.ToString());
                }
            }
            writer.WriteEndElement();
            writer.Flush();
            w.Flush();

            return w.ToString();
        }

        public static object Deserialize(string data, Type type)
        {
            object result = Activator.CreateInstance(type);

            StringReader sr = new StringReader(data);
            XmlReader reader = XmlReader.Create(sr);

            // Steps past the root element without checking its name against the type.
            reader.ReadStartElement();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string elementName = reader.Name;
                    PropertyInfo prop = type.GetProperty(elementName);

                    if (prop == null)
                    {
                        throw new InvalidOperationException(string.Format("'{0}' Property doesn't exist.", elementName));
                    }

                    string value = reader.ReadString();

                    // The text is converted with Convert.ChangeType, so each property type must be
                    // convertible from a string, such as int, bool or string.
                    prop.SetValue(result, Convert.ChangeType(value, prop.PropertyType), null);
                }
            }

            return result;
        }
    }
}
