/*
 * Records the values of a set of channels into hourly files on a background thread. Start launches
 * a thread that calls Update until Stop clears IsRun. Each pass reads the clock once. On the first
 * pass, or once the next hour begins, it closes the previous FileCreator, opens a new file in
 * Directory and has each channel create itself there. Then, every TimeBase seconds, it asks each
 * channel to write its data. The worker shares fileCreator, channels and the two deadline fields
 * with the caller, so channels must be set before Start and Close belongs after Stop.
 */
using PDA.Manager;
using PDA.Utilites;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Xml;

namespace PDA
{
    public class ArchiveManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Null until the first Update; ReqCreateNewFile treats null as a request for a new file,
        /// and Close resets it so that the next run opens a fresh file.
        /// </summary>
        public FileCreator fileCreator;


        bool isEnable = false;

        public bool IsEnable {
            get { return isEnable; }
            set { isEnable = value; OnPropertyChanged("IsEnable"); }
        }


        bool isRun = false;
        public bool IsRun
        {
            get
            {
                return isRun;
            }
            set
            {
                isRun = value;
                OnPropertyChanged("IsRun");

            }
        }

        /// <summary>
        /// Default folder, replaced by LoadFromXML or by the fallback in CreateDefaultDirectory.
        /// </summary>
        string directory = "C:\\TaggLogging";
        public string Directory
        {
            get
            {
                return directory;
            }
            set
            {
                directory = value;
                OnPropertyChanged("Directory");

            }
        }

        float timebase = 1;
        /// <summary>
        /// Seconds between data writes, also handed to every channel's CreateChannel; unlike the
        /// other settings, its setter raises no PropertyChanged.
        /// </summary>
        public float TimeBase
        {
            get
            {
                return timebase;
            }
            set
            {
                timebase = value;

            }
        }

        DateTime currentTime;
        public DateTime nextTimeFileCreate;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first Update writes immediately.
        /// </summary>
        public DateTime nextTimeWriteDataToPDAFile;


        /// <summary>
        /// сигналы для записи
        /// </summary>
        IEnumerable<IChannel> channels;

        /// <summary>
        /// поток в котором выполняются все задачи
        /// </summary>
        Thread processThread;

        /// <summary>
        ///Создание экземпляра класса ArchiveManager 
        /// </summary>
        public ArchiveManager() { }

        public ArchiveManager(IEnumerable<IChannel> channels)
        {
            this.channels = channels;
        }

        public void SetSignals(IEnumerable<IChannel> channels)
        {
            this.channels = channels;
        }
        /// <summary>
        /// Запуск обработки
        /// </summary>
        public void Start()
        {
            

            // A disabled manager starts no thread and IsRun stays false.
            if (IsEnable == false) return;

            IsRun = true;
            processThread = new Thread(loop);
            // A background thread does not keep the process alive on exit.
            processThread.IsBackground = true;
            processThread.Start();
        }

        /// <summary>
        /// Остановка обработки
        /// </summary>
        public void Stop()
        {
            // Clears the flag and waits for the thread to finish its current Update, so Close does
            // not race it. The open file stays open until Close.
            IsRun = false;
            processThread?.Join();
        }


        /// <summary>
        /// Новый файл создаётся раз в час
        /// </summary>
        bool ReqCreateNewFile()
        {

            

            if (fileCreator == null) return true;
            // Example: a file opened at 14:37 sets the deadline to 15:00, so the next file starts
            // on the hour.
            if (currentTime >= nextTimeFileCreate) return true;
            return false;
        }

        /// <summary>
        /// Событие записи значений, наступающее каждые TimeBase секунд
        /// </summary>
        /// <returns></returns>
        bool ReqDataWrite()
        {
            if (currentTime >= nextTimeWriteDataToPDAFile) {
                {
                    // The next deadline counts from this pass, not from the previous deadline:
                    // with TimeBase 1, a pass at 10:00:00.3 schedules the next write for
                    // 10:00:01.3.
                    nextTimeWriteDataToPDAFile = currentTime + SecondsToTimeSpan(TimeBase);
                    return true;
                }
            }
            return false;
        }

        DateTime RoundDateTime(DateTime dt)
        {
            // Drops minutes and seconds: 14:37:12 becomes 14:00:00.
            DateTime dt1 = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0);
            return dt1;
        }

        TimeSpan SecondsToTimeSpan(float seconds)
        {
            // Seconds to 100 ns ticks: 0.5 gives 5,000,000 ticks. A TimeBase that is not above
            // zero, such as NaN from a missing attribute, gives 0, so every pass writes.
            double ticks = seconds * (double)TimeSpan.TicksPerSecond;
            TimeSpan ts = new TimeSpan(ticks > 0 ? (long)ticks : 0);
            return ts;
        }
        string DateTimeFormat(DateTime dt)
        {
           // The minutes are kept, so the first file, opened mid-hour, and the later ones, opened
           // on the hour, get distinct names.
           return dt.ToString("yyyyMMdd HHmm");
		}

        /// <summary>
        /// Основной цикл обработки
        /// </summary>
        void loop()
        {
            // IsRun is checked once per pass, so Stop takes effect after the current Update
            // finishes.
            while (IsRun)
            {
                Update();
            }
        }

        bool TryCreateDirectory(string directory)
        {
            // Any exception is swallowed and reported as false, which makes Update fall back to
            // the default folder.
            try
            {
                System.IO.Directory.CreateDirectory(Directory);
                return true;
            }
            catch { }

            return false;
        }

        void CreateDefaultDirectory()
        {
			// Assigning through the property raises PropertyChanged, so listeners see the fallback
			// and ToXMLNode saves it.
			Directory = System.IO.Directory.GetCurrentDirectory() + "\\TagLoggingDefaultDirectory";
			if (System.IO.Directory.Exists(Directory) == false)
			{
				System.IO.Directory.CreateDirectory(Directory);
			}
        }

        /// <summary>
        /// Обновление объекта
        /// </summary>
        void Update()
        {
            // A single timestamp per pass keeps the file check, the write check and the file name
            // consistent.
            currentTime = DateTime.Now;

            if (ReqCreateNewFile())
            {

                // The previous hour's file is closed before its reference is replaced.
                fileCreator?.Close();

                nextTimeFileCreate = RoundDateTime(currentTime) + new TimeSpan(1, 0, 0);

                if (System.IO.Directory.Exists(Directory) == false)
                {
                    bool create = TryCreateDirectory(Directory);
                    if (create == false)
                    {
                        CreateDefaultDirectory();
                    }
                }


                string filename = Directory + "/PDA_" + DateTimeFormat(currentTime) + ".pda";
                fileCreator = new FileCreator(filename);

                

				// Channels are re-created in each new file, so every file carries its own channel
				// definitions; channels must not be null here.
				foreach (IChannel channel in channels)
                {
                    channel.CreateChannel(fileCreator, TimeBase);
                }


               
            }

            // This check runs in the same pass that opened a file, so a new file gets data as soon
            // as a write is due.
            if (ReqDataWrite())
            {

                foreach (IChannel channel in channels)
                {
                    channel.WriteDataToProcessArchive();
                }
            }
        }

        /// <summary>
        /// After Stop, the worker no longer touches fileCreator; nulling it makes the next Update
        /// create a new file.
        /// </summary>
        public void Close()
        {
            fileCreator?.Close();
            fileCreator = null;
        }



        void AddXMLAtribut(XmlElement xNode, string Key, string Value)
        {
            XmlDocument doc = xNode.OwnerDocument;
            // The attribute must come from the element's owner document before it can be appended.
            XmlAttribute xattr = doc.CreateAttribute(Key);
            xattr.Value = Value;
            xNode.Attributes.Append(xattr);
        }

        /// <summary>
        /// Преобразование настроек архивирования в xml узел
        /// </summary>
        /// <param name="xdoc"></param>
        /// <returns></returns>
        public XmlElement ToXMLNode(XmlDocument xdoc)
        {
            XmlElement xnode = xdoc.CreateElement("TagLogging");

            AddXMLAtribut(xnode, "Directory", Directory);
            AddXMLAtribut(xnode, "TimeBase", TimeBase.ToString());
            // Written as "True" or "False".
            AddXMLAtribut(xnode, "Enable", IsEnable.ToString());
            return xnode;
        }

        public void LoadFromXML(XmlNode xnode)
        {
           // Reads the same three attributes that ToXMLNode writes; setting IsEnable does not
           // start recording, only Start does.
           Directory = XmlConverters.XmlNodeToString(xnode, "Directory");
            IsEnable = XmlConverters.XmlNodeToBoolean(xnode, "Enable");
            TimeBase = (float)XmlConverters.XmlNodeToDouble(xnode, "TimeBase");
        }


        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string prop = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
    }
}
