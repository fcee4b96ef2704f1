/*
 * Holds a single process-wide view model reference in a public static field.
 */
namespace Common
{
    public static class DataBridge
    {
        public static object ViewModel;
    }
}
