using COMMON;
using COMMON.Utilites;
using System.Xml;

namespace Simatic
{
    /// <summary>
    /// The project's Simatic S7 driver. It holds no devices; it is saved as a Driver element whose
    /// Protocol Utilites.GetDriverBase reads back.
    /// </summary>
    public class S7_Driver : DriverBase
    {
        public S7_Driver()
        {
            Name = "Simatic S7";
        }

        public S7_Driver(XmlNode xmlNode) : this()
        {
        }

        public override XmlElement ToXMLNode(XmlDocument xdoc)
        {
            XmlElement xNode = xdoc.CreateElement("Driver");
            AppUtilites.AddXMLAtribut(xNode, "Protocol", "UniversalSimaticDriver TCP");
            return xNode;
        }
    }
}
