/*
 * Maps a driver element's Protocol text to a new driver built from that element, or null when the
 * protocol is not recognised.
 */
using COMMON;
using COMMON.Utilites;
using System.Xml;

namespace Client.Utilites
{
   public static class Utilites
   {
      public static DriverBase GetDriverBase(XmlNode xmlNode)
      {
         // Uppercasing makes the protocol match case-insensitive.
         var protocol = XmlConverters.XmlNodeToString(xmlNode, "Protocol").ToUpper();
         if (protocol == "UNIVERSALSIMATICDRIVER TCP")
         {
            return new Simatic.S7_Driver(xmlNode);
         }
         if (protocol == "MODBUS TCP")
         {
            return new ModbusTcpClient.Mb_Driver(xmlNode);
         }
         return null ;
      }
   }
}
