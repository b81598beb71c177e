/*
 * Decides whether the app counts as registered on this machine and, if it does not, asks the user
 * through a registration window. A license is a SHA-256 hash of the machine name. It is accepted
 * either as the whole content of a .cblicense file or as any "version:hash" line of a cb.license
 * file in the app's local data folder. A successful dialog appends a new line to cb.license.
 * SerialOnlineCheck sends app name, serial and optional mail to a web service and treats a
 * positive "result" field as valid.
 */
using AlbeLix.Helper;
using AlbeLix.Models;
using MinoDor.View.Controls.LanveNexRegistration;
using CytaLin.Commons.Interfaces;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MinoDor.Model.LanvenexRegistration
{
    public class LanvenexRegistration
    {
        /// <summary>
        /// Base address and route of the endpoint that SerialOnlineCheck calls; the three parameter
        /// names below are sent as query string keys.
        /// </summary>
        private static readonly string _url = "https://mobile-coupon-manager-api.obrotia.example";
        private static readonly string _route = "/mobile-reg.php";

        private static readonly string _appNameParameter = "app";
        private static readonly string _codeParameter = "code"; 
        private static readonly string _mailParameter = "mail";

        /// <summary>
        /// Returns true at once when a stored license matches. Otherwise it shows the window
        /// modally, with alternativeAppName replacing the displayed name, and saves a license only
        /// on a true dialog result. A null dialog result counts as false.
        /// </summary>
        public static bool CheckLanvenexRegistration(AppInformation appInfo, string userMail, ICytaLin logger, string alternativeAppName = null)
        {
            if (CheckLicense(appInfo, logger))
                return true;

            var window = new LanvenexRegistrationWindow(alternativeAppName ?? appInfo.AppName, userMail, logger);
            var result = window.ShowDialog();

            if (result.HasValue && result.Value)
                SaveLicense(appInfo);

            return result ?? false;
        }

        private static bool CheckLicense(AppInformation appInfo, ICytaLin logger)
        {
            // A matching .cblicense file is accepted before cb.license is read; a non-matching one
            // is deleted inside CheckOldCbActivation.
            if (CheckOldCbActivation(appInfo, logger)) return true; 

            var filePath = Path.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(appInfo), "cb.license");
            if (!File.Exists(filePath)) return false;
            
            var lines = File.ReadAllLines(filePath);
            if (lines.Length == 0) return false;

            //hashcode ermitteln 
            var hashCode = GenerateHashCode();

            foreach (var line in lines)
            {
                var pos = line.IndexOf(':');
                // Skips lines with no colon or with a colon at the start; in "3:<hash>" only the
                // text after the first colon is compared.
                if (pos <= 0) continue;

                var compareCode = line.Substring(pos + 1);

                // The comparison is case-sensitive and matches the lowercase hex from
                // GenerateHashCode; one matching line is enough, and the version prefix is not
                // checked.
                if (compareCode.Equals(hashCode))
                    return true;
            }

            return false;
        }
        
        private static void SaveLicense(AppInformation appInfo)
        {
            var filePath = Path.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(appInfo), "cb.license");
            // The version is floored to a whole number, so 2.7 is written as 2; lines are
            // appended, so each save adds another entry.
            var versionNumber = (int)Math.Floor(appInfo.Version);
            var hashCode = GenerateHashCode();
            
            File.AppendAllText(filePath, $"{versionNumber}:{hashCode}" + Environment.NewLine);
        }

        private static bool CheckOldCbActivation(AppInformation appInfo, ICytaLin logger)
        {
            var filePath = Path.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(appInfo), ".cblicense");
            if (!File.Exists(filePath)) return false;

            var hashCode = GenerateHashCode();

            // The file must hold exactly the hash after whitespace is trimmed; any other content
            // gets the file deleted and false returned.
            if (File.ReadAllText(filePath).Trim() != hashCode)
            {
                File.Delete(filePath);
                logger?.Info("Invalid license file found and removed.");
            }
            else
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hashes the ASCII bytes of the machine name with SHA-256 and returns 64 lowercase hex
        /// characters, which ties the license to the computer name; ASCII encoding turns non-ASCII
        /// characters into '?'.
        /// </summary>
        private static string GenerateHashCode()
        {
            var hashObj = new SHA256Managed();
            var hash = hashObj.ComputeHash(Encoding.ASCII.GetBytes(Environment.MachineName), 0, Encoding.ASCII.GetByteCount(Environment.MachineName));
            var result = hash.Aggregate(string.Empty, (current, bit) => current + bit.ToString("x2"));

            return result;
        }

        /// <summary>
        /// Throws ArgumentNullException for an empty app name or serial; an empty email is left out
        /// of the query. Returns true only for HTTP 200 with a JSON body whose result is above
        /// zero. A transport error is rethrown, and any other status returns false.
        /// </summary>
        internal static async Task<bool> SerialOnlineCheck(string appName, string serial, string email)
        {
            if (string.IsNullOrEmpty(appName)) throw new ArgumentNullException(nameof(appName));
            if (string.IsNullOrEmpty(serial)) throw new ArgumentNullException(nameof(serial));

            var client = new RestClient(_url);

            var request = new RestRequest(_route, Method.GET);
            request.AddParameter(_appNameParameter, appName, ParameterType.QueryString);
            request.AddParameter(_codeParameter, serial, ParameterType.QueryString);
            if (!string.IsNullOrEmpty(email))
                request.AddParameter(_mailParameter, email, ParameterType.QueryString);

            var cancellationTokenSource = new CancellationTokenSource();
            var response = await client.ExecuteTaskAsync(request, cancellationTokenSource.Token);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                // The body is parsed as JSON and its "result" value converted to int; a value of 0
                // or less means the serial is rejected.
                dynamic jsonRestResponse = JObject.Parse(response.Content);
                int result = jsonRestResponse.result;
                if (result > 0)
                    return true;
            }
            else if (response.ErrorException != null)
            {
                throw response.ErrorException;
            }

            return false;
        }
    }
}
