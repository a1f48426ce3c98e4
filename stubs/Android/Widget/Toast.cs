// Stand-in for Mono.Android's Android.Widget.Toast: a shown toast is printed as "[toast] text".
using System;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast : Java.Lang.Object
    {
        readonly string _text;

        Toast(string text)
        {
            _text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        // As on Android 11 and later, a text toast is placed by the system: its gravity is not used.
        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset)
        {
        }

        public void Show()
        {
            Console.WriteLine($"[toast] {_text}");
        }
    }
}
