// Stand-in for Xamarin.Essentials' DeviceInfo: the simulated Android phone is the machine the host
// runs on (its name as the model, its OS version as the version).
using System;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform
    {
        readonly string _name;

        DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public override string ToString() => _name ?? "";
    }

    public static class DeviceInfo
    {
        public static string Manufacturer => "GarlaDor host";
        public static string Model => Environment.MachineName;
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static string VersionString => Environment.OSVersion.Version.ToString();
    }
}
