/*
 * XML helpers. Three overloads add a string, double or int as an attribute on an element,
 * formatting numbers first, and an extension method renders a node's children as indented text.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace COMMON.Utilites
{
    public static class AppUtilites
    {
        public static void AddXMLAtribut(XmlElement xNode, string Key, string Value)
        {
            XmlDocument doc = xNode.OwnerDocument;
            XmlAttribute attr = doc.CreateAttribute(Key);
            attr.Value = Value;
            xNode.Attributes.Append(attr);
        }
        public static void AddXMLAtribut(XmlElement xNode, string Key, double Value)
        {
            XmlDocument doc = xNode.OwnerDocument;
            XmlAttribute attr = doc.CreateAttribute(Key);
            // Uses three fixed decimals in the current culture, so 2.5 becomes "2.500". Appending
            // a name that already exists replaces the old attribute.
            attr.Value = String.Format("{0:0.000}", Value); ;
            xNode.Attributes.Append(attr);
        }
        public static void AddXMLAtribut(XmlElement xNode, string Key, int Value)
        {
            XmlDocument doc = xNode.OwnerDocument;
            XmlAttribute attr = doc.CreateAttribute(Key);
            // Uses the whole-number format, so 42 becomes "42".
            attr.Value = String.Format("{0:0}", Value); ;
            xNode.Attributes.Append(attr);
        }

        public static string XmlNoteToString(this XmlNode node, int indentation)
        {
            using (StringWriter sw = new StringWriter())
            {
                // The inner using closes the writer before sw is read, so everything written
                // reaches the string.
                using (XmlTextWriter tx = new XmlTextWriter(sw))
                {
                    tx.Formatting = Formatting.Indented;
                    tx.Indentation = indentation;
                    node.WriteContentTo(tx);
                }
                return sw.ToString();
            }
        }
    }
}
