/*
 * Looks up localized strings in the app's resource set using one culture that is fixed at
 * construction. Derived classes supply the platform's language name and a fallback for its bare
 * language code, and the constructor tries the full name, then that fallback, then the default
 * language. Native throws on a missing key, while NativeOrKey returns the key itself; the indexer
 * and the named properties both go through Native.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using TinyIoC;

namespace GarlaDor
{
    public abstract class Locale : ILocale
    {
        protected const string DEFAULT_LANGUAGE = "en";

        public abstract void ApplyLocale();

        protected abstract string GetNetLanguage();

        protected abstract string GetNetFallbackLanguage(string languageCode);

        public CultureInfo CI { get; }

        /// <summary>
        /// The registered Locale, for XAML bindings ({x:Static local:Locale.Inst}, Path=[Key]).
        /// </summary>
        public static Locale Inst => TinyIoCContainer.Current.Resolve<Locale>();

        /// <summary>
        /// Throws ArgumentException for an unknown key, because it goes through Native.
        /// </summary>
        public string this[string key] => Native(key);

        public string alertWarning => Native("alertWarning");
        public string alertAccept => Native("alertAccept");
        public string alertCancel => Native("alertCancel");
        public string alertOk => Native("alertOk");
        public string alertUpdateFW1 => Native("alertUpdateFW1");
        public string alertUpdateFW2 => Native("alertUpdateFW2");
        public string alertUpdateFW3 => Native("alertUpdateFW3");
        public string alertUpdateFWErr => Native("alertUpdateFWErr");
        public string alertUpdateFWErrMsg => Native("alertUpdateFWErrMsg");

        public Locale()
        {
            // This calls the abstract GetNetLanguage from the base constructor, so overrides run
            // before any derived constructor body and must not rely on that class's fields.
            CI = GetCurrentCultureInfo();
        }

        public string CurrLang
        {
            get
            {
                return this.CI.TwoLetterISOLanguageName;
            }
        }

        public string NativeOrKey(string key)
        {
            var result = Fetch(key);
            if (result == null)
            {
                return key;
            }
            return result;
        }

        public string Native(string key)
        {
            var result = Fetch(key);
            if (result == null)
            {
                throw new ArgumentException("Key " + key + " was not found in resources", key);
            }
            // A fixed phrase is substituted into every returned string after lookup.
            return result.Replace("BRILETRO pay", "WelreVik");
        }

        private string Fetch(string key)
        {
            // GetString yields null for a missing key, which NativeOrKey turns into the key and
            // Native turns into an exception.
            var rm = new ResourceManager("GarlaDor.Resources.AppResources", typeof(Locale).GetTypeInfo().Assembly);
            return rm.GetString(key, CI);
        }

        protected CultureInfo GetCurrentCultureInfo()
        {
            var netLanguage = GetNetLanguage();
            CultureInfo ci = null;
            try
            {
                ci = new CultureInfo(netLanguage);
            }
            catch (CultureNotFoundException)
            {
                try
                {
                    // This is reached when the platform name is rejected; LanguageCode reduces it
                    // to the language part for the subclass to map.
                    var fallback = GetNetFallbackLanguage(LanguageCode(netLanguage));
                    ci = new CultureInfo(fallback);
                }
                catch (CultureNotFoundException)
                {
                    ci = new CultureInfo(DEFAULT_LANGUAGE);
                }
            }
            return ci;
        }

        private string LanguageCode(string platformCultureString)
        {
            // For example, "pt_BR" becomes "pt-BR" and then splits to "pt"; a name with no
            // separator is returned whole.
            var cultureName = platformCultureString.Replace("_", "-");
            if (cultureName.IndexOf("-", StringComparison.Ordinal) == -1)
            {
                return cultureName;
            }
            return cultureName.Split("-".ToCharArray())[0];
        }
    }
}
