// Stand-in for Mono.Android's Android.Content.Res.Resources: the screen metrics of the simulated phone.
namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        // The resources of the simulated phone's screen.
        public static Resources System { get; } = new Resources();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}
