/*
 * Picks one supported locale for the request that is current when the instance is built. It checks
 * a "locale" cookie, then a "defaultLocale" cookie, then the browser's UserLanguages in order, and
 * falls back to English. GetPreferredLocale only returns that stored choice.
 */
using Torrinor.CrossCuttingServices.ApplicationLocalization;
using System.Web;

namespace Torrinor.WebApp.ApplicationLocalization
{
    public class ApplicationLocalization : IApplicationLocalization
    {
        private const string LocaleCookieKey = "locale";
        private const string BrowserDefaultLocaleCookie = "defaultLocale";
        
        /// <summary>
        /// Set once by the constructor and never changed afterwards.
        /// </summary>
        private SupportedLocale userLocale;

        public ApplicationLocalization()
        {
            var request = HttpContext.Current.Request;
            var locale = request.Cookies.Get(LocaleCookieKey)?.Value;

            if (locale == null)
            {
                locale = request.Cookies.Get(BrowserDefaultLocaleCookie)?.Value;
            }

            var selectedLocale = SupportedLocale.English;

            // Browser languages are used only when neither cookie exists. A cookie holding an
            // unsupported value goes to the else branch and yields English. So does a null locale
            // on a request without UserLanguages, because any null result falls back to English.
            if (locale == null && HttpContext.Current.Request.UserLanguages != null)
            {
                foreach (var userLanguage in HttpContext.Current.Request.UserLanguages)
                {
                    var foundLocale = SupportedLocale.GetSupportedLocale(userLanguage);
                    if (foundLocale != null)
                    {
                        selectedLocale = foundLocale;
                        break;
                    }
                }
            }
            else
            {
                selectedLocale = SupportedLocale.GetSupportedLocale(locale) ?? SupportedLocale.English;
            }

            userLocale = selectedLocale;
        }

        public SupportedLocale GetPreferredLocale()
        {
            return userLocale;
        }
    }
}
