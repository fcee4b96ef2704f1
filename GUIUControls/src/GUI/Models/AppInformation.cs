using COMMON;
using System;

namespace GUI.Models
{
    using System.Diagnostics;
    using System.Reflection;
    using System.Runtime.Remoting;
    using System.Security.Permissions;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Threading;

    /// <summary>
    /// Exposes version, CPU and memory text for binding; each value is recomputed on every read.
    /// </summary>
    public class AppInformation : Common.BaseModel
    {
        /// <summary>
        /// Версия приложения
        /// </summary>
        public string AppVersion
        {
            get
            {
                // "v" followed by the four-part assembly version, Major.Minor.Build.Revision.
                return "v" + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Текущая загрузка процессора
        /// </summary>
        public string CpuLoad
        {
            get
            {
                // Empty until DataBridge.AppIsLoaded has fired.
                if (!isLoaded)
                {
                    return string.Empty;
                }

                // Создает счетчик для загрузки процессора 
                string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
                // The counter instance is the assembly name, which is this process's name. It is
                // made once: a new counter's first sample is always 0.
                cpucounter = cpucounter ?? new PerformanceCounter("Process", "% Processor Time", assemblyName);

                // Выдает значение пользования процессором
                return cpucounter.NextValue().ToString();
            }
        }

        /// <summary>
        /// Класс показывает RAM MB используется текущим приложением
        /// </summary>
        public string RamLoad
        {
            get
            {
                double mem = 0;

                using (Process myProcess = Process.GetCurrentProcess())
                {
                    // Integer division by 1048576 truncates to whole MiB before the double is
                    // formed: 3,000,000 bytes gives 2.
                    mem = (myProcess.PrivateMemorySize64 / 1048576);
                }

                return mem.ToString();
            }
        }

        private PerformanceCounter cpucounter;
        private PerformanceCounter memcounter;

        /// <summary>
        /// Флаг для того, чтобы загрузить информацию только после загрузки приложения
        /// </summary>
        private bool isLoaded = false;

        /// <summary>
        /// Конструктор класса. Инициализирует свойства
        /// </summary>
        public AppInformation()
        {
            // Информации о приложении должна отображать только после полной загрузки приложения
            // поэтому SC слушает это событие
            DataBridge.AppIsLoaded += () =>
                {
                    isLoaded = true;
                    memcounter = new PerformanceCounter("Memory", "% Committed Bytes In Use");

                    // Создает сrossthread таймер для приложения
                    DispatcherTimer timer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, 500) };
                    // Every 500 ms both properties are reported as changed, so bindings re-read
                    // them and get freshly computed values.
                    timer.Start();
                    timer.Tick += (s, e) =>
                    {
                        OnPropertyChanged("RamLoad");
                        OnPropertyChanged("CpuLoad");
                    };
                };
        }
    }
}
