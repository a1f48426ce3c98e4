/*
 * Lists three error categories; Unknown is first, so it is the default value zero.
 */
namespace GarlaDor
{
    public enum ErrorCodes
    {
        Unknown,
        NotStarted,
        Other
    }
}
