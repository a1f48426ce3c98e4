/*
 * Adapts the shared Locale base to Android by reading the device's Java default locale and
 * rewriting it into a culture name .NET accepts. ApplyLocale sets both the current thread's
 * CurrentCulture and CurrentUICulture to CI.
 */
using GarlaDor;
using Thread = System.Threading.Thread;

namespace GarlaDor
{
    public class AndroidLocale : Locale
    {
        public AndroidLocale() : base()
        {

        }

        public override void ApplyLocale()
        {
            Thread.CurrentThread.CurrentCulture = CI;
            Thread.CurrentThread.CurrentUICulture = CI;
        }

        protected override string GetNetLanguage()
        {
            // Java reports locales with an underscore, such as "ms_MY"; replacing it gives
            // "ms-MY", the hyphenated form .NET culture names use.
            string netLanguage = Java.Util.Locale.Default.ToString().Replace("_", "-");

            // Converts language codes not supported by .NET,
            // to variations that are supported
            switch (netLanguage)
            {
                case "ms-BN":
                case "ms-MY":
                case "ms-SG":
                    netLanguage = "ms";
                    break;
                case "in-ID": // Indonesia
                    netLanguage = "id-ID";
                    break;
                case "gsw-CH": // German (Switzerland)
                    netLanguage = "de-CH";
                    break;
            }

            return netLanguage;
        }

        protected override string GetNetFallbackLanguage(string languageCode)
        {
            string fallback = languageCode;

            switch (languageCode)
            {
                // Only "gsw" is remapped; any other code is returned unchanged as its own
                // fallback.
                case "gsw": // German (Switzerland)
                    fallback = "de-CH";
                    break;
            }

            return fallback;
        }
    }
}
