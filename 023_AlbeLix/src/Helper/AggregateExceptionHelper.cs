using System;
using System.Collections.Generic;

namespace AlbeLix.Helper
{
    public static class AggregateExceptionHelper
    {
        /// <summary>
        /// The exceptions inside an AggregateException, nested ones included; any other exception
        /// by itself; nothing for null.
        /// </summary>
        public static IEnumerable<Exception> GetInnerExceptions(Exception exception)
        {
            if (exception is AggregateException aggregateException)
            {
                return aggregateException.Flatten().InnerExceptions;
            }
            return exception == null ? new Exception[0] : new[] { exception };
        }
    }
}
