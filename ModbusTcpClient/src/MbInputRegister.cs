/*
 * Holds one Modbus input register as an analog signal. It follows the same path as the
 * holding-register type but uses the INPUT memory area and the "InputRegister" XML element. The
 * XML constructor fills address, format and scaling. BuildStatus decodes the register from a poll
 * response buffer and scales it. SetValue takes a ready value, and both report changes through
 * ChangeValueInvoke and DataUpdatedInvoke. WriteDataToProcessArchive relies on the channel writer
 * that CreateChannel stored earlier.
 */
using System;
using System.Xml;
using COMMON;
using ModbusTcpClient.Enums;
using PDA;
using ModbusTcpClient.Utilites;
using COMMON.Utilites;

namespace ModbusTcpClient
{
    /// <summary>
    /// Класс для переменной типа InputRegister
    /// </summary>
    public class MbInputRegister : AnalogSignalBase, IModbusRegister
    {

        public mbMemoryArea Arrea { get; set; }

        ushort address = 0;

        public ushort Address
        {
            get { return address; }
            set { address = value; this.OnPropertyChanged("Address"); }
        }

        public MbInputRegister()
        {
            
            Arrea = mbMemoryArea.INPUT;
            // With Lenght 1, GetEcvivalentRegistersCount returns 1, so GetEndAddress returns
            // Address itself.
            Lenght = 1; //Всегда одно слово
        }

        /// <summary>
        /// Конструктор считывает описание переменной из XML-описания
        /// </summary>
        /// <param name="node"></param>
        public MbInputRegister(XmlNode node)
        {
            Arrea = mbMemoryArea.INPUT;
            Lenght = 1; //Всегда одно слово
            DefaultName = "Tag";
            SymbolName = XmlConverters.XmlNodeToString(node, "SymbolName"); //Имя тега
            // The ushort cast keeps the low 16 bits, so an integer such as 65537 becomes address
            // 1.
            Address = (ushort)XmlConverters.XmlNodeToInt(node, "MbAddress"); //Адрес в памяти устройства
            Format = XmlConverters.XmlNodeToString(node, "Format");
            // When the reader yields NaN, Factor becomes 1 and Offset 0 on the next line, which
            // keeps raw readings unchanged.
            Factor = XmlConverters.XmlNodeToDouble(node, "Factor"); if (double.IsNaN(Factor)) { Factor = 1; };
            Offset = XmlConverters.XmlNodeToDouble(node, "Offset"); if (double.IsNaN(Offset)) { Offset = 0; };
            
        }

        /// <summary>
        /// Вычисляем последний Modbus-адрес регистра
        /// </summary>
        /// <returns></returns>
        public int GetEndAddress()
        {
            int count = GetEcvivalentRegistersCount();
            // For Lenght 1 the count is 1, so this returns Address.
            return Address + count - 1;
        }

        /// <summary>
        /// Вычисляем количество MB-регистров , которое эквивалентно 1 регистру аналогового типа
        /// </summary>
        /// <returns></returns>
        public int GetEcvivalentRegistersCount()
        {
            return Lenght;
        }

        /// <summary>
        /// формируем xml-описание
        /// </summary>
        /// <param name="xdoc"></param>
        /// <returns></returns>
        public override XmlElement ToXMLNode(XmlDocument xdoc)
        {
            XmlElement xNode = xdoc.CreateElement("InputRegister");
            AppUtilites.AddXMLAtribut(xNode, "SymbolName", SymbolName);
            AppUtilites.AddXMLAtribut(xNode, "MbAddress", Address);
            // These three attributes are what the XML constructor reads back, so scaling and
            // display format survive a save and reload.
            AppUtilites.AddXMLAtribut(xNode, "Format", Format);
            AppUtilites.AddXMLAtribut(xNode, "Factor", Factor);
            AppUtilites.AddXMLAtribut(xNode, "Offset", Offset);
            return xNode;
        }

        /// <summary>
        /// Создаем канал записи
        /// </summary>
        /// <param name="fileCreator"></param>
        public override ChannelWriter CreateChannel(FileCreator fileCreator, float timebase = 0.1f)
        {
            int modulenr = device.moduleNr;
            int channel = ChannelNr;
            // An analog channel is opened under the device's module number and this signal's
            // ChannelNr.
            channelWriter = fileCreator.CreateAnalogChannel(modulenr, channel, SymbolName, timebase);

            return channelWriter;
        }

        /// <summary>
        /// пишем в архив данных
        /// </summary>
        public override void WriteDataToProcessArchive()
        {
            channelWriter.WriteData(Value);
        }

        public void SetValue(object objValue)
        {

            // SetValue stores the converted number without Factor or Offset, unlike BuildStatus.
            this.Value = Convert.ToUInt16(objValue);
            this.Status = Value;
            // For example, Format "F1" yields "{0:F1}" and shows 7.25 with one decimal.
            var c = "{0:" + Format + "}";
            this.StatusText = string.Format(c, Value);


            // The comparison uses oldValue before it is replaced, and DataUpdatedInvoke is raised
            // even when the value did not change.
            if (Value != oldValue) { ChangeValueInvoke(oldValue, Value); };
            oldValue = Value;
            DataUpdatedInvoke(this);
        }

        public override void BuildStatus(byte[] bytes, int startbytefromrequest)
        {
            // Each register occupies two bytes counted from the request's first address: Address
            // 42 with a start of 40 gives index 2, so bytes 4 and 5 are decoded.
            ushort relativeStartIndex = (ushort)(this.Address - startbytefromrequest);
            

            // A null or too-short buffer clears Status and StatusText and returns before Value or
            // any event is touched.
            if (bytes == null)
            {
                this.Status = null;
                this.StatusText = String.Empty;
                return;
            }

            if (bytes.Length < 2 ) //ошибка
            {
                this.Status = null;
                this.StatusText = String.Empty;
                return;
            }

            // Big-endian decoding: bytes 0x00 and 0xFA give 250, and Factor 2 with Offset -10 then
            // makes Value 490.
            Value = Convert.ToUInt16((bytes[relativeStartIndex * 2] <<8) | bytes[relativeStartIndex*2+1]);
            Value = Value * Factor + Offset;


            Status = Value;
            var c = "{0:" + Format + "}";
            StatusText = string.Format(c, Value);


            if (Value != oldValue) { ChangeValueInvoke(oldValue, Value); };
            oldValue = Value;
            DataUpdatedInvoke(this);
        }
    }
}
