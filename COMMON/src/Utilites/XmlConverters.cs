/*
 * Reads named attributes from an XML node as a string, double or int. A missing or unreadable
 * attribute gives a fallback value instead of an exception.
 */
using System;
using System.Xml;

namespace COMMON.Utilites
{
    public static class  XmlConverters
    {
        public static string XmlNodeToString(XmlNode node, string XmlNodeStr)
        {
            try
            {
                // A missing attribute gives null here. The Value access that follows then throws
                // into the catch, so the method returns an empty string.
                XmlNode item = node.Attributes.GetNamedItem(XmlNodeStr);
                if (item.Value != string.Empty)
                {
                    return item.Value;
                }
                
            }
            catch(Exception)
            {
            }
            return string.Empty;
        }

        public static double XmlNodeToDouble(XmlNode node, string XmlNodeStr)
        {
            try
            {
                XmlNode item = node.Attributes.GetNamedItem(XmlNodeStr);
                if (item == null)
                    return double.NaN;
                if (!string.IsNullOrEmpty(item.Value))
                {
                    // Parsing uses the current culture. Text that fails to parse lands in the
                    // catch and yields NaN.
                    return double.Parse(item.Value);
                }
            }
            catch (Exception)
            {
            }
            return double.NaN;
        }
       public static int XmlNodeToInt(XmlNode node, string XmlNodeStr)
        {
            try
            {
                // A missing attribute, or non-integer text such as "3.5", ends in the catch and
                // returns -1.
                XmlNode item = node.Attributes.GetNamedItem(XmlNodeStr);
                if (item.Value != string.Empty)
                {
                    // Values beyond the Int32 range overflow into the catch and return -1.
                    return Convert.ToInt32(item.Value);
                }
            }
            catch(Exception)
            {
            }
            return -1;
        }


    }
}
