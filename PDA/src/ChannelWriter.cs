using System.IO;

namespace PDA
{
    /// <summary>
    /// One channel of an archive file. Samples are kept in memory until FileCreator.Close writes
    /// the file: 4-byte floats for an analog channel, one byte (0 or 1) for a digital one.
    /// </summary>
    public class ChannelWriter
    {
        internal readonly string Name;
        internal readonly int ModuleNr;
        internal readonly int ChannelNr;
        internal readonly float TimeBase;
        internal readonly bool IsDigital;
        internal readonly MemoryStream Data = new MemoryStream();
        readonly BinaryWriter writer;
        readonly object sync;

        internal ChannelWriter(object sync, int moduleNr, int channelNr, string name, float timebase, bool isDigital)
        {
            this.sync = sync;
            ModuleNr = moduleNr;
            ChannelNr = channelNr;
            Name = name;
            TimeBase = timebase;
            IsDigital = isDigital;
            writer = new BinaryWriter(Data);
        }

        internal int SampleSize
        {
            get { return IsDigital ? 1 : 4; }
        }

        public void WriteData(double value)
        {
            WriteData((float)value);
        }

        public void WriteData(bool value)
        {
            WriteData(value ? 1f : 0f);
        }

        /// <summary>
        /// Appends one sample; a digital channel stores any nonzero value as 1.
        /// </summary>
        public void WriteData(float value)
        {
            lock (sync)
            {
                if (IsDigital)
                {
                    Data.WriteByte((byte)(value != 0 ? 1 : 0));
                }
                else
                {
                    writer.Write(value);
                }
            }
        }
    }
}
