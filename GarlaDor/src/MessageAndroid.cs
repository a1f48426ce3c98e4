/*
 * Shows toast messages for the IMessage interface, with a long and a short variant that differ
 * only in toast length and both sit above the bottom of the screen.
 */
using Android.Widget;
using GarlaDor.Message;

namespace GarlaDor
{
    class MessageAndroid : IMessage
    {
        public void LongAlert(string message)
        {
            Android.Util.DisplayMetrics metrics = Android.App.Application.Context.Resources.DisplayMetrics;
            int height = 160;
            // 160 density-independent pixels are converted to physical pixels for this screen, for
            // example 320 px at a density of 2.0, and used as the toast's vertical offset from the
            // bottom.
            int pixelHeightActionbar = (int)Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, height, metrics);

            var lalert = Toast.MakeText(Android.App.Application.Context, message, ToastLength.Long);
            lalert.SetGravity(Android.Views.GravityFlags.Bottom, 0, pixelHeightActionbar);
            lalert.Show();
        }

        public void ShortAlert(string message)
        {
            Android.Util.DisplayMetrics metrics = Android.App.Application.Context.Resources.DisplayMetrics;
            int height = 160;
            int pixelHeightActionbar = (int)Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, height, metrics);

            var salert = Toast.MakeText(Android.App.Application.Context, message, ToastLength.Short);
            salert.SetGravity(Android.Views.GravityFlags.Bottom, 0, pixelHeightActionbar);
            salert.Show();
        }
    }
}
