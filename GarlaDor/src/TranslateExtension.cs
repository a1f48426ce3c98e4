/*
 * Markup extension that turns a resource key written in XAML into its localized string through the
 * registered Locale.
 */
using Xamarin.Forms;
using TinyIoC;
using Xamarin.Forms.Xaml;
using System;

namespace GarlaDor
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
		Locale locale;
        public TranslateExtension()
        {
            // A Locale must already be registered in the container when XAML creates this.
            locale = TinyIoCContainer.Current.Resolve<Locale>();
        }

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
            {
                return "";
            }

            return locale.Native(Text);
        }
    }
}
