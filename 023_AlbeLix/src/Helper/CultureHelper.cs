using System;
using System.Globalization;
using System.Linq;

namespace AlbeLix.Helper
{
    public static class CultureHelper
    {
        /// <summary>
        /// True when the name, for example "de" or "de-AT", names a culture this system knows.
        /// </summary>
        public static bool IsCultureExist(string name)
        {
            return !string.IsNullOrWhiteSpace(name)
                && CultureInfo.GetCultures(CultureTypes.AllCultures).Any(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
