// Stand-in for Mono.Android's Android.App.Application: the process-wide application context.
namespace Android.App
{
    public class Application : Android.Content.Context
    {
        static readonly Application _context = new Application();

        // The application context of the process (Android.App.Application.Context).
        public static Android.Content.Context Context => _context;
    }
}
