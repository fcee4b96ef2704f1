/*
 * Checks the PDA archive files and the logging that writes them. A file written through
 * FileCreator and its ChannelWriters is read back with FileReader, and its channels are then
 * wrapped as HistoricalChannel, the form the archive list uses. TagLogging settings are sent
 * through XML and back. An ArchiveManager fed by a Modbus driver's signals must write one file.
 * Each test works in a file or directory under the temp path named by a new Guid, so runs do not
 * collide, and deletes it at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using GUI.Models;
using ModbusTcpClient;
using PDA;
using Xunit;

namespace Tests
{
    public class ArchiveTests
    {
        [Fact]
        public void WrittenChannelsReadBackWithNamesSpacingStartAndValues()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pda");
            // Taken before the file is created, so the recorded start time can be checked to fall
            // between this moment and the read.
            DateTime before = DateTime.Now;
            FileCreator creator = new FileCreator(file);
            ChannelWriter analog = creator.CreateAnalogChannel(0, 0, "Pressure", 0.1f);
            ChannelWriter digital = creator.CreateDigitalChannel(0, 1, "Pump", 0.5f);
            // The analog channel takes both double and float samples, and all come back as floats.
            // 1.5, -2.25 and 3.0 are exact in float, so the equality below holds.
            analog.WriteData(1.5);
            analog.WriteData(-2.25f);
            analog.WriteData(3.0);
            digital.WriteData(true);
            digital.WriteData(false);
            digital.WriteData(true);
            digital.WriteData(true);
            creator.Close();

            FileReader reader = new FileReader(file);
            ChannelReader[] channels;
            // Another reader that lets others only read does not keep this one out.
            using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                channels = reader.Open();

            Assert.InRange(reader.StartTime, before, DateTime.Now);
            Assert.Equal(2, channels.Length);
            Assert.IsType<AnalogChannelReader>(channels[0]);
            Assert.Equal("Pressure", channels[0].Name);
            Assert.Equal("Pump", channels[1].Name);

            float delta = 0;
            object data = null;
            // Read fills both ref arguments: the channel's spacing and an array of its samples.
            // The array is float[] for an analog channel and bool[] for a digital one.
            channels[0].Read(ref delta, ref data);
            Assert.Equal(0.1f, delta);
            Assert.Equal(new[] { 1.5f, -2.25f, 3.0f }, (float[])data);
            channels[1].Read(ref delta, ref data);
            Assert.Equal(0.5f, delta);
            Assert.Equal(new[] { true, false, true, true }, (bool[])data);

            // What the archive list of the program shows and draws.
            HistoricalChannel[] historical = channels.Select(c => new HistoricalChannel(c, reader)).ToArray();
            Assert.Equal(new[] { "Pressure", "Pump" }, historical.Select(h => h.Name));
            // The 0.5 spacing given to the digital channel shows up as 500 ms, so spacing is
            // counted in seconds.
            Assert.Equal(TimeSpan.FromMilliseconds(500), historical[1].TimeBase);
            Assert.Equal(reader.StartTime, historical[1].StartTime);
            // Digital samples come back as 1 and 0 points, so they can be drawn like analog ones.
            Assert.Equal(new[] { 1f, 0f, 1f, 1f }, historical[1].Points);
            Assert.Equal(new[] { 1.5f, -2.25f, 3.0f }, historical[0].Points);
            File.Delete(file);
        }

        [Fact]
        public void TagLoggingSettingsRoundTripAndMissingAttributesFallBack()
        {
            ArchiveManager saved = new ArchiveManager { Directory = "/tmp/archives", TimeBase = 0.5f, IsEnable = true };
            XmlDocument doc = new XmlDocument();
            ArchiveManager loaded = new ArchiveManager();
            // Saved to XML and loaded into a fresh manager, so every property must come back from
            // the element alone.
            loaded.LoadFromXML(saved.ToXMLNode(doc));
            Assert.Equal("/tmp/archives", loaded.Directory);
            Assert.Equal(0.5f, loaded.TimeBase);
            Assert.True(loaded.IsEnable);

            // Only Enable is set, and its text is not a boolean. The test expects the values
            // loaded before to be replaced by fallbacks: an empty Directory, IsEnable false and a
            // NaN TimeBase.
            XmlElement partial = doc.CreateElement("TagLogging");
            partial.SetAttribute("Enable", "yes");
            loaded.LoadFromXML(partial);
            Assert.Equal(string.Empty, loaded.Directory);
            Assert.False(loaded.IsEnable);
            Assert.True(float.IsNaN(loaded.TimeBase));
        }

        [Fact]
        public void LoggingWritesOneSampleEachTimeBaseEvenWhenItIsLong()
        {
            string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Mb_Driver driver = new Mb_Driver(ModbusTests.DriverXml(502));
            // A spacing of 300 s is far longer than the 300 ms run. Each channel must still hold
            // exactly one sample, so a sample is written before the first full spacing passes.
            ArchiveManager manager = new ArchiveManager(driver.Signals) { Directory = directory, TimeBase = 300, IsEnable = true };
            manager.Start();
            Thread.Sleep(300);
            manager.Stop();
            manager.Close();

            ChannelReader[] channels = new FileReader(Directory.GetFiles(directory, "*.pda").Single()).Open();
            // One channel per signal of the test driver, which has eight.
            Assert.Equal(8, channels.Length);
            Assert.All(channels, channel =>
            {
                float delta = 0;
                object data = null;
                channel.Read(ref delta, ref data);
                Assert.Single((Array)data);
            });
            Directory.Delete(directory, true);
        }
    }
}
