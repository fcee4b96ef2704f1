/*
 * Boolean signal on top of SignalBase, with a bit position and empty virtual hooks for reading
 * values and raw status bytes.
 */
namespace COMMON
{
    public class DigitalSignalBase : SignalBase
    {
        public bool Value { get; set; }
        public bool? oldValue { get; set; }

        public int BitNumber { get; set; }

        public virtual void UpdatedValue(object value)
        {

        }

        public virtual void BuildStatus(byte[] bytes, int startbytefromrequest)
        {

        }


    }
}
