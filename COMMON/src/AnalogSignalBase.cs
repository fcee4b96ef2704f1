/*
 * Holds an analog signal's scaling settings and current value on top of SignalBase. Factor, Offset
 * and Format call OnPropertyChanged with their own names when set, but Value and oldValue do not.
 */
namespace COMMON
{
    public class AnalogSignalBase : SignalBase
    {
        private double factor = 1;
        private double offset = 0;
        /// <summary>
        /// The default format keeps two decimals.
        /// </summary>
        private string format = "0.00";

        public double Factor
        {
            get
            {
                return factor;
            }
            set
            {
                factor = value;
                OnPropertyChanged("Factor");
            }
        }
        public double Offset
        {
            get
            {
                return offset;
            }
            set
            {
                offset = value;
                OnPropertyChanged("Offset");
            }
        }
        public string Format
        {
            get
            {
                return format;
            }
            set
            {
                format = value;
                OnPropertyChanged("Format");
            }
        }

        public double Value { get; set; }
        /// <summary>
        /// Nullable, so a signal can have no previous reading yet.
        /// </summary>
        public double? oldValue { get; set; }

        /// <summary>
        /// Empty hooks that derived signal types can override.
        /// </summary>
        public virtual void UpdatedValue(object value)
        {
           
        }

        public virtual void BuildStatus( byte[] bytes, int startbytefromrequest)
        {
          
        }

    }
}
