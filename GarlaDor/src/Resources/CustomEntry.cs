/*
 * Adds bindable corner, background and border properties to Entry. Each CLR property only wraps
 * GetValue and SetValue on its BindableProperty, so values set from XAML, styles or bindings all
 * reach the same store that a renderer reads.
 */
using Xamarin.Forms;

namespace GarlaDor.Resources
{
    /// <summary>
    /// Entry with a rounded, coloured background; the corner and colour properties are kept for a
    /// platform renderer to draw.
    /// </summary>
    public class CustomEntry : Entry
    {
        /// <summary>
        /// Defaults to false, so an entry draws plain unless this is turned on.
        /// </summary>
        public static readonly BindableProperty IsCurvedCornersEnabledProperty =
            BindableProperty.Create(nameof(IsCurvedCornersEnabled), typeof(bool), typeof(CustomEntry), false);

        /// <summary>
        /// A radius of 0 by default gives square corners even when curved corners are enabled.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(CustomEntry), 0d);

        /// <summary>
        /// Color.Default leaves the choice of the background colour to the renderer.
        /// </summary>
        public static readonly BindableProperty CurvedBackgroundColorProperty =
            BindableProperty.Create(nameof(CurvedBackgroundColor), typeof(Color), typeof(CustomEntry), Color.Default);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CustomEntry), Color.Default);

        /// <summary>
        /// Defaults to 0, so no border is drawn unless a width is set.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(CustomEntry), 0d);

        public bool IsCurvedCornersEnabled
        {
            get => (bool)GetValue(IsCurvedCornersEnabledProperty);
            set => SetValue(IsCurvedCornersEnabledProperty, value);
        }

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public Color CurvedBackgroundColor
        {
            get => (Color)GetValue(CurvedBackgroundColorProperty);
            set => SetValue(CurvedBackgroundColorProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public double BorderWidth
        {
            get => (double)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }
    }
}
