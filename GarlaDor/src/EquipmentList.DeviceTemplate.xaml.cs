/*
 * Builds, in code, a row template for device items: an image on the left and three stacked labels
 * for name, price with currency and description. Every size, margin and font size is bound to the
 * item, so the bound object must expose RowMarginSize, ImageSize, ImageMarginSize, FontSize,
 * Image, Name, PriceCurrency and Description. CreateDeviceTemplate creates each label through
 * CreateDeviceLabel, which gets its top margin from DeviceLabelMargin.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SlideOverKit;
using Xamarin.Forms.Internals;
using GarlaDor.Resources;

using Xamarin.Essentials;

using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions;




namespace GarlaDor {
    public partial class EquipmentList : MenuContainerPage            
    {
        /// <summary>
        /// On Android each label is shifted up by 5 units; other platforms get a zero margin.
        /// </summary>
        private static Thickness DeviceLabelMargin()
        {
            return Device.RuntimePlatform == Device.Android
                ? new Thickness(0, -5, 0, 0)
                : new Thickness(0, 0, 0, 0);
        }

        private static Label CreateDeviceLabel(string textPath, LayoutOptions verticalOptions)
        {
            var label = new Label
            {
                VerticalOptions = verticalOptions,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.NoWrap,
                Margin = DeviceLabelMargin()
            };
            // Paths resolve against the cell's BindingContext, so the text and font size follow
            // the item shown in that row.
            label.SetBinding(Label.TextProperty, textPath);
            label.SetBinding(Label.FontSizeProperty, "FontSize");
            return label;
        }

        private DataTemplate CreateDeviceTemplate()
        {
            // The factory runs once for each created cell, so every row gets its own set of views.
            return new DataTemplate(() =>
            {
                var row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };
                row.SetBinding(View.MarginProperty, "RowMarginSize");

                var image = new Image
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Aspect = Aspect.AspectFit
                };
                image.SetBinding(VisualElement.HeightRequestProperty, "ImageSize");
                image.SetBinding(VisualElement.WidthRequestProperty, "ImageSize");
                image.SetBinding(Xamarin.Forms.Image.SourceProperty, "Image");
                image.SetBinding(View.MarginProperty, "ImageMarginSize");
                row.Children.Add(image);

                var text = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Spacing = 0
                };
                // The text column has the same height as the image, so the Start, CenterAndExpand
                // and End options spread the three labels from the image's top to its bottom.
                text.SetBinding(VisualElement.HeightRequestProperty, "ImageSize");

                var name = CreateDeviceLabel("Name", LayoutOptions.Start);
                name.FontAttributes = FontAttributes.Bold;
                text.Children.Add(name);
                text.Children.Add(CreateDeviceLabel("PriceCurrency", LayoutOptions.CenterAndExpand));
                text.Children.Add(CreateDeviceLabel("Description", LayoutOptions.End));

                row.Children.Add(text);

                // The layout is wrapped in a ViewCell, the cell type that hosts an arbitrary view.
                return new ViewCell { View = row };
            });
        }
    }
}
