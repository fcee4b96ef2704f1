/*
 * Manages the Modbus TCP devices. It builds them from a driver XML node, writes them back under a
 * Driver element, and starts one background polling thread per device. Start sets the driver's
 * IsRun flag, which each device loop checks on every pass. Stop clears that flag and each device's
 * own flag, so the loops end and a later Start can launch fresh threads. UI commands add devices
 * with generated names, paste a device from clipboard XML and save the configuration to a file
 * picked in a dialog.
 */
using System;
using System.Xml;
using COMMON;
using COMMON.Utilites;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Input;
using System.Windows.Forms;
using System.Xml.Linq;

namespace ModbusTcpClient
{
    public class Mb_Driver : DriverBase
    {
#region Constructors

        /// <summary>
        /// Конструктор создает драйвер поумолчанию, без устройств
        /// </summary>
        public Mb_Driver()
        {
            Name = "Modbus TCP";
            Devices = new ObservableCollection<DeviceBase>();
        }

        /// <summary>
        /// Конструктора создания драйвера - по XML-описанию
        /// </summary>
        /// <param name="xmlNode"></param>
        public Mb_Driver(XmlNode xmlNode)
        {
            Name = "Modbus TCP"; //Фиксированное значение
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                // Every child node becomes a device, and the device constructor reads Name, IP and
                // Port and builds its groups from the node's own children.
                Mb_Device device = new Mb_Device(this, node);
                AddDevice(device);
            }
        }
#endregion

#region Methods

        public void AddDevice(DeviceBase device)
        {
            // Parent must be set, because a device's loop reads Parent.IsRun and Parent.Delay
            // while polling.
            device.Parent = this;
            Devices.Add(device);
        }

        public override XmlElement ToXMLNode(XmlDocument xdoc)
        {
            XmlElement xNode = xdoc.CreateElement("Driver");
            // Protocol is only written; the XML constructor reads the child Device nodes and not
            // this attribute.
            AppUtilites.AddXMLAtribut(xNode, "Protocol", "MODBUS TCP");

            foreach (DeviceBase device in Devices)
            {
                var deviceNode = device.ToXMLNode(xdoc);
                xNode.AppendChild(deviceNode);
            }

            return xNode;
        }

        #region Реализуем функцию потока
        public override void Start()
        {
            // Set before the threads start: each device polls only while its driver runs.
            IsRun = true;
            foreach (var device in Devices)
            {
                // Devices already flagged as running are skipped, so calling Start twice does not
                // give one device a second polling thread.
                if (!device.IsRun)
                {
                    device.ProccesStream = new Thread(device.loop);
                    // Background threads do not keep the process alive when the application exits.
                    device.ProccesStream.IsBackground = true;
                    device.ProccesStream.Start();
                    device.IsRun = true;
                }
            }
        }

        public override void Stop()
        {
            // Clearing the driver flag makes each device loop leave after its current pass and
            // close its connection.
            IsRun = false;
            foreach (var device in Devices)
            { device.IsRun = false; }
        }
#endregion

        /// <summary>
        /// Сохраняем конфигурацию опроса в XML-файл
        /// </summary>
        /// <param name="path"></param>
        /// <returns>false when the save failed</returns>
        public bool SaveAs(string path)
        {
            try
            {
                XmlDocument xdoc = new XmlDocument();
                // The document root is the Driver element, with one child per device, each
                // carrying its groups.
                XmlElement xNode = this.ToXMLNode(xdoc);
                xdoc.AppendChild(xNode);
                xdoc.Save(path);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from building or saving the document is shown to the user and
                // reported to the caller as false.
                MessageBox.Show(ex.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// создает Dialog - Сохраняем конфигурацию
        /// </summary>
        public void SaveAs()
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "xml files (*.xml)|*.xml|All files (*.*)|*.*";
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                // The success message is shown only when the save did not fail.
                if (SaveAs(sfd.FileName))
                    MessageBox.Show("Проект успешно сохранен!", "Уведомление", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Создать имя для нового устройства
        /// </summary>
        /// <returns></returns>
        string CreateDeviceDefaultName()
        {

            // Tries MbDevice1 up to MbDevice999 and returns the first unused name; with MbDevice1
            // and MbDevice3 present the result is MbDevice2, and an empty string comes back when
            // all are taken.
            for (int i = 1; i < 1000; i++)
            {
                string defName = String.Format("MbDevice{0}", i);
                bool exists = false;

                foreach (DeviceBase d in Devices) { if (d.Name == defName) { exists = true; break; } };
                if (!exists) return defName;
            }

            return string.Empty;
        }

        private DeviceBase CreateMbDeviceFromClipboard(XElement xElement)
        {
            if (xElement.Name == "Device")
            {
                var typeAtr = xElement.Attribute("Type").Value;

                // ToUpper makes the check case-insensitive, so the "Modbus tcp" type written by
                // the device's ToXMLNode is accepted.
                if (typeAtr.ToUpper() != "MODBUS TCP")
                {
                    return null;
                }

                // This constructor reads Name, IP, Port and the groups from the element; Parent is
                // assigned afterwards by AddDevice.
                var device = new Mb_Device(xElement);
                return device;
            }
            else return null;
        }
#endregion

#region Команды 

        /// <summary>
        /// Добавить устройство
        /// </summary>
        public ICommand AddDeviceCMD
        {
            get
            {
                // Each read of the property builds a new command whose can-execute check always
                // returns true.
                return new DelegateCommand(
                (object obj) => {

                    Mb_Device device = new Mb_Device();
                    // The generated name avoids clashing with existing device names.
                    device.Name = CreateDeviceDefaultName();
                    AddDevice(device);
                },
                (object obj) => true
                );
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return new DelegateCommand(
                (object obj) => { RemoveNode(); },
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

                    // Elements that are not Device elements, or that have another Type, give null,
                    // and nothing is added.
                    DeviceBase device = CreateMbDeviceFromClipboard(xel);
                    if (device != null) AddDevice(device);

                },

                (object obj) => true
                );
            }
        }
        #endregion


    }


}
