// Stand-in for Mono.Android's Android.Util.DisplayMetrics: the simulated phone's screen
// (1080 x 1920 px at density 2.0, i.e. 320 dpi).
namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; } = 2.0f;
        public int WidthPixels { get; } = 1080;
        public int HeightPixels { get; } = 1920;
    }
}
