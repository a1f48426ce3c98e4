/*
 * Three option enums, each listing the choices for one case: duplicate implementations, failed
 * named resolution and unregistered resolution.
 */
namespace TinyIoC
{
    public enum DuplicateImplementationActions
    {
        RegisterSingle,
        RegisterMultiple,
        Fail
    }

    public enum NamedResolutionFailureActions
    {
        AttemptUnnamedResolution,
        Fail
    }

    public enum UnregisteredResolutionActions
    {
        AttemptResolve,
        Fail,
        GenericsOnly
    }
}
