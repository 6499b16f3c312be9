/*
 * Two static helpers for turning values into strings. XMLSerializer wraps XmlSerializer and always
 * suppresses the default namespace declarations. It writes either a byte array or a compact string
 * with no XML declaration and no indentation, and reads such strings back. StringSerializer packs
 * strings into one string by prefixing each with its length between pipe characters, optionally
 * leaving the last element unprefixed, and unpacks them again.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
	/// XML Serializer
	/// </summary>
    public static class XMLSerializer
    {
        public static byte[] SerializeToBytes(object obj, System.Type type)
        {
            MemoryStream msXML = new MemoryStream();

            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps XmlSerializer from adding xsi
            // and xsd declarations to the root element.
            ns.Add("", "");

            XmlSerializer serializer = new XmlSerializer(type);
            serializer.Serialize(msXML, obj, ns);

            // Serialization leaves the stream position at the end, so it is rewound before the
            // bytes are copied out.
            msXML.Position = 0;
            byte[] bytes = new byte[msXML.Length];
            msXML.Read(bytes, 0, bytes.Length);
            msXML.Close();

            return bytes;
        }

        public static string Serialize(object obj, System.Type type)
        {
            string str = "";

            XmlWriterSettings settings = new XmlWriterSettings();
            
            //note that some browsers may have issue in displaying xmlns that contains \n, etc,
            settings.NewLineHandling = NewLineHandling.None;
            settings.OmitXmlDeclaration = true;
            settings.Indent = false;

            using (StringWriter swXML = new StringWriter())
            {
                using (XmlWriter xw = XmlWriter.Create(swXML, settings))
                {
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    ns.Add("", "");

                    XmlSerializer serializer = new XmlSerializer(type);
                    serializer.Serialize(xw, obj, ns);

                    str = swXML.ToString();
                }
            }

            return str;
        }

        public static object Deserialize(string data, System.Type type)
        {
            if (!string.IsNullOrEmpty(data))
            {
                // Turns literal backslash-r-backslash-n character sequences into real line breaks
                // before parsing.
                data = data.Replace("\\r\\n", "\r\n");
            }

            StringReader sr = new StringReader(data);

            XmlSerializer serializer = new XmlSerializer(type);
            object obj = serializer.Deserialize(sr);

            sr.Close();
            return obj;
        }
    }

    public static class StringSerializer
    {
        public static string Serialize(params string[] str)
        {
            return Serialize(false, str);
        }

        //noSerializeLast if true if the last element will be serialized without its length, the primary purpose is to save storage space
        //for example, when the last element is guid piece
        public static string Serialize(bool noSerializeLast, params string[] str)
        {
            StringBuilder sbResult = new StringBuilder();

            int nElementsCount = str.Length;
            if (0 < nElementsCount)
            {
                // With noSerializeLast the loop stops one element early and the last element is
                // appended raw: Serialize(true, "10", "abc") gives "|2|10abc".
                int nTo = noSerializeLast ? nElementsCount - 2 : nElementsCount - 1;

                for (int i = 0; i <= nTo; i++)
                {
                    //element is represented as 
                    //|<size of the str[i]|<str[i]>
                    //for example for str = {"10", "344321"};
                    //will be serialized as "|2|10|6|344321"
                    string value = str[i];
                    sbResult.Append("|");
                    sbResult.Append(value.Length);
                    sbResult.Append("|");
                    sbResult.Append(value);
                }

                if (noSerializeLast)
                {
                    //append the last element as is w/o separator and size
                    sbResult.Append(str[nElementsCount - 1]);
                }
            }

            return sbResult.ToString();
        }

        /// <summary>
        /// Reads length-prefixed entries until the string runs out. Input that is empty or does not
        /// start with '|' gives an empty list.
        /// </summary>
        public static List<string> Deserialize(string str)
        {
            List<string> strs = new List<string>();

            if (!string.IsNullOrEmpty(str) && str[0] == '|')
            {
                //valid 
                int nCurrent = 1; //skip first '|' 

                while (true)
                {
                    int nIndex = nCurrent;
                    int nSeparatorPos = str.IndexOf('|', nIndex);
                    if (-1 == nSeparatorPos)
                    {
                        //if separator is not found - rest of the string is the last one
                        string lastEntry = str.Substring(nIndex - 1);
                        if (!string.IsNullOrEmpty(lastEntry))
                        {
                            strs.Add(lastEntry);
                        }
                        break;
                    }

                    //if we are here, separator is found
                    //try obtain length 
                    string pos = str.Substring(nIndex, nSeparatorPos - nIndex);
                    int nLength;
                    if (int.TryParse(pos, out nLength))
                    {
                        nIndex = nSeparatorPos + 1; //position to the string start

                        // Trace for "|2|10|6|344321": length 2 read at index 1 gives "10" from
                        // index 3, and the next length starts at index 6. Length 6 then gives
                        // "344321" from index 8, and nCurrent becomes 15, past the length of 14,
                        // which ends the loop.
                        nSeparatorPos = nIndex + nLength;
                        string entry = str.Substring(nIndex, nLength);

                        strs.Add(entry);
                        nCurrent = nSeparatorPos + 1;

                        if (nCurrent > str.Length)
                        {
                            break;
                        }

                        continue;
                    }
                    else
                    {
                        //length is not found 
                        //do not increment nCurrent
                        string lastEntry = str.Substring(nIndex - 1);
                        if (string.IsNullOrEmpty(lastEntry))
                        {
                            break;
                        }

                        strs.Add(lastEntry);
                        break;
                    }
                }
            }

            return strs;
        }
    }
}
