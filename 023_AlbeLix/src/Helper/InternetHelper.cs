using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace AlbeLix.Helper
{
    public static class InternetHelper
    {
        /// <summary>
        /// Domains of throwaway mail services.
        /// </summary>
        private static readonly string[] SpamDomains =
        {
            "mailinator.com", "trashmail.com", "yopmail.com", "guerrillamail.com", "10minutemail.com",
            "sharklasers.com", "dispostable.com", "tempmail.com", "throwawaymail.com", "spamgourmet.com"
        };

        private static readonly Regex EmailRegex = new Regex(@"^[A-Za-z0-9._%+\-]+@([A-Za-z0-9\-]+\.)+[A-Za-z]{2,}$", RegexOptions.Compiled);

        /// <summary>
        /// Opens the url in the default browser; a failure to start it is ignored.
        /// </summary>
        public static void OpenUrl(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception)
            {
            }
        }

        public static bool IsEmailValidRegex(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && EmailRegex.IsMatch(email.Trim());
        }

        /// <summary>
        /// True when the mail domain, or a domain it belongs to, is on the list of throwaway mail services.
        /// </summary>
        public static bool IsEmailSpam(string email)
        {
            var domain = email?.Substring(email.LastIndexOf('@') + 1).Trim().ToLowerInvariant();
            return !string.IsNullOrEmpty(domain) && SpamDomains.Any(d => domain == d || domain.EndsWith("." + d));
        }
    }
}
