// Stand-in for Mono.Android's Android.OS.Bundle: the saved state handed to Activity.OnCreate. The app
// reads and writes none, so it holds nothing.
namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
    }
}
