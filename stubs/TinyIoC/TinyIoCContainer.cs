// Stand-in for TinyIoC's container (the package's single source file is not part of the app; its
// enums stay in GarlaDor/src/TinyIoC/TinyIoC.cs): instances registered by type and resolved by
// that type; resolving an unregistered type fails.
using System;
using System.Collections.Generic;

namespace TinyIoC
{
    public class TinyIoCResolutionException : Exception
    {
        public TinyIoCResolutionException(Type type)
            : base($"Unable to resolve type: {type.FullName}")
        {
        }
    }

    public sealed class TinyIoCContainer
    {
        readonly Dictionary<Type, object> _registrations = new Dictionary<Type, object>();

        public static TinyIoCContainer Current { get; } = new TinyIoCContainer();

        // Registers the instance as its static type; a later registration of the type replaces it.
        public void Register<RegisterType>(RegisterType instance) where RegisterType : class
        {
            lock (_registrations)
                _registrations[typeof(RegisterType)] = instance;
        }

        public ResolveType Resolve<ResolveType>() where ResolveType : class
        {
            object instance;
            lock (_registrations)
                if (!_registrations.TryGetValue(typeof(ResolveType), out instance))
                    throw new TinyIoCResolutionException(typeof(ResolveType));
            return (ResolveType)instance;
        }
    }
}
