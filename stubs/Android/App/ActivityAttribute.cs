// Stand-in for Mono.Android's Android.App.ActivityAttribute: the manifest entry of an activity
// (its label, and whether the launcher starts it).
using System;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }
}
