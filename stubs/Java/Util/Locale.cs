// Stand-in for Mono.Android's Java.Util.Locale: Default is the phone's language, the process's default
// culture (else the system's), in Java form (language_COUNTRY, e.g. da_DK; the old codes in/iw/ji for
// id/he/yi, as Android reports them). A culture the app sets on a thread does not change it.
using System.Globalization;

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        readonly string _language;
        readonly string _country;

        Locale(string language, string country)
        {
            _language = language;
            _country = country;
        }

        public static Locale Default
        {
            get
            {
                string language = "", country = "";
                foreach (var part in (CultureInfo.DefaultThreadCurrentCulture ?? CultureInfo.InstalledUICulture).Name.Split('-'))
                {
                    if (language == "")
                        language = part.ToLowerInvariant();
                    else if (part.Length == 2 || part.Length == 3 && char.IsDigit(part[0]))
                        country = part.ToUpperInvariant();
                }
                switch (language)
                {
                    case "id": language = "in"; break;
                    case "he": language = "iw"; break;
                    case "yi": language = "ji"; break;
                }
                return new Locale(language, country);
            }
        }

        public override string ToString()
        {
            return _country == "" ? _language : _language + "_" + _country;
        }
    }
}
