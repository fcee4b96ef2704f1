/*
 * Contract exposing an analog signal's scale factor, offset and display format string.
 */
namespace Common.Interfaces
{
    public interface IAnalogSignal
    {
        double Factor { get; set; }
        double Offset { get; set; }
        string Format { get; set; }
    }
}
