using System;
using System.Windows.Threading;
using GUI.UControls;

namespace GUI.Models
{
    /// <summary>
    /// Static holder that the controls of the program share.
    /// </summary>
    public static class DataBridge
    {
        /// <summary>
        /// The open project, made before any control reads it.
        /// </summary>
        public static Client.Client Project = new Client.Client();

        public static Blinker blinker = new Blinker();

        public static ucTrendsView trendsView;

        /// <summary>
        /// What is being dragged to the trends: a SignalBase or a HistoricalChannel.
        /// </summary>
        public static object MovableSignal;

        /// <summary>
        /// Raised once the main window has loaded.
        /// </summary>
        public static Action AppIsLoaded;
    }

    /// <summary>
    /// Toggles _1Hz twice a second on the UI thread and raises _1HzEvent after each toggle.
    /// </summary>
    public class Blinker
    {
        public bool _1Hz;

        public event Action _1HzEvent;

        readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };

        public Blinker()
        {
            timer.Tick += (s, e) =>
            {
                _1Hz = !_1Hz;
                _1HzEvent?.Invoke();
            };
            timer.Start();
        }
    }
}
