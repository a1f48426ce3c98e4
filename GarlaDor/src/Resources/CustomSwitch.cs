using Xamarin.Forms;

namespace GarlaDor.Resources
{
    /// <summary>
    /// Switch with settable track and thumb colours: on and thumb colour are the Switch's own
    /// OnColor and ThumbColor; the off colour is kept for a platform renderer.
    /// </summary>
    public class CustomSwitch : Switch
    {
        public static readonly BindableProperty SwitchOffColorProperty =
            BindableProperty.Create(nameof(SwitchOffColor), typeof(Color), typeof(CustomSwitch), Color.Default);

        public Color SwitchOnColor
        {
            get => OnColor;
            set => OnColor = value;
        }

        public Color SwitchOffColor
        {
            get => (Color)GetValue(SwitchOffColorProperty);
            set => SetValue(SwitchOffColorProperty, value);
        }

        public Color SwitchThumbColor
        {
            get => ThumbColor;
            set => ThumbColor = value;
        }
    }
}
