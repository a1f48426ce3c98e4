/*
 * Extends ContentPage with a bindable boolean flag, false by default, and a settable Action
 * property; the class only stores these values.
 */
using System;
using Xamarin.Forms;

namespace GarlaDor
{
    public class CustomContentPage : ContentPage
    {
        /// <summary>
        /// Because the flag is a BindableProperty, it can be bound one way from a view model,
        /// unlike the plain Action property.
        /// </summary>
        public static readonly BindableProperty EnableBackButtonOverrideProperty = BindableProperty.Create(nameof(EnableBackButtonOverride),
            typeof(bool), typeof(CustomContentPage), default(bool), BindingMode.OneWay);

        public Action CustomBackButtonAction { get; set; }

        public bool EnableBackButtonOverride
        {
            get => (bool)GetValue(EnableBackButtonOverrideProperty);
            set => SetValue(EnableBackButtonOverrideProperty, value);
        }
    }
}
