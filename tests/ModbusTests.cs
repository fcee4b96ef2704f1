/*
 * Tests the Modbus TCP driver against the local ModbusServer: polling and status text,
 * reconnection after an exception reply, XML round trips, the add, copy, paste and delete
 * commands, request building and the registers array dialog. DriverXml gives the saved driver that
 * most tests load. DeviceValue maps a signal's area to the server's function code, so expected
 * values come from ModbusServer.Value rather than from the driver. Events are counted through
 * closures, and Wait.For polls for conditions set by the driver's own threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using COMMON;
using ModbusTcpClient;
using ModbusTcpClient.Forms;
using ModbusTcpClient.Utilites;
using Xunit;

namespace Tests
{
    public class ModbusTests
    {
        /// <summary>
        /// A saved Modbus driver: one device at 127.0.0.1 with signals of all four kinds, some at
        /// adjacent addresses, and a second device with no signals.
        /// </summary>
        public static XmlElement DriverXml(int port, int extraAddress = -1)
        {
            // An extra holding register at extraAddress. Above 99, the server answers every read
            // of it with exception 2.
            string extra = extraAddress < 0 ? "" : "<HoldingRegister SymbolName='Far' MbAddress='" + extraAddress + "' Format='0' Factor='1' Offset='0'/>";
            XmlDocument doc = new XmlDocument();
            // Both devices use the same port. Spare has no groups, so it reads nothing but is
            // still expected to become available.
            doc.LoadXml("<Driver Protocol='MODBUS TCP'><Device Name='PLC' Type='Modbus tcp' IP='127.0.0.1' Port='" + port + "'>" +
                "<Group Name='Bits'><Coil SymbolName='C3' MbAddress='3'/><Coil SymbolName='C4' MbAddress='4'/>" +
                "<DiscreteInput SymbolName='DI1' MbAddress='1'/><DiscreteInput SymbolName='DI2' MbAddress='2'/></Group>" +
                "<Group Name='Words'><InputRegister SymbolName='IR5' MbAddress='5' Format='0' Factor='1' Offset='0'/>" +
                "<InputRegister SymbolName='IR6' MbAddress='6' Format='0' Factor='1' Offset='0'/>" +
                "<HoldingRegister SymbolName='HR10' MbAddress='10' Format='0.0' Factor='1' Offset='0'/>" +
                "<HoldingRegister SymbolName='HR12' MbAddress='12' Format='0' Factor='1' Offset='0'/>" + extra + "</Group>" +
                "</Device><Device Name='Spare' Type='Modbus tcp' IP='127.0.0.1' Port='" + port + "'/></Driver>");
            return doc.DocumentElement;
        }

        /// <summary>
        /// What the device holds at the signal's address.
        /// </summary>
        public static int DeviceValue(SignalBase signal)
        {
            IModbusRegister register = (IModbusRegister)signal;
            // Arrea indexes the function codes 1, 2, 4, 3, so Value computes what the server
            // returns for that area and address. For example, HR10 maps to function 3 and 2010,
            // matching the 2010.0 status checked below.
            return ModbusServer.Value(new[] { 1, 2, 4, 3 }[(int)register.Arrea], register.Address);
        }

        [Fact]
        public void StartedDriverPollsEverySignalUntilStopped()
        {
            using (ModbusServer server = new ModbusServer())
            {
                Mb_Driver driver = new Mb_Driver(DriverXml(server.Port)) { Delay = 20 };
                Mb_Device device = (Mb_Device)driver.Devices[0], spare = (Mb_Device)driver.Devices[1];
                // The third device comes from the add command and is then given a host under
                // .invalid. That name never resolves, so its connection must fail.
                driver.AddDeviceCMD.Execute(null);
                Mb_Device mistyped = (Mb_Device)driver.Devices[2];
                mistyped.IP = "plc-7.invalid";
                int connections = 0, firstScans = 0, updates = 0;
                device.GotConnection += () => connections++;
                device.FirstScan += () => firstScans++;
                device.DataUpdated += () => updates++;

                driver.Start();
                // Waits until the first device has updated more than twice, Spare is available and
                // the unreachable device is not.
                Assert.True(Wait.For(() => updates > 2 && spare.IsAvailable == true && mistyped.IsAvailable == false));
                Assert.False(mistyped.Ping());
                // One connection and one first scan over several updates: the device stays
                // connected between polls and raises FirstScan once.
                Assert.Equal(1, connections);
                Assert.Equal(1, firstScans);
                Assert.Equal(8, device.Signals.Count);
                foreach (SignalBase signal in device.Signals)
                {
                    Assert.Equal(DeviceValue(signal), Convert.ToInt32(signal.Status));
                }
                // StatusText follows each signal's Format. HR10 has 0.0 and shows 2010.0, the
                // other registers show whole numbers, and bits show True or False.
                Assert.Equal(new[] { "True", "False", "True", "False", "1005", "1006", "2010.0", "2012" },
                    device.Signals.Select(s => s.StatusText));

                driver.Stop();
                // The failing device's thread must end within two seconds of Stop.
                Assert.True(((DeviceBase)mistyped).ProccesStream.Join(2000));
                // After a pause for any poll in progress, the update count must stay the same,
                // showing that polling has stopped.
                Thread.Sleep(200);
                int stopped = updates;
                Thread.Sleep(300);
                Assert.Equal(stopped, updates);
            }
        }

        [Fact]
        public void ExceptionReplyMakesTheDeviceReconnect()
        {
            using (ModbusServer server = new ModbusServer())
            {
                // Address 150 lies past the server's 100 addresses, so each poll of that register
                // gets exception 2. The test expects the device to drop the connection and then
                // connect again, at least twice in all.
                Mb_Driver driver = new Mb_Driver(DriverXml(server.Port, 150)) { Delay = 20 };
                Mb_Device device = (Mb_Device)driver.Devices[0];
                int connections = 0, losses = 0;
                device.GotConnection += () => connections++;
                device.LostConnection += () => losses++;

                driver.Start();
                Assert.True(Wait.For(() => losses >= 1 && connections >= 2));
                driver.Stop();
            }
        }

        [Fact]
        public void SavedDriverReadsBackAsTheSameTree()
        {
            Mb_Driver driver = new Mb_Driver(DriverXml(50200));
            string saved = driver.ToXMLNode(new XmlDocument()).OuterXml;
            // Built from a second save of the original, then saved again; it must give the
            // original's text, port 50200 included.
            Mb_Driver loaded = new Mb_Driver(driver.ToXMLNode(new XmlDocument()));

            Assert.Equal(saved, loaded.ToXMLNode(new XmlDocument()).OuterXml);
            Assert.Equal(50200, ((Mb_Device)loaded.Devices[0]).Port);
            Assert.Equal(2, loaded.Devices.Count);
            Assert.Equal(new[] { "Bits", "Words" }, loaded.Devices[0].Groups.Select(g => g.Name));
            Assert.Equal(8, loaded.Signals.Count);
        }

        [Fact]
        public void AddCommandsGiveTheNextFreeDefaultNames()
        {
            Mb_Driver driver = new Mb_Driver();
            driver.AddDeviceCMD.Execute(null);
            driver.AddDeviceCMD.Execute(null);
            // Removing MbDevice1 frees its name, so the next add takes it again and goes at the
            // end. Names get the lowest free number, not the count.
            driver.Devices[0].RemoveNode();
            driver.AddDeviceCMD.Execute(null);
            Assert.Equal(new[] { "MbDevice2", "MbDevice1" }, driver.Devices.Select(d => d.Name));

            Mb_Device device = (Mb_Device)driver.Devices[0];
            device.AddGroupCMD.Execute(null);
            device.AddGroupCMD.Execute(null);
            Assert.Equal(new[] { "Group1", "Group2" }, device.Groups.Select(g => g.Name));

            Mb_Group group = (Mb_Group)device.Groups[1];
            group.CreateCoilCMD.Execute(null);
            group.CreateInputCMD.Execute(null);
            group.CreateInputRegisterCMD.Execute(null);
            group.CreateHoldingRegisterCMD.Execute(null);
            // Tag numbers run across all signal kinds within the group, one per new signal.
            Assert.Equal(new[] { "Tag1", "Tag2", "Tag3", "Tag4" }, group.Signals.Select(s => s.SymbolName));
            Assert.Equal(new[] { typeof(MbCoil), typeof(MbDiscreteInput), typeof(MbInputRegister), typeof(MbHoldingRegister) },
                group.Signals.Select(s => s.GetType()));
            // A new signal's device field refers to the device that holds its group.
            Assert.Same(device, group.Signals[0].device);
        }

        [Fact]
        public void CopiedDeviceAndGroupPasteAsTheSameAndThePastedGroupDeletes()
        {
            Mb_Driver driver = new Mb_Driver(DriverXml(502));
            Mb_Device device = (Mb_Device)driver.Devices[0];
            // Copy, then paste on the driver, appends a third device that saves to the same XML
            // and has the driver as its parent.
            device.CopyCmd.Execute(null);
            driver.PasteCmd.Execute(null);
            Assert.Equal(3, driver.Devices.Count);
            Assert.Same(driver, driver.Devices[2].Parent);
            Assert.Equal(device.ToXMLNode(new XmlDocument()).OuterXml, driver.Devices[2].ToXMLNode(new XmlDocument()).OuterXml);

            // The text GroupBase.CopyCmd puts on the clipboard.
            GroupBase group = device.Groups[1];
            // XElement.ToString gives indented text, so pasting must accept formatted XML.
            Clipboard.SetText(XElement.Parse(group.ToXMLNode(new XmlDocument()).OuterXml).ToString());
            device.PasteCmd.Execute(null);
            Mb_Group pasted = (Mb_Group)device.Groups[2];
            Assert.Equal(group.ToXMLNode(new XmlDocument()).OuterXml, pasted.ToXMLNode(new XmlDocument()).OuterXml);

            // Deleting the pasted group leaves the two original groups in place.
            pasted.DeleteCMD.Execute(null);
            Assert.Equal(new[] { "Bits", "Words" }, device.Groups.Select(g => g.Name));

            // Plain text on the clipboard pastes nothing.
            Clipboard.SetText("not a device");
            // Neither paste adds anything for this text: the counts stay at 3 devices and 2
            // groups.
            driver.PasteCmd.Execute(null);
            device.PasteCmd.Execute(null);
            Assert.Equal(3, driver.Devices.Count);
            Assert.Equal(2, device.Groups.Count);
        }

        [Fact]
        public void EachSignalIsReadAtItsOwnAddressAndRequestsSkipLowerAddresses()
        {
            // For a single signal of any kind, the end address equals the start address, 10 here.
            Assert.Equal(new[] { 10, 10, 10, 10 }, new[] { new MbCoil { Address = 10 }.GetEndAddress(), new MbDiscreteInput { Address = 10 }.GetEndAddress(),
                new MbInputRegister { Address = 10 }.GetEndAddress(), new MbHoldingRegister { Address = 10 }.GetEndAddress() });

            MbHoldingRegister high = new MbHoldingRegister { Address = 200 }, low = new MbHoldingRegister { Address = 0 };
            List<IModbusRegister> left = new List<IModbusRegister> { high, low };
            // The request starts at the first signal in left, high at 200, and takes it out of the
            // list. low, at 0 below that start, is left for a later request, and Count 1 covers
            // the single register.
            mbSingleRequest request = new mbSingleRequest(left, null);
            Assert.Equal(new[] { high }, request.Signals);
            Assert.Equal(1u, request.Count);
            Assert.Equal(new[] { low }, left);
        }

        [Fact]
        public void RegistersArrayDialogAddsTheSignalsAskedFor()
        {
            Mb_Group group = new Mb_Group("Array");
            // One coil exists first, so the array's tags continue from Tag2.
            group.CreateCoilCMD.Execute(null);

            // Execute returns with the dialog open. The helper finds that form, sets its kind,
            // start and count controls found by name, and hands it back for a button press.
            Func<string, decimal, decimal, FormAddMbRegistersArray> open = (kind, start, count) =>
            {
                group.AddRegistersArrayCMD.Execute(null);
                FormAddMbRegistersArray form = Application.OpenForms.OfType<FormAddMbRegistersArray>().Single();
                ((ComboBox)form.Controls.Find("kind", true)[0]).SelectedItem = kind;
                ((NumericUpDown)form.Controls.Find("start", true)[0]).Value = start;
                ((NumericUpDown)form.Controls.Find("count", true)[0]).Value = count;
                return form;
            };
            ((Button)open("Input register", 40, 3).AcceptButton).PerformClick();
            ((Button)open("Coil", 7, 5).CancelButton).PerformClick();
            ((Button)open("Coil", 7, 0).AcceptButton).PerformClick();

            // Accepting start 40 with count 3 adds input registers at 40, 41 and 42. Cancelling,
            // and accepting with count 0, add nothing, and all three dialogs end up closed.
            Assert.Empty(Application.OpenForms.OfType<FormAddMbRegistersArray>());
            Assert.Equal(new[] { "Tag1", "Tag2", "Tag3", "Tag4" }, group.Signals.Select(s => s.SymbolName));
            Assert.All(group.Signals.Skip(1), s => Assert.IsType<MbInputRegister>(s));
            Assert.Equal(new ushort[] { 40, 41, 42 }, group.Signals.Skip(1).Select(s => ((MbInputRegister)s).Address));
        }
    }
}
