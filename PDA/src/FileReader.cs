/*
 * Opens a recorded file and turns it into channel readers. Open reads the whole file into bytes
 * and decodes it as ASCII. The text up to the "endASCII:" marker is kept as the header. Every
 * "beginchannel:"…"endchannel:" block is then cut out of it, and the remainder is parsed for
 * starttime and clk. Each block becomes a digital or analog reader that receives the full byte
 * content and this FileReader, so StartTime and clk are set before any reader is built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PDA
{
    public class FileReader
    {

        string version;
        internal string Version
        {
            get { return version; }
            private set { version = value; }
        }

        public DateTime StartTime
        {
            get; set;
        }

		/// <summary>
		/// Taken from the common header's "clk" property during Open.
		/// </summary>
		float _clk;
		internal float clk {
			get { return _clk; }
			set { _clk = value; }
		}

        internal int Frames
        {
            get; set;
        }


        /// <summary>
        /// Путь к файлу
        /// </summary>
        internal string filename
        {
            get; set;
        }

        public FileReader(string filename)
        {
            this.filename = filename;
        }

        /// <summary>
        /// Считывание файла в массив байтов
        /// </summary>
        /// <returns></returns>
        internal byte[] ReadFile()
        {
            // The whole file is loaded into memory and opened read-only.
            FileStream fstream = new FileStream(filename, FileMode.Open, FileAccess.Read);
            byte[] buffer = new byte[fstream.Length];
            fstream.Read(buffer, 0, buffer.Length);
            fstream.Close();

            return buffer;
        }




        private string GetASCIIPart(string str)
        {
            // Adding 9, the length of "endASCII:", keeps the marker: a marker at index 100 gives
            // the first 109 characters.
            int idx = str.IndexOf("endASCII:") + 9;// индекс конца маркера endASCII:
            string str1 = str.Substring(0, idx);
            return str1;
        }
		
		private string CutChannelHeader(ref string strCommon)
        {
            int indexBegin = strCommon.IndexOf("beginchannel:");
            // Adding 11, the length of "endchannel:", makes the cut include the closing marker:
            // with begin at 20 and end marker at 80, length is 71.
            int indexEnd = strCommon.IndexOf("endchannel:") + 11;

            if (indexBegin < 0 || indexEnd < 0)
                return null;

            int length = indexEnd - indexBegin;

            string headerChannel = strCommon.Substring(indexBegin, length);
            // Removing the block shrinks strCommon, so the next search finds the following block,
            // and at the end only the common properties remain.
            strCommon = strCommon.Remove(indexBegin, length);

            return headerChannel;
        }


		
		/// <summary>
		/// Разделяем части заголовка канала и общую часть.
		/// </summary>
		/// <param name="strCommon"></param>
		/// <returns></returns>
        private string[] GetChannelsHeaders(ref string strCommon)
        {
            List<string> headers = new List<string>();

            string header = null;
            // Repeats until no "beginchannel:" is left, collecting the blocks in file order.
            do
            {
                header = CutChannelHeader(ref strCommon);
                if (header != null)
                {
                    headers.Add(header);
                }
            }
            while (header != null);

            // Sets StartTime and clk from what remains once every channel block is cut out.
            PropertyList propCommon = new PropertyList(strCommon);
            ///Установка времени начала записи
            StartTime = propCommon.GetProperty("starttime").ToDateTime;
            clk = propCommon.GetProperty("clk").ToFloat;

            return headers.ToArray();
        }



        ChannelReader[] GetChannels(string[] channelsheaders, byte[] filecontent)
        {
            List<ChannelReader> channels = new List<ChannelReader>();

            foreach (string channelstr in channelsheaders)
            {
                // A block counts as digital if its text contains "digchannel:"; any other block is
                // read as analog.
                if (channelstr.Contains("digchannel:"))
                {
                    DigitalChannelReader digreader = new DigitalChannelReader(channelstr, filecontent, this);
                    channels.Add(digreader);
                }
                else
                {
                    AnalogChannelReader analreader = new AnalogChannelReader(channelstr, filecontent, this);
                    channels.Add(analreader);
                }
            }
            return channels.ToArray();
        }





        /// <summary>
        /// Открытие файла
        /// </summary>
        /// <returns>
        /// Возвращается массив каналов
        /// </returns>
        public ChannelReader[] Open()
        {
            byte[] filecontent = ReadFile();
            // ASCII decoding yields one character per byte, with bytes above 127 turned into '?',
            // and serves only to find the text header.
            string common = GetASCIIPart(Encoding.ASCII.GetString(filecontent));
            string[] headers = GetChannelsHeaders(ref common);
            ChannelReader[] channels = GetChannels(headers, filecontent);

            return channels;
        }

        
    }
}
