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
    /// Класс для переменной Input discrete
    /// </summary>
    public class MbDiscreteInput : DigitalSignalBase, IModbusRegister
    {

        /// <summary>
        /// Both constructors set this to DISCRETE_INPUT.
        /// </summary>
        public mbMemoryArea Arrea { get; set; }

        ushort address = 0;

        public ushort Address
        {
            get { return address; }
            set { address = value; this.OnPropertyChanged("Address"); }
        }

        public MbDiscreteInput()
        {
            // Lenght counts addresses, so the register count from GetEcvivalentRegistersCount
            // is 1.
            Lenght = 1; //Всегда одно слово
            SignalType = SignalTypes.BOOL;
            Arrea = mbMemoryArea.DISCRETE_INPUT;
        }

        /// <summary>
        /// Конструктор считывает описание переменной из XML-описания
        /// </summary>
        /// <param name="node"></param>
        public MbDiscreteInput(XmlNode node)
        {
            Arrea = mbMemoryArea.DISCRETE_INPUT;
            SignalType = SignalTypes.BOOL;
            Lenght = 1; //Всегда одно слово
            DefaultName = "Tag";
            SymbolName = XmlConverters.XmlNodeToString(node, "SymbolName"); //Имя тега
            // An int outside 0..65535 wraps when cast to ushort.
            Address = (ushort)XmlConverters.XmlNodeToInt(node, "MbAddress"); //Адрес в памяти устройства

        }

        /// <summary>
        /// Вычисляем последний Modbus-адрес регистра
        /// </summary>
        /// <returns></returns>
        public int GetEndAddress()
        {
            int count = GetEcvivalentRegistersCount();
            // With a count of 1 this gives Address, for example 10 for Address 10.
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
            XmlElement xNode = xdoc.CreateElement("DiscreteInput");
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
            // Requires CreateChannel to have been called, since that is where channelWriter is
            // assigned.
            channelWriter.WriteData(Value);
        }

        public void SetValue(object objValue)
        {

            // Any nonzero number converts to true.
            this.Value = Convert.ToBoolean(objValue);
            this.Status = Value;
            this.StatusText = Status.ToString();

            // The change event fires only on a transition; DataUpdated fires on every update.
            if (Value != oldValue) { ChangeValueInvoke(oldValue, Value); };
            oldValue = Value;
            DataUpdatedInvoke(this);
        }

        /// <summary>
        /// Discrete inputs are updated through SetValue, so a byte buffer is ignored.
        /// </summary>
        public override void BuildStatus(byte[] bytes, int startbytefromrequest)
        {
        }
    }
}
