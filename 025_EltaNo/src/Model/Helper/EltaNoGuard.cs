/*
 * Argument checks that throw ArgumentNullException carrying the given parameter name;
 * ValidateAppInformation chains two of them so an AppInformation and its Features are both present
 * before use.
 */
using AlbeLix.Models;
using System;

namespace EltaNo.Model.Helper
{
    public static class EltaNoGuard
    {
        public static void ThrowIfNull(object objectToCheck, string parameterName)
        {
            if (objectToCheck == null)
            {
                throw new ArgumentNullException(parameterName);
            }
        }

        /// <summary>
        /// Empty or whitespace-only strings also raise ArgumentNullException, not
        /// ArgumentException.
        /// </summary>
        public static void ThrowIfNullOrWhitespace(string objectToCheck, string parameterName)
        {
            if (string.IsNullOrWhiteSpace(objectToCheck))
            {
                throw new ArgumentNullException(parameterName);
            }
        }

        public static void ValidateAppInformation(AppInformation appInformation)
        {
            ThrowIfNull(appInformation, "appInformation");
            ThrowIfNull(appInformation.Features, "Features");
        }
    }
}
