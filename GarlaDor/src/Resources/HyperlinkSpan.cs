/*
 * Makes a Span that is underlined, blue and tappable. The tap opens Url with the system handler.
 */
using System;
using Xamarin.Forms;

namespace GarlaDor.Resources
{
    /// <summary>
    /// Underlined link text inside a FormattedString; a tap opens Url.
    /// </summary>
    public class HyperlinkSpan : Span
    {
        public static readonly BindableProperty UrlProperty =
            BindableProperty.Create(nameof(Url), typeof(string), typeof(HyperlinkSpan), null);

        public string Url
        {
            get => (string)GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }

        public HyperlinkSpan()
        {
            TextDecorations = TextDecorations.Underline;
            TextColor = Color.Blue;
            // Url is read when the tap happens, so a change made after construction still takes
            // effect.
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => Device.OpenUri(new Uri(Url)))
            });
        }
    }
}
