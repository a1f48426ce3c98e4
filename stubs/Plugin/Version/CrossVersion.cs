// Stand-in for the Xam.Plugin.Version package: the app's version is the entry assembly's version.
using System;
using System.Reflection;
using Version.Plugin.Abstractions;

namespace Version.Plugin.Abstractions
{
    public interface IVersion
    {
        string Version { get; }
    }
}

namespace Version.Plugin
{
    public static class CrossVersion
    {
        static readonly Lazy<IVersion> _current = new Lazy<IVersion>(() => new VersionImplementation());

        public static IVersion Current => _current.Value;

        class VersionImplementation : IVersion
        {
            public string Version => Assembly.GetEntryAssembly().GetName().Version.ToString();
        }
    }
}
