using System.Linq;

namespace Torrinor.CrossCuttingServices.ApplicationLocalization
{
    /// <summary>
    /// A locale the application has texts for. The same names as the resource files and the
    /// thread localization of the controllers: de, en, en-ca, en-us, es, es-es, fr, fr-ca, pt,
    /// zh, zh-tw.
    /// </summary>
    public sealed class SupportedLocale
    {
        private static readonly SupportedLocale[] Supported =
        {
            new SupportedLocale("de"),
            new SupportedLocale("en"),
            new SupportedLocale("en-ca"),
            new SupportedLocale("en-us"),
            new SupportedLocale("es"),
            new SupportedLocale("es-es"),
            new SupportedLocale("fr"),
            new SupportedLocale("fr-ca"),
            new SupportedLocale("pt"),
            new SupportedLocale("zh"),
            new SupportedLocale("zh-tw")
        };

        private SupportedLocale(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// English, the locale when the user asks for none that is supported.
        /// </summary>
        public static SupportedLocale English { get; } = Supported.First(locale => locale.Name == "en");

        /// <summary>
        /// The lower-case culture name of the locale, such as "fr-ca".
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The supported locale for a culture name from a cookie or the Accept-Language header
        /// ("fr-CA", "de-DE;q=0.8"): the locale of that name, else the locale of its language;
        /// null when neither is supported or no name is given.
        /// </summary>
        public static SupportedLocale GetSupportedLocale(string locale)
        {
            if (string.IsNullOrWhiteSpace(locale))
            {
                return null;
            }

            // Drops the quality value an Accept-Language entry may carry.
            string name = locale.Split(';')[0].Trim().ToLowerInvariant();
            string language = name.Split('-')[0];

            return Supported.FirstOrDefault(supported => supported.Name == name)
                ?? Supported.FirstOrDefault(supported => supported.Name == language);
        }
    }
}
