using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace PDA
{
    /// <summary>
    /// One archive file. Channels collect their samples until Close writes the ASCII header that
    /// FileReader parses ("starttime", "clk", one "beginchannel:" ... "endchannel:" block per
    /// channel, "endASCII:") followed by each channel's samples.
    /// </summary>
    public class FileCreator
    {
        readonly string filename;
        readonly DateTime startTime = DateTime.Now;
        readonly List<ChannelWriter> channels = new List<ChannelWriter>();

        public FileCreator(string filename)
        {
            this.filename = filename;
        }

        public ChannelWriter CreateAnalogChannel(int moduleNr, int channelNr, string name, float timebase)
        {
            return CreateChannel(moduleNr, channelNr, name, timebase, false);
        }

        public ChannelWriter CreateDigitalChannel(int moduleNr, int channelNr, string name, float timebase)
        {
            return CreateChannel(moduleNr, channelNr, name, timebase, true);
        }

        ChannelWriter CreateChannel(int moduleNr, int channelNr, string name, float timebase, bool isDigital)
        {
            var writer = new ChannelWriter(channels, moduleNr, channelNr, name, timebase, isDigital);
            lock (channels)
            {
                channels.Add(writer);
            }
            return writer;
        }

        /// <summary>
        /// Writes the whole file: the header, then the channels' samples in the order the channels
        /// were created. Each channel's "offset" is where its samples start in the file.
        /// </summary>
        public void Close()
        {
            lock (channels)
            {
                // Offsets have a fixed width, so the header's length does not depend on them.
                byte[] header = Encoding.ASCII.GetBytes(CreateHeader(0));
                header = Encoding.ASCII.GetBytes(CreateHeader(header.Length));
                using (FileStream fstream = new FileStream(filename, FileMode.Create))
                {
                    fstream.Write(header, 0, header.Length);
                    foreach (ChannelWriter channel in channels)
                    {
                        channel.Data.WriteTo(fstream);
                    }
                }
            }
        }

        string CreateHeader(long dataStart)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            float clk = 0;
            foreach (ChannelWriter channel in channels)
            {
                if (clk == 0 || channel.TimeBase < clk) clk = channel.TimeBase;
            }

            StringBuilder sb = new StringBuilder("PDA\n");
            sb.Append("starttime:").Append(startTime.ToString("o", inv)).Append('\n');
            sb.Append("clk:").Append(clk.ToString("R", inv)).Append('\n');
            long offset = dataStart;
            foreach (ChannelWriter channel in channels)
            {
                sb.Append("beginchannel:\n");
                if (channel.IsDigital) sb.Append("digchannel:\n");
                sb.Append("name:").Append(channel.Name).Append('\n');
                sb.Append("module:").Append(channel.ModuleNr).Append('\n');
                sb.Append("channel:").Append(channel.ChannelNr).Append('\n');
                sb.Append("timebase:").Append(channel.TimeBase.ToString("R", inv)).Append('\n');
                sb.Append("samples:").Append(channel.Data.Length / channel.SampleSize).Append('\n');
                sb.Append("offset:").Append(offset.ToString("D12", inv)).Append('\n');
                sb.Append("endchannel:\n");
                offset += channel.Data.Length;
            }
            sb.Append("endASCII:");
            return sb.ToString();
        }
    }
}
