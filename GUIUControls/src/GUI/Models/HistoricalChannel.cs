/*
 * Turns one channel of an opened archive file into data for the trends: its name, the file's start
 * time, the spacing between samples and an array of float samples.
 */
using System;
using System.Linq;
using PDA;

namespace GUI.Models
{
    /// <summary>
    /// A channel of an archive file read back by FileReader; a digital channel's samples become
    /// 0 and 1.
    /// </summary>
    public class HistoricalChannel
    {
        public string Name { get; private set; }
        public float[] Points { get; private set; }
        public TimeSpan TimeBase { get; private set; }
        public DateTime StartTime { get; private set; }

        public HistoricalChannel(ChannelReader channel, FileReader file)
        {
            float delta_time = 0;
            object channel_data = null;
            channel.Read(ref delta_time, ref channel_data);

            Name = channel.Name;
            StartTime = file.StartTime;
            // delta_time is in seconds per sample, so 0.1 becomes 1,000,000 ticks, or 100 ms.
            TimeBase = new TimeSpan((long)Math.Round(delta_time * TimeSpan.TicksPerSecond));
            bool[] bits = channel_data as bool[];
            // Boolean samples map true to 1 and false to 0; other data is cast straight to
            // float[].
            Points = bits != null ? bits.Select(b => b ? 1f : 0f).ToArray() : (float[])channel_data;
        }
    }
}
