// Stand-in for Mono.Android's Android.Content.Context: the app's handle on the (simulated) phone.
// System services are looked up by name in SystemServices; the stand-ins of each service register there.
using System.Collections.Generic;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string BluetoothService = "bluetooth";

        public static readonly Dictionary<string, Java.Lang.Object> SystemServices = new Dictionary<string, Java.Lang.Object>();

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual Res.Resources Resources => Res.Resources.System;

        public Java.Lang.Object GetSystemService(string name)
        {
            lock (SystemServices)
                return SystemServices.TryGetValue(name, out var service) ? service : null;
        }
    }
}
