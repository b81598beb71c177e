/*
 * Builds a ready-to-use AbApiCall from application details. Request settings are gathered as
 * name/value pairs describing the app, its feature flags, language, install age and operating
 * system, and are paired with a table of handlers for API response events. GetDefaultAbApiCall
 * calls the four-argument DefaultRequestSettings, which calls the NameValueCollection overload,
 * which validates its input first and throws on a missing name, id, version or language. Every
 * call builds new objects, and no state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using AbApi.Helper;
using AbApi.Interfaces;
using AbApi.Models;
using AlbeLix.Helper;
using AlbeLix.Models;
using MinoDor.Model.AbApi;
using CytaLin.Commons.Interfaces;

namespace MinoDor
{
    /// <summary>
    /// <para>This class provides the default AbApiCall creation.</para>
    /// </summary>
    public class AbApiDefault
    {
        /// <summary>
        /// Returns the default AbApiCall
        /// </summary>
        /// <returns>the default AbApiCall</returns>
        public static AbApiCall GetDefaultAbApiCall(AppInformation appInformation,
                                                    string selectedLanguage,
                                                    string userId = null,
                                                    string userEmail = null,
                                                    ICytaLin logger = null,
                                                    bool disableUpdateCheck = false,
                                                    Dictionary<ApiEventHandler, IAbApiEventHandler> apiHandlers = null)
        {
            // Settings are built before the handlers, so invalid input throws here and no
            // AbApiCall is returned. No install date is passed along this path, so installtimespan
            // is "0" unless the promo tag is "cd".
            AbApiCall ApiCall = new AbApiCall(logger, disableUpdateCheck)
            {
                Settings = DefaultRequestSettings(appInformation, userId, userEmail, selectedLanguage)
            };

            // A caller-supplied dictionary replaces the defaults entirely rather than being merged
            // with them, so any event missing from it gets no handler.
            if (apiHandlers == null)
            {
                apiHandlers = GetDefaultAbApiEventHandlers();
            }

            ApiCall.ResponseExecution = new AbApiResponseExecution(apiHandlers);

            return ApiCall;
        }

        /// <summary>
        /// Provices a Dictionary containting all default ApiEventHandlers
        /// </summary>
        /// <returns>
        /// All default ApiEventHandlers
        /// </returns>
        public static Dictionary<ApiEventHandler, IAbApiEventHandler> GetDefaultAbApiEventHandlers()
        {
            // Each call creates new handler instances and a new dictionary, one entry per
            // ApiEventHandler key, so a caller may edit the returned dictionary without affecting
            // later calls.
            Dictionary<ApiEventHandler, IAbApiEventHandler> handlers =
                new Dictionary<ApiEventHandler, IAbApiEventHandler> {
                {
                    ApiEventHandler.ShowUpdateAvailable,
                    new DefaultDownloadUpdateHandler()
                },
                {
                    ApiEventHandler.DownloadUpdateManually,
                    new DefaultDownloadUpdateManuallyHandler()
                }, {
                    ApiEventHandler.Unknown,
                    new DefaultUnknownEventHandler()
                }, {
                    ApiEventHandler.TextMessage,
                    new DefaultTextMessageHandler()
                }, {
                    ApiEventHandler.DebugInfo,
                    new DefaultDebugInfoHandler()
                }
            };

            return handlers;
        }

        /// <summary>
        /// Provices the default RequestSettings
        /// </summary>
        /// <param name="selectedLanguage">The selected language of the application</param>
        /// <returns>
        /// Returns a <see cref="AbApiRequestSettings" /> instance containing all default settings
        /// </returns>
        public static AbApiRequestSettings DefaultRequestSettings(AppInformation appInformation,
                                                                  string userId,
                                                                  string userEmail,
                                                                  string selectedLanguage)
        {
            // The user id and e-mail are not placed in the collection; they are handed to the
            // settings constructor separately.
            NameValueCollection defaultValues = DefaultRequestSettings(appInformation, selectedLanguage);
            AbApiRequestSettings settings = new AbApiRequestSettings(defaultValues, userId, userEmail);

            return settings;
        }

        /// <summary>
        /// Provices the default RequestSettings
        /// </summary>
        /// <param name="selectedLanguage">The selected language of the application</param>
        /// <param name="installDate">
        /// A <see cref="DateTime" /> containing the date the application was installed.
        /// </param>
        ///
        /// <returns>
        /// Returns a <see cref="System.Collections.Specialized.NameValueCollection" /> containing all default values
        /// </returns>
        public static NameValueCollection DefaultRequestSettings(
            AppInformation appInformation,
            string selectedLanguage,
            DateTime? installDate = null)
        {
            // Validation runs first so that appInformation is known to be non-null for every
            // dereference below.
            ValidateDefaultRequestSettings(appInformation, selectedLanguage);

            // The version is formatted with "G17" and the invariant culture, so the decimal
            // separator is always '.' and the full double precision is kept; for example, 1.1
            // becomes "1.1000000000000001". The feature flags use their default ToString output.
            NameValueCollection defaultValues = new NameValueCollection {
                { "method", "productInfo" },
                { "appName", appInformation.AppName },
                { "appId", appInformation.AppId.ToString() },
                {
                    "appVersion",
                    appInformation.Version.ToString("G17", CultureInfo.InvariantCulture)
                },
                { "feat_adv", appInformation.Features.Advertisements.ToString() },
                { "feat_reg", appInformation.Features.LiteRegistration.ToString() },
                { "feat_tip", appInformation.Features.TipScreen.ToString() },
                { "feat_exp", appInformation.Features.Expires.ToString() }
            };

            if (!string.IsNullOrEmpty(appInformation.Purpose.ToString()))
            {
                defaultValues.Add("purpose", appInformation.Purpose.ToString());
            }

            // The year is always sent, unlike the build number and promo tag below, which are left
            // out when null or empty.
            defaultValues.Add("year", appInformation.Year.ToString());

            if (!string.IsNullOrEmpty(appInformation.BuildNumber))
            {
                defaultValues.Add("build", appInformation.BuildNumber);
            }

            if (!string.IsNullOrEmpty(appInformation.PromoTag))
            {
                defaultValues.Add("promoTag", appInformation.PromoTag);
            }

            if (!string.IsNullOrEmpty(selectedLanguage))
            {
                defaultValues.Add("lang", selectedLanguage);
            }

            // The tag is compared after ToLowerInvariant, so "CD" and "cd" both send a fixed
            // "100". The null check keeps a missing tag from throwing and sends it to the computed
            // branch.
            if (appInformation.PromoTag != null && appInformation.PromoTag.ToLowerInvariant() == "cd")
            {
                defaultValues.Add("installtimespan", "100");
            }
            else
            {
                if (!installDate.HasValue)
                {
                    // With no install date, the span is measured from the current time and comes
                    // out as zero days.
                    installDate = DateTime.Now;
                }

                TimeSpan installedFor = DateTime.Now - installDate.Value;

                // The "%d" format writes whole days only; for example, an install 3 days and 20
                // hours ago gives "3".
                defaultValues.Add("installtimespan", installedFor.ToString("%d"));
            }

            defaultValues.Add("os", WindowsVersionHelper.VersionString);
            // This is sent as the string "64" or "32", depending on the helper's check.
            defaultValues.Add("bit", WindowsVersionHelper.is64bit() ? "64" : "32");

            return defaultValues;
        }

        /// <summary>
        /// Validates DefaultRequestSettings
        /// </summary>
        /// <param name="appInformation">The information about the application</param>
        /// <param name="selectedLanguage">The selected language of the application</param>
        private static void ValidateDefaultRequestSettings(
            AppInformation appInformation,
            string selectedLanguage)
        {
            // The null-conditional access sends a null appInformation into the throw, and the
            // short-circuiting || ensures Version and AppId are only read on a non-null object. A
            // version of exactly 0.0 or an id of zero or less is rejected.
            if (string.IsNullOrWhiteSpace(appInformation?.AppName) ||
                    appInformation.Version.Equals(0.0) ||
                    appInformation.AppId <= 0)
            {
                // ArgumentNullException is thrown even when appInformation is non-null but one of
                // its values is invalid.
                throw new ArgumentNullException(
                    nameof(appInformation),
                    "No appname, appId or version provided");
            }

            // A language string made up only of whitespace is rejected here along with null and
            // empty strings.
            if (string.IsNullOrWhiteSpace(selectedLanguage))
            {
                throw new ArgumentNullException(
                    nameof(selectedLanguage),
                    "No current language provided");
            }
        }
    }
}
