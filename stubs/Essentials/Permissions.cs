// Stand-in for Xamarin.Essentials' Permissions: the simulated phone grants every permission, so no
// member is needed; the class exists for Gdpr.xaml.cs's `using static Xamarin.Essentials.Permissions`.
namespace Xamarin.Essentials
{
    public static partial class Permissions
    {
    }
}
