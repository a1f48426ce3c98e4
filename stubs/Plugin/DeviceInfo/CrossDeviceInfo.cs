// Stand-in for the Xam.Plugin.DeviceInfo package: the simulated phone. Id is created once and
// kept in ~/.garlador/device-id, so it stays the same across runs.
using System;
using System.IO;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform
    {
        Android,
    }

    public interface IDeviceInfo
    {
        string Id { get; }
        string Model { get; }
        Platform Platform { get; }
        string Version { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        static readonly Lazy<IDeviceInfo> _current = new Lazy<IDeviceInfo>(() => new DeviceInfoImplementation());

        public static IDeviceInfo Current => _current.Value;

        class DeviceInfoImplementation : IDeviceInfo
        {
            readonly Lazy<string> _id = new Lazy<string>(LoadOrCreateId);

            public string Id => _id.Value;
            public string Model => global::Xamarin.Essentials.DeviceInfo.Model;
            public Platform Platform => Platform.Android;
            public string Version => global::Xamarin.Essentials.DeviceInfo.VersionString;

            /// <summary>
            /// The plugin on Android reads the system's Android ID; this stub reuses a nonblank
            /// stored id instead, and a blank or missing file gets a new one.
            /// </summary>
            static string LoadOrCreateId()
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".garlador");
                string file = Path.Combine(dir, "device-id");
                if (File.Exists(file))
                {
                    string stored = File.ReadAllText(file).Trim();
                    if (stored != "")
                        return stored;
                }
                // 64 random bits in hex, the form of an Android device id.
                string id = Guid.NewGuid().ToString("N").Substring(0, 16);
                Directory.CreateDirectory(dir);
                File.WriteAllText(file, id);
                return id;
            }
        }
    }
}
