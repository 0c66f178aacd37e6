/*
 * Switches the current thread's UI culture to a per-request locale while the MVC action and its
 * filters run, then puts back the server's culture. The locale is taken from the first non-empty
 * source in this order: the constructor override, the "locale" cookie, the "defaultLocale" cookie,
 * and then the first Accept-Language entry whose language part is supported. Override and cookie
 * values are not checked against SupportedLocales. If a culture name is unknown, the thread
 * culture stays as it was.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Mvc;

namespace ActiveDirectoryLogin.Action_Invokers
{
    public class ActionInvokerWithThreadLocalization : ControllerActionInvoker
    {
        /// <summary>
        /// Fallback cookie, read only when the "locale" cookie is missing or empty.
        /// </summary>
        private const string BrowserDefaultLocaleCookie = "defaultLocale";
        private const string LocaleCookieKey = "locale";
        /// <summary>
        /// When non-empty, this value wins over every cookie and header.
        /// </summary>
        private readonly string overrideLocale;
        /// <summary>
        /// Holds the UI culture seen on the first request handled by this instance. It is set once
        /// and never cleared, so every later reset restores that same culture.
        /// </summary>
        private CultureInfo serverCulture;

        /// <summary>
        /// Compared after lower-casing. Only the part of a header entry before the first hyphen
        /// reaches this check, e.g. "en-GB" becomes "en", which is supported.
        /// </summary>
        private static readonly String[] SupportedLocales =
            {"de", "en", "en-ca", "en-us", "es", "es-es", "fr", "fr-ca", "pt", "zh", "zh-tw"};

        public ActionInvokerWithThreadLocalization(string overrideLocale)
        {
            this.overrideLocale = overrideLocale;
        }

        public ActionInvokerWithThreadLocalization()
        {
            overrideLocale = null;
        }

        /// <summary>
        /// The culture is applied before the filters and action run, and restored as soon as they
        /// return.
        /// </summary>
        protected override ActionExecutedContext InvokeActionMethodWithFilters(ControllerContext controllerContext,
            IList<IActionFilter> filters, ActionDescriptor actionDescriptor, IDictionary<string, object> parameters)
        {
            SetThreadCultureToClientLocale(controllerContext.HttpContext.Request.UserLanguages,
                controllerContext.HttpContext.Request.Cookies);

            var actionExecutedContext =
                base.InvokeActionMethodWithFilters(controllerContext, filters, actionDescriptor, parameters);
            ResetThreadCulture();
            return actionExecutedContext;
        }

        private string GetBrowserDefaultLocaleCookieValue(HttpCookieCollection requestCookies)
        {
            var localeCookie = requestCookies.Get(BrowserDefaultLocaleCookie);
            return localeCookie?.Value ?? string.Empty;
        }

        private string GetBrowsersLocale(string[] browsersDefaultLocales, HttpCookieCollection requestCookies)
        {
            if (!string.IsNullOrEmpty(overrideLocale)) return overrideLocale;

            var browserLocaleCookieValue = GetLocaleCookieValue(requestCookies);
            if (string.IsNullOrEmpty(browserLocaleCookieValue))
                browserLocaleCookieValue = GetBrowserDefaultLocaleCookieValue(requestCookies);

            if (string.IsNullOrEmpty(browserLocaleCookieValue))
                browserLocaleCookieValue = GetLocaleFromBrowserDefaults(browsersDefaultLocales);
            return browserLocaleCookieValue;
        }


        private string GetLocaleCookieValue(HttpCookieCollection requestCookies)
        {
            var localeCookie = requestCookies.Get(LocaleCookieKey);
            return localeCookie?.Value ?? string.Empty;
        }

        private string GetLocaleFromBrowserDefaults(string[] browsersDefaultLocales)
        {
            string locale = null;
            // A null language list is treated as empty, which gives a null result.
            foreach (var browserDefaultLocale in browsersDefaultLocales ?? new string[0])
            {
                // For example, "zh-TW" splits into "zh" and "TW", and only "zh" is tested.
                var localeAndLanguageSeparated = browserDefaultLocale.Split('-');
                var potentialLocale = localeAndLanguageSeparated[0];
                if (!IsLocaleSupported(potentialLocale))
                    continue;

                locale = potentialLocale;
                break;
            }

            // Null when no entry matches. The caller then leaves the thread culture unchanged.
            return locale;
        }

        private bool IsLocaleSupported(string locale)
        {
            return SupportedLocales.Contains(locale.ToLower());
        }

        private void ResetThreadCulture()
        {
            if (serverCulture != null)
                Thread.CurrentThread.CurrentUICulture = serverCulture;
        }

        private void SetThreadCultureToClientLocale(string[] browsersDefaultLocales,
            HttpCookieCollection requestCookies)
        {
            // Runs before any change so that the first call records the server's own culture, not
            // a client's.
            TrackOriginalServerCulture();
            try
            {
                var browsersLocale = GetBrowsersLocale(browsersDefaultLocales, requestCookies);
                // new CultureInfo throws CultureNotFoundException for an unrecognised cookie or
                // override value. The catch below swallows it and keeps the current culture.
                if (!string.IsNullOrEmpty(browsersLocale))
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(browsersLocale);
            }
            catch (Exception e) when (e is CultureNotFoundException || e is ArgumentNullException)
            {
                //do nothing and fall through to the server culture's resources
            }
        }

        private void TrackOriginalServerCulture()
        {
            if (serverCulture == null)
                serverCulture = Thread.CurrentThread.CurrentUICulture;
        }
    }
}
