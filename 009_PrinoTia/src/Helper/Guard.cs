/*
 * Argument checks that throw ArgumentNullException with the given parameter name. The whitespace
 * check throws that same type for empty or blank strings, and ValidateAppInformation applies the
 * null check to the object and then to its Features.
 */
using System;
using AlbeLix.Models;

namespace PrinoTia.Helper
{
    public static class Guard
    {
        public static void ThrowIfNull(
            object objectToCheck,
            string parameterName
        )
        {
            if (objectToCheck == null) throw new ArgumentNullException(parameterName);
        }

        public static void ThrowIfNullOrWhitespace(
            string objectToCheck,
            string parameterName)
        {
            if (string.IsNullOrWhiteSpace(objectToCheck)) throw new ArgumentNullException(parameterName);
        }

        public static void ValidateAppInformation(AppInformation appInformation)
        {
            ThrowIfNull(appInformation, nameof(appInformation));

            ThrowIfNull(appInformation.Features, "Features");
        }
    }
}
