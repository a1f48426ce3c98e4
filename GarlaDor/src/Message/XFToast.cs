using TinyIoC;
using Xamarin.Forms;

namespace GarlaDor.Message
{
    /// <summary>
    /// Toast notices from shared code: handed on to the IMessage the platform registered in TinyIoC,
    /// on the UI thread.
    /// </summary>
    public static class XFToast
    {
        public static void LongMessage(string message)
        {
            Device.BeginInvokeOnMainThread(() => TinyIoCContainer.Current.Resolve<IMessage>().LongAlert(message));
        }
    }
}
