using Xamarin.Forms;

namespace GarlaDor
{
    /// <summary>
    /// The app's navigation page (the root of App.MainPage); the back-button override of
    /// CustomContentPage is handled by MainActivity.OnBackPressed.
    /// </summary>
    public class CustomNavigationPage : NavigationPage
    {
        public CustomNavigationPage(Page root) : base(root)
        {
        }
    }
}
