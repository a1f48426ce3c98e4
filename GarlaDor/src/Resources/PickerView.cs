using Xamarin.Forms;

namespace GarlaDor.Resources
{
    /// <summary>
    /// Wheel picker of the price list: a Picker over ItemsSource with SelectedIndex (-1 = none) and
    /// FontSize.
    /// </summary>
    public class PickerView : Picker
    {
    }
}
