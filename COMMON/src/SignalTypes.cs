/*
 * Signal data types numbered one through seven; zero is not a named member.
 */
namespace COMMON
{
    public enum SignalTypes
    {
        BYTE = 1,
        WORD = 2,
        DWORD = 3,
        INT16 = 4,
        INT32 = 5,
        REAL = 6,
        BOOL = 7
    }

}
