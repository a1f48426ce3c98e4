// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init: hands Xamarin.Forms the simulated phone
// (platform services with its UI thread, screen info, system resources).
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            if (IsInitialized)
                return;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            IsInitialized = true;
        }
    }
}
