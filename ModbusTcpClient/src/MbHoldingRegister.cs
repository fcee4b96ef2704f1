/*
 * Holds one Modbus holding register as an analog signal. It is built empty or from an XML node,
 * and ToXMLNode writes it back using the attribute names the XML constructor reads. BuildStatus
 * takes the register's two bytes from a poll response, applies Factor and Offset, formats
 * StatusText and raises change and update events. SetValue runs the same event sequence for a
 * value passed in directly. CreateChannel must run before WriteDataToProcessArchive, because the
 * archive write uses the channel writer that CreateChannel stores.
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
    /// Класс для переменной типа HoldingRegister
    /// </summary>
    public class MbHoldingRegister : AnalogSignalBase, IModbusRegister
    {
        public mbMemoryArea Arrea { get; set; }

        ushort address = 0;

        public ushort Address
        {
            get { return address; }
            set { address = value; this.OnPropertyChanged("Address");}
        }

        public MbHoldingRegister()
        {

            // A Lenght of 1 makes GetEcvivalentRegistersCount return 1, so GetEndAddress equals
            // Address.
            Lenght = 1; //Всегда одно слово
            Arrea = mbMemoryArea.HOLDING;
        }

        /// <summary>
        /// Конструктор считывает описание переменной из XML-описания
        /// </summary>
        /// <param name="node"></param>
        public MbHoldingRegister(XmlNode node)
        {
            Arrea = mbMemoryArea.HOLDING;
            Lenght = 1; //Всегда одно слово
            DefaultName = "Tag";
            SymbolName = XmlConverters.XmlNodeToString(node, "SymbolName"); //Имя тега
            // The ushort cast keeps only the low 16 bits of the integer read, so 70000 becomes
            // 4464.
            Address = (ushort)XmlConverters.XmlNodeToInt(node, "MbAddress"); //Адрес в памяти устройства
            Format = XmlConverters.XmlNodeToString(node, "Format");
            // A NaN from the reader means no usable number, so Factor falls back to 1 and Offset
            // to 0, and BuildStatus then leaves the raw register value unscaled.
            Factor = XmlConverters.XmlNodeToDouble(node, "Factor"); if (double.IsNaN(Factor)) { Factor = 1; };
            Offset = XmlConverters.XmlNodeToDouble(node, "Offset"); if(double.IsNaN(Offset)) { Offset = 0; };
        }

        /// <summary>
        /// Вычисляем последний Modbus-адрес регистра
        /// </summary>
        /// <returns></returns>
        public int GetEndAddress()
        {
            int count = GetEcvivalentRegistersCount();
            // With Lenght 1 the count is 1, so the result is Address.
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
            XmlElement xNode = xdoc.CreateElement("HoldingRegister");
            AppUtilites.AddXMLAtribut(xNode, "SymbolName", SymbolName);
            AppUtilites.AddXMLAtribut(xNode, "MbAddress", Address);
            // Format, Factor and Offset are saved under the names the XML constructor reads, so a
            // saved register reloads with the same scaling and display format.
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
            // The analog channel is keyed by the parent device's module number and this signal's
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

            // The converted number is stored as given; unlike BuildStatus, no Factor or Offset is
            // applied here.
            this.Value = Convert.ToUInt16(objValue);
            this.Status = Value;
            // Format is wrapped into a composite format item, so Format "F2" gives "{0:F2}" and a
            // value of 12.5 is shown with two decimals.
            var c = "{0:" + Format + "}";
            this.StatusText = string.Format(c,Value);


            // The comparison runs before oldValue is overwritten, so ChangeValueInvoke receives
            // the previous and new values; DataUpdatedInvoke fires on every call, changed or not.
            if (Value != oldValue) { ChangeValueInvoke(oldValue, Value); };
            oldValue = Value;
            DataUpdatedInvoke(this);
        }

        public override void BuildStatus(byte[] bytes, int startbytefromrequest)
        {
            // startbytefromrequest is subtracted from the register address, and each register
            // takes two bytes. With Address 105 and a start of 100 the index is 5, and bytes 10
            // and 11 are read.
            ushort relativeStartIndex = (ushort)(this.Address - startbytefromrequest);

            // Without response data, Status becomes null and StatusText empty, while Value,
            // oldValue and the events stay untouched.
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

            // The high byte comes first, so bytes 0x01 and 0x2C give 300; with Factor 0.1 and
            // Offset 0 the next line makes Value 30.
            Value = Convert.ToUInt16((bytes[relativeStartIndex * 2] << 8) | bytes[relativeStartIndex * 2 + 1]);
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
