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

        Toast(string text, ToastLength duration)
        {
            _text = text;
            Duration = duration;
        }

        public ToastLength Duration { get; }
        public GravityFlags Gravity { get; private set; } = GravityFlags.Bottom | GravityFlags.CenterHorizontal;
        public int XOffset { get; private set; }
        public int YOffset { get; private set; }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            return new Toast(text, duration);
        }

        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset)
        {
            Gravity = gravity;
            XOffset = xOffset;
            YOffset = yOffset;
        }

        public void Show()
        {
            Console.WriteLine($"[toast] {_text}");
        }
    }
}
