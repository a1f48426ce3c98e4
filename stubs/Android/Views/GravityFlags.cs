// Stand-in for Mono.Android's Android.Views.GravityFlags (values as on Android).
using System;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 1,
        Bottom = 80,
    }
}
