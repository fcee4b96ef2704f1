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
    /// Класс для переменной discrete
    /// </summary>
    public class MbCoil : DigitalSignalBase, IModbusRegister
    {
        /// <summary>
        /// Memory area that selects which Modbus table this signal is read from; both constructors
        /// set it to COIL.
        /// </summary>
        public mbMemoryArea Arrea { get; set; }

        ushort address = 0;

        public ushort Address
        {
            get { return address; }
            set { address = value; this.OnPropertyChanged("Address"); }
        }

        public MbCoil()
        {
            // Lenght counts addresses, so GetEcvivalentRegistersCount gives 1.
            Lenght = 1; //Всегда одно слово
            Arrea = mbMemoryArea.COIL;
            SignalType = SignalTypes.BOOL;
        }

        /// <summary>
        /// Конструктор считывает описание переменной из XML-описания
        /// </summary>
        /// <param name="node"></param>
        public MbCoil(XmlNode node)
        {
            Arrea = mbMemoryArea.COIL;
            SignalType = SignalTypes.BOOL;
            Lenght = 1; //Всегда одно слово
            DefaultName = "Tag";
            SymbolName = XmlConverters.XmlNodeToString(node, "SymbolName"); //Имя тега
            // The attribute value is cast to ushort, so an int outside 0..65535 wraps around
            // instead of failing.
            Address = (ushort)XmlConverters.XmlNodeToInt(node, "MbAddress"); //Адрес в памяти устройства

        }

        /// <summary>
        /// Вычисляем последний Modbus-адрес регистра
        /// </summary>
        /// <returns></returns>
        public int GetEndAddress()
        {
            int count = GetEcvivalentRegistersCount();
            // With Lenght 1 the count is 1, so for Address 10 this returns 10 + 1 - 1 = 10.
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
            XmlElement xNode = xdoc.CreateElement("Coil");
            AppUtilites.AddXMLAtribut(xNode, "SymbolName", SymbolName);
            AppUtilites.AddXMLAtribut(xNode, "MbAddress", Address);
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
            channelWriter = fileCreator.CreateDigitalChannel(modulenr, channel, SymbolName, timebase);

            return channelWriter;
        }

        /// <summary>
        /// пишем в архив данных
        /// </summary>
        public override void WriteDataToProcessArchive()
        {
            // Requires CreateChannel to have run first, because channelWriter is assigned only
            // there.
            channelWriter.WriteData(Value);
        }

        public void SetValue(object objValue)
        {

            // Convert.ToBoolean treats any nonzero number as true.
            this.Value = Convert.ToBoolean(objValue);
            this.Status = Value;
            this.StatusText = Status.ToString();

            // The change event fires only when the value differs from the previous call;
            // DataUpdated fires on every call.
            if (Value != oldValue) { ChangeValueInvoke(oldValue, Value); };
            oldValue = Value;
            DataUpdatedInvoke(this);
        }

        /// <summary>
        /// Discrete values arrive through SetValue, so this byte-buffer path leaves the coil
        /// unchanged.
        /// </summary>
        public override void BuildStatus(byte[] bytes, int startbytefromrequest)
        {
        }

        public override object Clone()
        {

            // The clone copies only the address and Name; SymbolName and the run settings stay at
            // their defaults.
            var res = new MbCoil() { address = this.Address, Name = this.Name };

            return res;
        }
    }
}
