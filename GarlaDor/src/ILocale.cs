/*
 * A contract of two methods, each mapping a string key to a string.
 */
namespace GarlaDor
{
    public interface ILocale
    {
        string Native(string key);
        string NativeOrKey(string key);
    }
}
