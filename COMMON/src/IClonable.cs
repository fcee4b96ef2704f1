/*
 * Contract for objects that can return a copy of themselves as object.
 */
namespace Common
{
    public interface IClonable
    {
        object Clone();
    }
}
