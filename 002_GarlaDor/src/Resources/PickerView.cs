// Wheel picker of the price list: a Picker over ItemsSource with SelectedIndex (-1 = none) and
// FontSize.
using Xamarin.Forms;

namespace GarlaDor.Resources
{
    public class PickerView : Picker
    {
    }
}
