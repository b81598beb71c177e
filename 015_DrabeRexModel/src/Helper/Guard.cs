namespace DrabeRex.Model.Helper
{
    using AlbeLix.Models;
    using System;

    /// <summary>
    /// Guard
    /// </summary>
    public static class Guard
    {
        /// <summary>
        /// Throws if null.
        /// </summary>
        /// <param name="objectToCheck">The object to check.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        public static void ThrowIfNull(object objectToCheck, string parameterName)
        {
            // Every guard throws ArgumentNullException, even for range failures, so callers cannot
            // tell failure kinds apart by exception type.
            if (objectToCheck == null) throw new ArgumentNullException(parameterName);
        }

        /// <summary>
        /// Throws if the given string is null or whitespace.
        /// </summary>
        /// <param name="objectToCheck">The object to check.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        public static void ThrowIfNullOrWhitespace(string objectToCheck, string parameterName)
        {
            if (string.IsNullOrWhiteSpace(objectToCheck)) throw new ArgumentNullException(parameterName);
        }

        /// <summary>
        /// Throws if the given int value is 0 or below.
        /// </summary>
        /// <param name="objectToCheck">The object to check.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        public static void ThrowIfNullorLess(int objectToCheck, string parameterName)
        {
            // Zero counts as invalid here; the next guard accepts zero.
            if (objectToCheck <= 0) throw new ArgumentNullException(parameterName);
        }

        /// <summary>
        /// Throws if the given int value is below 0.
        /// </summary>
        /// <param name="objectToCheck">The object to check.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        public static void ThrowIfLessThanNull(int objectToCheck, string parameterName)
        {
            if (objectToCheck < 0) throw new ArgumentNullException(parameterName);
        }

        /// <summary>
        /// Throws if the given int value is out of the bounds of the minValue and maxValue.
        /// </summary>
        /// <param name="objectToCheck">The object to check.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        public static void ThrowIfOutOfBounds(int objectToCheck, int minValue, int maxValue, string parameterName)
        {
            // Both bounds are inclusive: with min 1 and max 99, 1 and 99 pass and 0 and 100 throw.
            if (objectToCheck > maxValue || objectToCheck < minValue) throw new ArgumentNullException(parameterName);
        }

        /// <summary>
        /// Throws if the given string is null, whitespace or no uuid.
        /// </summary>
        /// <param name="objectToCheck">The object to check.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        public static void ThrowIfNoUuid(string objectToCheck, string parameterName)
        {
            // Accepts any string Guid.Parse understands, in any of its formats.
            if (!TelemetryHelper.IsUuid(objectToCheck)) throw new ArgumentNullException(parameterName);
        }

        /// <summary>
        /// Throws if the appInformation or its features member is null.
        /// </summary>
        /// <param name="appInformation">The app information.</param>
        public static void ValidateAppInformation(AppInformation appInformation) 
        {
            ThrowIfNull(appInformation, nameof(appInformation));
            // The features member is checked only after the object itself, so a null object
            // reports its own name.
            ThrowIfNull(appInformation.Features, nameof(appInformation.Features));
        }
    }
}
