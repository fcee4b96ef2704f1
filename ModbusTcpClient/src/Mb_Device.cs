using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using ModbusTcpClient.Utilites;

using System.Threading;
using System.Xml;
using System.Xml.Linq;
using COMMON;
using COMMON.Utilites;
using System.Collections.ObjectModel;
using System.Windows.Input;
using NModbus;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace ModbusTcpClient
{
    public class Mb_Device : DeviceBase
    {

#region Fields

        string ip = "192.168.0.1"; //IP адрес сервера с которым будет работать устройство
        int port = 502; //IP-порт сервера с которым будет работать устройство
        ushort id = 1; // идентификатор устройства
        bool? isavailable; //Устройство доступно или нет
        TcpClient client;
        /// <summary>
        /// В этой переменной увеличивается номер пакета, который будет использован при обмене
        /// </summary>
        ushort TRANSACTION; //Счетчик исходящих пакетов 

        public Thread ProccesStream; //Поток для реализации опроса устройства
        
        public bool ReconnectRequest = false; // Запрос на переподключение
        bool _firstscan = true;

        List<mbSingleRequest> Packages = new List<mbSingleRequest>(); // Коллекция запросов за один цикл 

#endregion

#region Properties
        public string IP
        {
            get { return ip; }
            set { ip = value; this.OnPropertyChanged("IP");}
        }


        public int Port
        {
            get { return port; }
            set { port = value; this.OnPropertyChanged("Port"); }
        }


        public ushort ID
        {
            get { return id; }
            set
            {
                id = value;
            }
        }

       /// <summary>
       /// соединение с устройством
       /// </summary>
        public bool IsConnected
        {
            get
            {
                if (client != null)
                { return client.Connected; }
                else return false;
            }
        }

        /// <summary>
        /// Разрешение выполнения цикла
        /// </summary>
        public bool IsRun { get; set; }

        /// <summary>
        /// Доступность устройства
        /// </summary>
        public bool? IsAvailable
        {
            get { return isavailable; }
            set 
            {
                // GotConnection fires only when the value moves to true from false or null, and
                // LostConnection only when it moves to false from true or null, so repeated
                // assignments of the same value raise nothing.
                if (isavailable != true && value == true) { GotConnection?.Invoke(); };
                if (isavailable != false && value== false) { LostConnection?.Invoke(); };
                isavailable = value;
                this.OnPropertyChanged("IsAvailable");
            }
        }
#endregion


#region Events
        /// <summary>
        /// Сигнал вызывается после обработки данных
        /// </summary>
        public event Action DataUpdated;

        /// <summary>
        /// сигнал вызывается в первом цикле опроса
        /// </summary>
        public event Action FirstScan;

        /// <summary>
        /// Сигнал вызывается при установлении соединения
        /// </summary>
        public event Action GotConnection;

        /// <summary>
        /// Сигнал вызывается при потери соединения
        /// </summary>
        public event Action LostConnection;
#endregion



        #region Constructors
        /// <summary>
        /// Конструктор создает пустое устройство
        /// </summary>
        /// <param name="parent"></param>
        public Mb_Device(DriverBase parent)
        {
            Parent = parent;
            Groups = new ObservableCollection<GroupBase>();
        }

        /// <summary>
        /// Создание устройство по умолчанию
        /// </summary>
        public Mb_Device()
        {
            Groups = new ObservableCollection<GroupBase>();
            this.Name = "Device XXX"; //Default Device name
        }

        /// <summary>
        /// Считывает Xml-описание устройства, и создает на его основе объект устройства  
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="xmlNode"></param>
        public Mb_Device(DriverBase parent, XmlNode xmlNode)
        {
            Parent = parent;
            Groups = new ObservableCollection<GroupBase>();
            Name = XmlConverters.XmlNodeToString(xmlNode, "Name"); // Имя устройства
            IP = XmlConverters.XmlNodeToString(xmlNode, "IP"); // IP-адрес
            // A missing Port attribute yields whatever XmlNodeToInt returns for absent input, not
            // the default 502.
            Port = XmlConverters.XmlNodeToInt(xmlNode, "Port");

            // Every child node is treated as a group, including non-element nodes such as
            // comments.
            foreach (XmlNode node in xmlNode)
            {
                Mb_Group group = new Mb_Group(this, node);
                AddGroup(group);
            }
        }

        /// <summary>
        /// Создаем устройство из выделенного XElement-а (при вставке из буфера)
        /// </summary>
        /// <param name="xElement"></param>
        public Mb_Device(XElement xElement)
        {
            Groups = new ObservableCollection<GroupBase>();
            // Missing Name, IP or Port attributes throw NullReferenceException; a non-numeric Port
            // makes int.Parse throw.
            Name = xElement.Attribute("Name").Value;
            IP = xElement.Attribute("IP").Value;
            Port = int.Parse(xElement.Attribute("Port").Value);

            IEnumerable<XElement> GroupElements = xElement.Elements();
            foreach(var gel in GroupElements)
            {
                var group = new Mb_Group(gel);
                AddGroup(group);
            }
        }
#endregion

#region Methods
        public void AddGroup(GroupBase group)
        {
            group.Parent = this;
            Groups.Add(group);
        }

        /// <summary>
        /// Формирует Xml-описание устройства
        /// </summary>
        /// <param name="xdoc"></param>
        /// <returns></returns>
        public override XmlElement ToXMLNode(XmlDocument xdoc)
        {
            XmlElement xNode;
            xNode = xdoc.CreateElement("Device");
            AppUtilites.AddXMLAtribut(xNode, "Name", Name);
            AppUtilites.AddXMLAtribut(xNode, "Type", "Modbus tcp");
            AppUtilites.AddXMLAtribut(xNode, "IP", IP);
            AppUtilites.AddXMLAtribut(xNode, "Port", Port.ToString());


            foreach (GroupBase group in Groups)
            {
                var groupNode = group.ToXMLNode(xdoc);
                xNode.AppendChild(groupNode);
            }
            return xNode;
        }

       /// <summary>
       /// Разовое пингование устройства, возвращает False если устройство не доступно
       /// </summary>
       /// <returns></returns>
        public bool Ping()
        {
            Ping pingSender = new Ping();
            // Timeout of 100 ms. An address that cannot be resolved makes Send throw (PingException,
            // or SocketException under Mono); such a node is not available either.
            PingReply reply;
            try { reply = pingSender.Send(IP, 100); }
            catch (Exception e) when (e is PingException || e is SocketException) { return false; }
            finally { pingSender.Dispose(); }
            if (reply.Status == IPStatus.Success)
            {
                return true;
            }
            else return false;
        }

   /// <summary>
   /// Старт устройства
   /// </summary>
        public bool Open()
        {
                        try
            {
                // The constructor connects synchronously and throws if the connection fails; any
                // exception is reported to the caller as false.
                client = new TcpClient(this.IP, this.Port);
                var factory = new NModbus.ModbusFactory();
                MbMaster = factory.CreateMaster(client);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Close()
        {
            IsRun = false;
            // The client is closed but kept in the field, so IsConnected reads false afterwards.
            if(client!=null)client.Close();
            
        }

       internal List<byte> ReadRegisters(UInt16 FirstRegistr, UInt16 Length)
        {

            return null;
        }

        internal bool WriteRegister(ushort RegistrAddress, ushort value)
        {
            return false;
        }

        void Processing()
        {
            foreach (var request in Packages)
            {
                request.Read();
            }
        }

        void Prepare()
        {
            // Rebuilt from scratch so that repeated calls do not duplicate requests.
            Packages.Clear();

            List<IModbusRegister> allsignals = new List<IModbusRegister>();
            foreach(IModbusRegister reg in Signals)
            {
                
                // Only signals with IsRunEnable set are polled.
                if(reg.IsRunEnable) allsignals.Add(reg);
            }

            
            //Порядок чтения регистров
            allsignals = allsignals.OrderBy(o => o.Address).ToList();
            // Each mbSingleRequest removes the signals it covers from allsignals; with an empty
            // list no request is created.
            while (allsignals.Count > 0)
            {
                mbSingleRequest singleRequest = new mbSingleRequest(allsignals, this);
                Packages.Add(singleRequest);

            }
        }
        #region Потоковая ф-ия 

        internal NModbus.IModbusMaster MbMaster;

        /// <summary>
        /// Общая процедура работы устройства
        /// </summary>
        public override void loop()
        {
            Prepare();
            // The outer loop retries ping and connect while the driver runs, until polling either
            // stops normally or is told to reconnect.
            while (Parent.IsRun)
            {
                //Контроль за доступностью устройства
                if (!Ping()) { IsAvailable = false; Thread.Sleep(50); continue; }
                //Устройство доступно но порт закрыт
                if (!Open()) { IsAvailable = false; Thread.Sleep(10); continue; }
                IsAvailable = true;
                // Cleared only after a successful connect, so a request raised before that point
                // is discarded.
                ReconnectRequest = false;
                bool reconnect = false;
                while (Parent.IsRun)
                {
                    if (ReconnectRequest)
                    {
                        Close();
                        IsAvailable = false;
                        reconnect = true;
                        break;
                    }

                    IsAvailable = true;
                    Processing();
                    // _firstscan is never reset, so FirstScan fires once per device object, not
                    // once per connection.
                    if (_firstscan) { FirstScan?.Invoke(); _firstscan = false; }
                    DataUpdated?.Invoke();
                    Thread.Sleep(Parent.Delay);
                }
                // On a reconnect request, go back to ping and connect; when Parent.IsRun turns
                // false, close and let the thread end.
                if (reconnect) continue;
                Close();
                return;
            }
        }
#endregion
        #endregion

#region Name creator

        string CreateGroupDefaultName()
        {

            // Returns the first free name from Group1 to Group999, or an empty string when all are
            // taken.
            for (int i = 1; i < 1000; i++)
            {
                string defName = String.Format("Group{0}", i);
                bool exists = false;

                foreach (GroupBase gr in Groups) { if (gr.Name == defName) { exists = true; break; } };
                if (!exists) return defName;
            }

            return string.Empty;
        }
#endregion

#region Methods

        internal GroupBase CreateMbGroupFromClipboard(XElement xElement)
        {
            // Only a "Group" element is accepted; anything else returns null and nothing is
            // pasted.
            if (xElement.Name == "Group")
            {
                Mb_Group group = new Mb_Group();
                group.Name = xElement.Attribute("Name").Value;

                var taglist = xElement.Elements();
                foreach(var el in taglist)
                {
                    SignalBase tag = group.CreateMbsignalFromClipboard(el);
                    group.AddTag(tag);
                }

                return group;
            }
            else return null;
        }

#endregion

#region Команды 

        /// <summary>
        /// Добавить группу
        /// </summary>
        public ICommand AddGroupCMD
        {
            get
            {
                return new DelegateCommand(
                (object obj) => {

                    Mb_Group group = new Mb_Group();
                    group.Name = CreateGroupDefaultName();
                    group.Parent = this;
                    AddGroup(group);
                },
                (object obj) => true
                );
            }
        }

        /// <summary>
        /// Удалить устройство
        /// </summary>
        public ICommand RemoveDeviceCMD
        {
            get
            {
                return new DelegateCommand(
                (object obj) => {

                    Parent.Devices.Remove(this);
                },
                (object obj) => true
                );
            }
        }

        /// <summary>
        /// Разовая операция пинга
        /// </summary>
        public ICommand PingCMD
        {
            get
            {
                return new DelegateCommand(
                (object obj) => {

                    var s = Ping() == true ? "Устройство пингуется успешно" : "Узел не доступен";
                    MessageBox.Show(s);
                },
                (object obj) => true
                );
            }
        }

        public ICommand CopyCmd
        {
            get
            {
                return new DelegateCommand( (object obj) => {

                    XmlElement xel = ToXMLNode(new XmlDocument());
                    // Reparsing with XElement produces indented text for the clipboard.
                    string textToCopy = System.Xml.Linq.XElement.Parse(xel.OuterXml).ToString();
                    Clipboard.SetText(textToCopy);
                },

                (object obj) => true
                );
            }
        }

        public ICommand PasteCmd
        {
            get
            {
                return new DelegateCommand( (object obj) => {

                    var buff = Clipboard.GetText();
                    // Clipboard text that is not XML pastes nothing.
                    XElement xel;
                    try { xel = XElement.Parse(buff); } catch (XmlException) { return; }

                    var group = CreateMbGroupFromClipboard(xel);
                    if (group != null) AddGroup(group);
                },

                (object obj) => true
                );
            }
        }
        #endregion

    }
}
