using System.Xml;

namespace PDA.Utilites
{
    /// <summary>
    /// Attribute readers that never throw; a missing or bad attribute gives the fallback value.
    /// </summary>
    public static class XmlConverters
    {
        public static string XmlNodeToString(XmlNode node, string XmlNodeStr)
        {
            return GetValue(node, XmlNodeStr) ?? string.Empty;
        }

        public static bool XmlNodeToBoolean(XmlNode node, string XmlNodeStr)
        {
            bool result;
            return bool.TryParse(GetValue(node, XmlNodeStr), out result) && result;
        }

        /// <summary>
        /// Parses with the current culture, as ArchiveManager.ToXMLNode writes; the fallback is NaN.
        /// </summary>
        public static double XmlNodeToDouble(XmlNode node, string XmlNodeStr)
        {
            double result;
            return double.TryParse(GetValue(node, XmlNodeStr), out result) ? result : double.NaN;
        }

        static string GetValue(XmlNode node, string XmlNodeStr)
        {
            return node?.Attributes?.GetNamedItem(XmlNodeStr)?.Value;
        }
    }
}
