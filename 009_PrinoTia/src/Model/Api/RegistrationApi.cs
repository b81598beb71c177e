using System;
using System.Linq;
using System.Threading.Tasks;
using AbApi.Model.Api;
using AbApi.Model.DataTransferObjects;
using AlbeLix.Models;
using AlbeLix.Helper;
using Version = AbApi.Model.DataTransferObjects.Version;
using User = AbApi.Model.DataTransferObjects.User;
using ZalneTix.Serialization;
using System.IO;
using System.Globalization;
using System.Threading;

namespace PrinoTia.Model.Api
{
    public static class RegistrationApi
    {
        #region fields
        /// <summary>
        /// Resolves to LocalApplicationData\Obrotia\.data; the const used here may be declared
        /// further down.
        /// </summary>
        public static readonly string UserIdFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotia", UserIdZipFile);

        public const int RegistrationVersion = 2;

        private const string UserIdFileName = "ui.xml";

        private const string UserIdZipFile = ".data";

        private const string Password = "userdata_entries";

        private const string Obrotia = "Obrotia";

        private static AbApi.Model.DataTransferObjects.Registration _registration;

        #endregion

        #region methods

        public static async Task<bool> TrackPrograms (AppInformation appInformation, CultureInfo cultureInfo)
        {
            // All known programs are sent; the tracked flags are only set after the service call
            // succeeds.
            var success = await AbApi.Model.Api.RegistrationApi.TrackPrograms(GetUser(), Registration.Programs, appInformation, cultureInfo, false);
            if (!success) return false;

            bool shouldStoreRegistration = false;
            var versions = from program in Registration.Programs
                           from version in program.InstallationDates.Values
                           select version;
            foreach (var version in versions)
            {
                //If we just marked at least one version to be tracked, we have to store our updated values to file
                if (version.IsTracked == false)
                {
                    shouldStoreRegistration = true;
                }
                version.IsTracked = true;
            }
            // The file is rewritten only when at least one flag actually changed.
            if (shouldStoreRegistration == true)
            {
                StoreRegistration();
            }
            return true;
        }

        /// <summary>
        /// Checks whether a given programm has expired
        /// </summary>
        /// <param name="appInformation"></param>
        /// <param name="days">grace period in days</param>
        /// <param name="ignoreMajorVersion">set to true to ignore the major version string</param>
        /// <returns>True if program expired</returns>
        public static bool HasProgramExpired(AppInformation appInformation, int days = 30, bool ignoreMajorVersion = false)
        {
            //Just call GetDaysUntilProgramExpires and check if value is negative
            return RegistrationApi.GetDaysUntilProgramExpires(appInformation, days, ignoreMajorVersion) < 0;
        }

        /// <summary>
        /// Returns days since installation. If the current programm was not installed yet, this method will register the programm (and set the date to today)
        /// </summary>
        /// <returns></returns>
        /// <param name="appInformation">appInformation</param>
        /// <param name="ignoreMajorVersion">set to true to ignore the major version string</param>
        public static int GetDaysSinceInstallation(AppInformation appInformation, bool ignoreMajorVersion = false)
        {
            if (appInformation == null || string.IsNullOrWhiteSpace(appInformation.AppId) ||
                string.IsNullOrWhiteSpace(appInformation.Version))
            {
                throw new ArgumentException("appInformation not valid");
            }

            if (GetProgramById(appInformation.AppId) == null)
            {
                // Only an unknown AppId is registered here; a new version of a known program is
                // not added, so its days come from older matching versions or fall back to today.
                RegisterProgram(appInformation);
            }

            // Looked up again because StoreRegistration inside RegisterProgram cleared the cache,
            // so this reloads the program from the file.
            var program = GetProgramById(appInformation.AppId);
            var currentVersion = AbApi.Model.Api.RegistrationApi.CreateVersion(appInformation);

            DateTime installationDateToUse = DateTime.MaxValue;
            foreach (var version in program.InstallationDates.Values)
            {
                //This should really not happen!
                if (version.InstallationTime == DateTime.MinValue)
                    continue;

                // Without ignoreMajorVersion only entries with the same major count, e.g. an
                // install of major 3 ten days ago gives 0 days for major 4.
                if (!ignoreMajorVersion && currentVersion.Major != version.Major)
                    continue;

                //We would like to find the smallest installation time, for this version (depending on ignoreMajorVersion)
                if (version.InstallationTime.Ticks < installationDateToUse.Ticks)
                {
                    installationDateToUse = version.InstallationTime;
                }

            }

            //In case nothing was found -> take today as installation date
            if (installationDateToUse == DateTime.MaxValue)
            {
                installationDateToUse = DateTime.Now;
            }

            var timeSpan = DateTime.Now - installationDateToUse;
            // Days truncates, so 2 days 23 hours counts as 2.
            return timeSpan.Days;
        }

        /// <summary>
        /// Returns remaining days until program expires. If the current programm was not installed yet, this method will register the programm (and set the date to today)
        /// </summary>
        /// <param name="appInformation"></param>
        /// <param name="days">Grace perido in days</param>
        /// <param name="ignoreMajorVersion"></param>
        /// <returns></returns>
        public static int GetDaysUntilProgramExpires(AppInformation appInformation, int days = 30, bool ignoreMajorVersion = false)
        {
            if (appInformation == null || string.IsNullOrWhiteSpace(appInformation.AppId) ||
                             string.IsNullOrWhiteSpace(appInformation.Version))
            {
                throw new ArgumentException("appInformation not valid");
            }

            if (!appInformation.Features.Expires)
            {
                // int.MaxValue keeps HasProgramExpired false for programs that never expire.
                return int.MaxValue;
            }
            var daysSinceInstall = GetDaysSinceInstallation(appInformation, ignoreMajorVersion);

            // With days = 30 and 12 days since install this gives 18; on day 30 it gives 0, which
            // is not yet expired, and on day 31 it gives -1.
            return days - daysSinceInstall;
        }

        /// <summary>
        /// Registers a program in database, important: The appInformation.Version will be used as installation date for this program!
        /// </summary>
        /// <param name="appInformation"></param>
        public static void RegisterProgram(AppInformation appInformation)
        {
            // Unlike the day-counting methods, Affiliate must be set too, so an unknown program
            // without it makes GetDaysSinceInstallation throw.
            if (appInformation == null || string.IsNullOrWhiteSpace(appInformation.AppId) ||
                string.IsNullOrWhiteSpace(appInformation.Affiliate) || string.IsNullOrWhiteSpace(appInformation.Version))
            {
                throw new ArgumentException("appInformation not valid");
            }

            AddProgramVersion(appInformation.AppName, appInformation.AppId, AbApi.Model.Api.RegistrationApi.CreateVersion(appInformation));
            StoreRegistration();
        }

        /// <summary>
        /// Checks whether local obrotia data contains an email
        /// </summary>
        /// <returns></returns>
        public static bool HasLocalEmail()
        {
            return !string.IsNullOrWhiteSpace(GetUser().Email);
        }

        /// <summary>
        /// Returns the current user object, whereas the e-mail is only set if the user ever registered their e-mail
        /// </summary>
        /// <returns></returns>
        public static AbApi.Model.DataTransferObjects.User GetUser()
        {
            var registration = Registration;
            return registration.User;
        }

        /// <summary>
        /// Registers a user
        /// </summary>
        /// <param name="user"></param>
        /// <exception cref="ArgumentException"></exception>
        public static bool UpdateOrRegisterUser(User user)
        {
            if (user == null)
            {
                throw new ArgumentException("parameter: User not valid");

            }
            var localUser = GetUser();
            bool isValid = false;
            // With no stored user the incoming user is taken whole, even with blank fields.
            if (localUser == null)
            {
                localUser = user;
                isValid = true;
            }
            else
            {
                // For an existing user only non-blank values overwrite; a blank value never clears
                // a stored field.
                if (!string.IsNullOrWhiteSpace(user.Email))
                {
                    isValid = true;
                    localUser.Email = user.Email;
                }

                if (!string.IsNullOrWhiteSpace(user.FirstName))
                {
                    isValid = true;
                    localUser.FirstName = user.FirstName;
                }

                if (!string.IsNullOrWhiteSpace(user.LastName))
                {
                    isValid = true;
                    localUser.LastName = user.LastName;
                }
            }
            //No valid values sent
            if (isValid == false)
                return false;

            // localUser comes from the cached registration, so this assignment and the following
            // write act on the same object.
            Registration.User = localUser;
            StoreRegistration();
            return true;
        }


        private static AbApi.Model.DataTransferObjects.Registration LoadRegistration()
        {
            var returnValue = (AbApi.Model.DataTransferObjects.Registration)ZipedXmlSerializationHelper.DeserializeFromFileInZip(typeof(AbApi.Model.DataTransferObjects.Registration), UserIdFileName,
                UserIdFilePath, Password);
            // Callers then work with an empty registration instead of null.
            if (returnValue == null)
                return new AbApi.Model.DataTransferObjects.Registration();
            return returnValue;
        }

        internal static void StoreRegistration()
        {
            // The named mutex is shared by every process that uses this name, so reads and writes
            // of the file are serialized across running programs.
            using (Mutex mutex = new Mutex(false, "AbCore.PrinoTia"))
            {
                if (!mutex.WaitOne())
                    return;
                // This reads Registration, whose getter takes the same named mutex again on this
                // thread; a Windows mutex is re-entrant, so this does not block.
                ZipedXmlSerializationHelper.SerializeToFileInZip(Registration, UserIdFileName,
                                UserIdFilePath, Password);
                //We invalidate the Registration object, since the user might change his serial number on the file system
                _registration = null;
                mutex.ReleaseMutex();
            }


        }

        internal static AbApi.Model.DataTransferObjects.Registration Registration
        {
            get
            {
                using (Mutex mutex = new Mutex(false, "AbCore.PrinoTia"))
                {
                    if (!mutex.WaitOne())
                        return null;

                    var returnValue = _registration ?? (_registration = LoadRegistration());
                    // While the stored Version is below 2, each run of the getter sets every
                    // IsTracked flag to false, so the next TrackPrograms call reports all installs
                    // to the service.
                    if (_registration.Version < 2)
                    {
                        //Find all existing versions that don't have the new attribute "tracked", initialize them to false
                        //In that way, the next program which is about to update, will register itself & reinitalize all other programs as not registered
                        var versions = from program in _registration.Programs
                                       from version in program.InstallationDates.Values
                                       select version;
                        foreach (var version in versions)
                        {
                            version.IsTracked = false;
                        }
                    }

                    mutex.ReleaseMutex();
                    return returnValue;
                }
            }
        }

        /// <summary>
        /// Returns a program by ID if it exists
        /// </summary>
        /// <param name="appId"></param>
        /// <returns></returns>
        public static Program GetProgramById(string appId)
        {
            return Registration.Programs.FirstOrDefault(tmp => tmp.AppId == appId);
        }

        /// <summary>
        /// Adds a program version. If program already exists, it will be updated
        /// </summary>
        /// <param name="name"></param>
        /// <param name="appId"></param>
        /// <param name="version"></param>
        private static Program AddProgramVersion(string name, string appId, Version version)
        {
            var program = GetProgramById(appId);
            //Program already exists
            if (program != null)
            {
                // Versions are keyed by their string form; an existing key is left as is, so the
                // first install time of that version is kept.
                if (program.InstallationDates.ContainsKey(version.ToString()))
                {
                    return program;
                }
                program.InstallationDates.Add(version.ToString(), version);
            }
            else
            {
                program = new Program()
                {
                    Name = name,
                    AppId = appId
                };
                program.InstallationDates.Add(version.ToString(), version);
                Registration.Programs.Add(program);
            }

            return program;
        }

        /// <summary>
        /// Checks whether specific program version is registered
        /// </summary>
        /// <param name="appInformation"></param>
        /// <param name="program"></param>
        /// <returns></returns>
        internal static Version GetRegisteredVersionForProgram(AppInformation appInformation, Program program)
        {
            if (program == null)
            {
                return null;
            }

            var version = AbApi.Model.Api.RegistrationApi.CreateVersion(appInformation);
            // On a hit the stored entry replaces the fresh one, so the caller gets the saved
            // install time and tracked flag.
            if (!program.InstallationDates.TryGetValue(version.ToString(), out version))
            {
                //Not registered
                return null;

            }

            return version;
        }
        #endregion

        /// <summary>
        /// Checks whether email is valid & not SPAM
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            // The length check and pattern check run before the spam check.
            if (email.Length < 7)
            {
                return false;
            }

            if (!InternetHelper.IsEmailValidRegex(email))
            {
                return false;
            }

            if (InternetHelper.IsEmailSpam(email))
            {
                return false;
            }

            return true;
        }
    }
}
