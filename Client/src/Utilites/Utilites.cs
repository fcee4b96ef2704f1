using COMMON;
using COMMON.Utilites;
using System.Xml;

namespace Client.Utilites
{
   public static class Utilites
   {
      /// <summary>
      /// The protocol name is compared case-insensitively. Any other protocol returns null.
      /// </summary>
      public static DriverBase GetDriverBase(XmlNode xmlNode)
      {
         var ar = XmlConverters.XmlNodeToString(xmlNode, "Protocol").ToUpper();
         if (ar == "UNIVERSALSIMATICDRIVER TCP")
         {
            return new Simatic.S7_Driver(xmlNode);
         }
         if (ar == "MODBUS TCP")
         {
            return new ModbusTcpClient.Mb_Driver(xmlNode);
         }
         return null ;
      }
   }
}
