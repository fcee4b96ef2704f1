using System;

namespace PDA
{
    /// <summary>
    /// One channel of an archive file that FileReader opened, read from its header block.
    /// </summary>
    public abstract class ChannelReader
    {
        protected readonly byte[] fileContent;
        protected readonly float timebase;
        protected readonly int samples;
        protected readonly int offset;

        public string Name { get; private set; }

        protected ChannelReader(string channelHeader, byte[] fileContent, FileReader reader)
        {
            PropertyList properties = new PropertyList(channelHeader);
            this.fileContent = fileContent;
            Name = properties.GetProperty("name").Value;
            timebase = properties.GetProperty("timebase").ToFloat;
            samples = properties.GetProperty("samples").ToInt;
            offset = properties.GetProperty("offset").ToInt;
        }

        /// <summary>
        /// Gives the spacing of the samples in seconds and the samples in the order written.
        /// </summary>
        public abstract void Read(ref float delta_time, ref object channel_data);
    }

    public class AnalogChannelReader : ChannelReader
    {
        public AnalogChannelReader(string channelHeader, byte[] fileContent, FileReader reader)
            : base(channelHeader, fileContent, reader) { }

        /// <summary>
        /// channel_data becomes a float[].
        /// </summary>
        public override void Read(ref float delta_time, ref object channel_data)
        {
            float[] values = new float[samples];
            Buffer.BlockCopy(fileContent, offset, values, 0, samples * 4);
            delta_time = timebase;
            channel_data = values;
        }
    }

    public class DigitalChannelReader : ChannelReader
    {
        public DigitalChannelReader(string channelHeader, byte[] fileContent, FileReader reader)
            : base(channelHeader, fileContent, reader) { }

        /// <summary>
        /// channel_data becomes a bool[].
        /// </summary>
        public override void Read(ref float delta_time, ref object channel_data)
        {
            bool[] values = new bool[samples];
            for (int i = 0; i < samples; i++)
            {
                values[i] = fileContent[offset + i] != 0;
            }
            delta_time = timebase;
            channel_data = values;
        }
    }
}
