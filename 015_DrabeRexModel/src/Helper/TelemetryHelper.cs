namespace DrabeRex.Model.Helper
{
    using CytaLin.Commons.Interfaces;
    using RestSharp;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Basic TelemetryHelper
    /// </summary>
    public static class TelemetryHelper
    {
        /// <summary>
        /// Converts the DateTime to an ISO 8601 string. Returns null if null.
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static string ConvertDateTimeToIso8601String(DateTime? dateTime)
        {
            // The literal 'T' and zzz give an offset such as +02:00; a null input gives null.
            return dateTime?.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the res of the date time function. Returns current time if null.
        /// </summary>
        /// <param name="eventDate"></param>
        /// <returns></returns>
        public static DateTime GetDateTime(DateTime? eventDate)
        {
            // Null falls back to local now, not UTC.
            var date = DateTime.Now;
            if (eventDate != null)
            {
                // Get the value
                date = eventDate.Value;
            }

            return date;
        }

        /// <summary>
        /// Checks if the given string is not null and an uuid.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static bool IsUuid(string userId)
        {
            // Not null or similar
            if (string.IsNullOrWhiteSpace(userId)) return false;

            try
            {
                // Checks if the given value is an uuid
                var validGuid = Guid.Parse(userId);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Check if retry after header exists
        /// </summary>
        /// <param name="headers">header list</param>
        /// <returns>True if header exists, false if not</returns>
        public static bool RetryAfterHeaderExists(IList<Parameter> headers)
        {
            // Header names are compared case-sensitively, so "retry-after" is not found; a null
            // list throws.
            return headers.FirstOrDefault(x => x.Name == "Retry-After") != null;
        }

        /// <summary>
        /// Retrieves the "Retry-after" header value
        /// </summary>
        /// <param name="headers">header list</param>
        /// <param name="defaultValue">default settings in milliseconds</param>
        /// <param name="logger">Logger to log errors</param>
        /// <returns>The retry-after info</returns>
        public static DateTime GetRetryAfterHeaderValue(IList<Parameter> headers, int defaultValue, ICytaLin logger)
        {
            Parameter retryAfter = headers.FirstOrDefault(x => x.Name == "Retry-After");
            if (retryAfter == null)
            {
                // The default is in milliseconds, unlike the header, whose number is in seconds.
                return DateTime.Now.AddMilliseconds(defaultValue);
            }

            // The cast assumes the header value is a string.
            string retryAfterValue = (string)retryAfter.Value;

            // Retry-After header two possible values: 
            // - an integer representing seconds
            // - date time with pattern, ex. Wed, 21 Oct 2015 07:28:00 GMT
            if (!string.IsNullOrWhiteSpace(retryAfterValue) && int.TryParse(retryAfterValue, out int iRetryAfterValue))
            {
                // Integer representing seconds
                return DateTime.Now.AddSeconds(iRetryAfterValue);
            }

            try
            {
                // DateTime pattern
                return DateTime.ParseExact(retryAfterValue, "ddd, dd MMM yyyy HH:mm:ss 'GMT'", CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AssumeUniversal);
            }
            catch (Exception exc)
            {
                // something went wrong, set back to default
                logger?.Error("Error while getting retryAfter value (" + retryAfter.Value + ")", exc);
                // Any unparseable value falls back to the default delay instead of failing the
                // upload path.
                return DateTime.Now.AddMilliseconds(defaultValue);
            }
        }
    }
}
