using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using AlbeLix.Helper;
using AlbeLix.Models;
using MinoDor.View.Controls.LanveNexRegistration;
using CytaLin.Commons.Interfaces;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace MinoDor.Model.LanvenexRegistration
{
    /// <summary>
    /// An activation is bound to the machine: the stored value is a SHA-256 of the machine name, so
    /// a license file copied to another machine does not match.
    /// </summary>
    public class LanvenexRegistration
    {
        /// <summary>
        /// Checks the coupon registration.
        /// </summary>
        public static bool CheckLanvenexRegistration(AppInformation appInfo, string userMail, ICytaLin logger, string alternativeAppName = null)
        {
            // Check if we currently have a valid activation
            if(CheckLicense(appInfo, logger))
                return true;

            var registerWindow = new LanvenexRegistrationWindow(alternativeAppName ?? appInfo.AppName, userMail, logger);
            
            // ShowDialog obviously is no real answer. Its more the logical result of the function if the registration was executed by the user.
            // true -> Dialog was accepted. When we reach this here the registration was done without any exception happend
            var logicalResult = registerWindow.ShowDialog();

            // Save the activation for the function in future
            if(logicalResult.HasValue && logicalResult.Value)
                SaveLicense(appInfo);
            
            return logicalResult.GetValueOrDefault();
        }

        /// <summary>
        /// Checks if the license of the current user is valid or not.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [has valid license]; otherwise, <c>false</c>.
        /// </returns>
        private static bool CheckLicense(AppInformation appInfo, ICytaLin logger)
        {

            // The old single-value file is checked first. When it does not match, it is deleted
            // and the newer file is tried.
            if (CheckOldCbActivation(appInfo, logger))
                return true;

            var licensePath = Path.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(appInfo), "cb.license");
            if (File.Exists(licensePath))
            {
                var lines = File.ReadAllLines(licensePath);
                if (lines.Length > 0)
                {
                    var system = GenerateHashCode();
                    foreach (var line in lines)
                    {
                        // Lines are "version:hash". Only the text after the first colon is
                        // compared, so a line saved under any version is accepted. Lines without a
                        // colon, or starting with one, are skipped.
                        var separatorIndex = line.IndexOf(':');
                        if (separatorIndex > 0)
                        {
                            var license = line.Substring(separatorIndex+1);
                            if (license.Equals(system))
                                return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Saves the license.
        /// </summary>
        private static void SaveLicense(AppInformation appInfo)
        {
            var licensePath = Path.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(appInfo), "cb.license");

            // Only the whole part of the version is stored, for example 3.7 is saved as 3.
            var version = (int) Math.Floor(appInfo.Version);
            var license = GenerateHashCode();

            // Each successful registration appends a line, so repeated registrations add duplicate
            // lines, which CheckLicense tolerates.
            File.AppendAllText(licensePath, $"{version}:{license}" + Environment.NewLine);
        }

        /// <summary>
        /// Check old cb activation
        /// </summary>
        private static bool CheckOldCbActivation(AppInformation appInfo, ICytaLin logger)
        {
            var oldLicenseFilePath = Path.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(appInfo), ".cblicense");
            if (File.Exists(oldLicenseFilePath))
            {
                var license = GenerateHashCode();
                // Trim drops a trailing newline or spaces before the exact comparison.
                var licenseFromFile = File.ReadAllText(oldLicenseFilePath).Trim();

                if (licenseFromFile != license)
                {
                    File.Delete(oldLicenseFilePath);
                    logger?.Info("Invalid license file found and removed.");
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Generates the hash code that identifies the current user.
        /// </summary>
        private static string GenerateHashCode()
        {
            var sha = new SHA256Managed();
            var sha256HashMachineName = sha.ComputeHash(Encoding.ASCII.GetBytes(Environment.MachineName), 0, Encoding.ASCII.GetByteCount(Environment.MachineName));
            // Produces 64 lowercase hex characters, the format both license files store.
            var machineName = sha256HashMachineName.Aggregate(string.Empty, (current, bit) => current + bit.ToString("x2"));
            return machineName;
        }

        // The licence server; a setting may point it elsewhere (a test points it at the stand-in).
        public static string Url = "https://mobile-coupon-manager-api.example";
        private static readonly string _route = "/mobile-reg.php";
        private static readonly string _appNameParameter = "app";
        private static readonly string _codeParameter = "code";
        private static readonly string _mailParameter = "mail";


        internal static async Task<bool> SerialOnlineCheck(string appName, string serial, string email)
        {
            // Empty values are rejected with ArgumentNullException as well.
            if (string.IsNullOrEmpty(appName))
                throw new ArgumentNullException(nameof(appName));
            if (string.IsNullOrEmpty(serial))
                throw new ArgumentNullException(nameof(serial));

            var client = new RestClient(Url);
            var request = new RestRequest(_route, Method.GET);

            request.AddParameter(_appNameParameter, appName, ParameterType.QueryString);
            request.AddParameter(_codeParameter, serial, ParameterType.QueryString);
            // The mail parameter is sent only when an address is given.
            if (!string.IsNullOrEmpty(email))
                request.AddParameter(_mailParameter, email, ParameterType.QueryString);

            var cancellationTokenSource = new System.Threading.CancellationTokenSource();
            var restResponse = await client.ExecuteTaskAsync(request, cancellationTokenSource.Token);

            // Only HTTP 200 with a JSON "result" above 0 counts as valid. Other status codes
            // return false, unless a transport error exists, which is rethrown. A body that is not
            // JSON makes JObject.Parse throw.
            if (restResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                dynamic jsonRestResponse = JObject.Parse(restResponse.Content);
                int result = jsonRestResponse.result;
                if (result > 0)
                    return true;
            }
            else if (restResponse.ErrorException != null)
                throw restResponse.ErrorException;

            return false;
        }
    }
}
