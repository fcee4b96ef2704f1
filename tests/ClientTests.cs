/*
 * Drives Client.Client, the project object, through saving and opening project files, the add,
 * delete and close commands, and a full run against the local Modbus test server. ProjectFile
 * writes a project XML with TagLogging settings, the Modbus driver from ModbusTests.DriverXml and
 * a bare Simatic driver, so each test starts from a file on disk. After each change to the driver
 * list, AssertNodesAreDrivers checks that the tree's nodes are the driver objects themselves, in
 * the same order.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using COMMON;
using ModbusTcpClient;
using PDA;
using Simatic;
using Xunit;

namespace Tests
{
    public class ClientTests
    {
        static string TempPath(string extension)
        {
            // A new Guid per call keeps files of repeated runs apart. An empty extension gives a
            // directory path.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
        }

        /// <summary>
        /// A project file with TagLogging settings, the test Modbus driver and a Simatic driver.
        /// </summary>
        static string ProjectFile(int port, string archives)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Project");
            doc.AppendChild(root);
            XmlElement logging = doc.CreateElement("TagLogging");
            logging.SetAttribute("Directory", archives);
            // The reopened project must read this text back as exactly 0.1f.
            logging.SetAttribute("TimeBase", 0.1f.ToString());
            logging.SetAttribute("Enable", "True");
            root.AppendChild(logging);
            root.AppendChild(doc.ImportNode(ModbusTests.DriverXml(port), true));
            XmlElement simatic = doc.CreateElement("Driver");
            // Only the Protocol attribute is set, so this driver has no devices or signals, and
            // all eight project signals come from the Modbus driver.
            simatic.SetAttribute("Protocol", "UniversalSimaticDriver TCP");
            root.AppendChild(simatic);
            string file = TempPath(".iocf");
            doc.Save(file);
            return file;
        }

        static void AssertNodesAreDrivers(Client.Client project)
        {
            // Comparing as objects requires each tree node to be the very driver instance at the
            // same position.
            Assert.Equal(project.Drivers, project.Nodes.Cast<object>());
        }

        [Fact]
        public void SavedProjectOpensAsTheSameProject()
        {
            string file = ProjectFile(502, "/tmp/archives"), copy = TempPath(".iocf");
            Client.Client project = new Client.Client();
            project.Open(file);
            Assert.Equal(file, project.FileName);
            // Drivers are built from their Protocol attribute and kept in file order.
            Assert.Equal(new[] { typeof(Mb_Driver), typeof(S7_Driver) }, project.Drivers.Select(d => d.GetType()));
            Assert.Equal(8, project.Signals.Count);
            AssertNodesAreDrivers(project);

            project.Save(copy);
            Client.Client reopened = new Client.Client();
            reopened.Open(copy);
            Assert.Equal("/tmp/archives", reopened.TagLogging.Directory);
            Assert.Equal(0.1f, reopened.TagLogging.TimeBase);
            Assert.True(reopened.TagLogging.IsEnable);
            reopened.Save(file);
            // Saving, reopening and saving again must give identical text, so a save survives a
            // load unchanged.
            Assert.Equal(File.ReadAllText(copy), File.ReadAllText(file));

            // A driver of an unknown protocol fails the whole load and leaves nothing half loaded.
            XmlDocument unknown = new XmlDocument();
            unknown.Load(copy);
            // Appends a Driver element whose Protocol matches neither known driver.
            unknown.DocumentElement.AppendChild(unknown.CreateElement("Driver")).Attributes.Append(unknown.CreateAttribute("Protocol")).Value = "OPC";
            unknown.Save(copy);
            // reopened still held the copy's project before this call. The asserts after it show
            // that the failed Open clears that project rather than keeping it.
            Assert.Throws<XmlException>(() => reopened.Open(copy));
            Assert.Empty(reopened.Drivers);
            AssertNodesAreDrivers(reopened);
            Assert.Equal("", reopened.FileName);
            File.Delete(file);
            File.Delete(copy);
        }

        [Fact]
        public void ProjectCommandsKeepTheTreeInStepWithTheDrivers()
        {
            Client.Client project = new Client.Client();
            project.CreateProjectCMD.Execute(null);
            project.AddModbusTCPDriverCMD.Execute(null);
            project.AddSimaticDriverCMD.Execute(null);
            // Once a driver of a kind is added, that kind's add command turns off. It turns back
            // on after the driver is deleted, as checked below.
            Assert.False(project.AddModbusTCPDriverCMD.CanExecute(null));
            Assert.False(project.AddSimaticDriverCMD.CanExecute(null));
            AssertNodesAreDrivers(project);
            Assert.Equal(new[] { "Modbus TCP", "Simatic S7" }, project.Nodes.Cast<System.Windows.Forms.TreeNode>().Select(n => n.Text));

            DriverBase modbus = project.Drivers[0];
            // The Simatic driver is selected, yet the Modbus driver's own delete command removes
            // the Modbus driver, so delete acts on its owner, not on the selection.
            project.Drivers[1].IsSelected = true;
            modbus.DeleteCmd.Execute(null);
            Assert.IsType<S7_Driver>(project.Drivers.Single());
            Assert.True(project.AddModbusTCPDriverCMD.CanExecute(null));
            AssertNodesAreDrivers(project);

            project.CloseProjectCMD.Execute(null);
            Assert.Empty(project.Drivers);
            AssertNodesAreDrivers(project);
        }

        [Fact]
        public void StartedProjectPollsLogsAndStops()
        {
            // Archive directory path. The test expects logging to create it, since it reads a file
            // from it and deletes it afterwards.
            string archives = TempPath("");
            using (ModbusServer server = new ModbusServer())
            using (StringWriter console = new StringWriter())
            {
                Client.Client project = new Client.Client();
                project.Open(ProjectFile(server.Port, archives));
                // A short delay between polls lets values arrive well within Wait.For's five
                // seconds.
                project.Drivers[0].Delay = 20;
                project.EnableOpcUAServer = true;
                SignalBase disabled = project.Signals[2];
                // A signal with IsRunEnable off gets no archive channel. The channels must match
                // the other signals by name, in order.
                disabled.IsRunEnable = false;
                SignalBase[] logged = project.Signals.Where(s => s != disabled).ToArray();
                bool starting = false, stopping = false;
                project.ClientStarting += () => starting = true;
                project.ClientStoping += () => stopping = true;
                TextWriter stdout = Console.Out;
                // The OPC UA server reports its start and stop on the console, so Console.Out is
                // swapped for a StringWriter. The finally block restores it even when an assert
                // throws.
                Console.SetOut(console);
                try
                {
                    project.Start();
                    Assert.True(starting && project.IsRun);
                    // Waits until every logged signal shows the server's value, then lets logging
                    // run for about a second.
                    Assert.True(Wait.For(() => logged.All(s => Convert.ToInt32(s.Status) == ModbusTests.DeviceValue(s))));
                    System.Threading.Thread.Sleep(1000);
                    project.Stop();
                }
                finally
                {
                    Console.SetOut(stdout);
                }
                Assert.True(stopping && !project.IsRun);
                Assert.Contains("started at opc.tcp://localhost:4840/", console.ToString());
                Assert.Contains("stopped", console.ToString());

                FileReader reader = new FileReader(Directory.GetFiles(archives, "*.pda").Single());
                ChannelReader[] channels = reader.Open();
                Assert.Equal(logged.Select(s => s.SymbolName), channels.Select(c => c.Name));
                for (int i = 0; i < logged.Length; i++)
                {
                    float delta = 0;
                    object data = null;
                    channels[i].Read(ref delta, ref data);
                    int[] values = ((Array)data).Cast<object>().Select(Convert.ToInt32).ToArray();
                    Assert.Equal(0.1f, delta);
                    // About one second at 0.1 s spacing gives about ten samples; the range 5 to 20
                    // allows for timing.
                    Assert.InRange(values.Length, 5, 20);
                    Assert.Equal(ModbusTests.DeviceValue(logged[i]), values.Last());
                    // Samples taken before the first poll arrives hold 0. So each value is either
                    // 0 or the device value, and the last one must be the device value.
                    Assert.All(values, v => Assert.Contains(v, new[] { 0, ModbusTests.DeviceValue(logged[i]) }));
                }
            }
            Directory.Delete(archives, true);
        }
    }
}
