using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Management;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows.Input;
using AlbeLix.Models;

namespace AlbeLix.Helper
{
    /// <summary>
    /// Application helper methods to get all necessary directorys etc.
    /// </summary>
    public static class ApplicationHelper
    {
        /// <summary>
        /// Shared by every registration, so the last call to RegisterSingleInstance decides the
        /// parameter passed to the command in WaitOrTimerCallback.
        /// </summary>
        private static object _commandParameter;

        /// <summary>
        /// Creates a app information from the SettingsPropertyCollection (which is from the SettingsProvider)
        /// </summary>
        /// <param name="baseValues">The base values.</param>
        /// <param name="appInformation">The application information.</param>
        /// <returns></returns>
        public static AppInformation CreateAppInformation(SettingsPropertyCollection baseValues, AppInformation appInformation = null)
        {
            var appInfo = appInformation ?? new AppInformation();
            // For each setting whose name matches a writable public AppInformation property, the
            // setting's DefaultValue is converted to the property's type and copied by reflection.
            foreach (SettingsProperty sp in baseValues)
            {
                var property = typeof(AppInformation).GetProperty(sp.Name);
                if (property != null && property.CanWrite)
                {
                    property.SetValue(appInfo, Convert.ChangeType(sp.DefaultValue, property.PropertyType, CultureInfo.InvariantCulture), null);

                    continue;
                }

                // These two names are reached only when AppInformation has no property of the same
                // name, because the reflection match above continues first.
                if (sp.Name.Equals("JenkinsBuildNumber"))
                {
                    appInfo.BuildNumber = sp.DefaultValue as string;
                    continue;
                }

                if (sp.Name.Equals("JenkinsBuildID"))
                {
                    appInfo.BuildId = sp.DefaultValue as string;
                }
            }
            return appInfo;
        }

        /// <summary>
        /// Get the minor version of the string version number.
        /// </summary>
        public static int GetMinorVersion(AppInformation appInformation)
        {
            // Example: 24.01 gives 1 and 24 (shown as 24.00) gives 0.
            var version = appInformation.VersionString;
            string[] versionInternal = null;
            if (version.Contains("."))
            {
                versionInternal = version.Split('.');
            }
            else if (version.Contains(","))
            {
                versionInternal = version.Split(',');
            }

            if (versionInternal == null || versionInternal.Length == 0)
            {
                return 0;
            }

            if (versionInternal.Length == 1)
            {
                return 0;
            }

            return int.Parse(versionInternal[1]);
        }

        /// <summary>
        /// Get the major version of the string version number.
        /// </summary>
        public static int GetMajorVersion(AppInformation appInformation)
        {
            // Example: 3.1 (shown as 3.10) gives 3.
            var version = appInformation.VersionString;
            if (string.IsNullOrWhiteSpace(version))
            {
                return 0;
            }

            string[] versionInternal = null;
            if (version.Contains("."))
            {
                versionInternal = version.Split('.');
            }
            else if (version.Contains(","))
            {
                versionInternal = version.Split(',');
            }

            if (versionInternal == null || versionInternal.Length == 0)
            {
                return 0;
            }

            return int.Parse(versionInternal[0]);
        }

        /// <summary>
        /// Checks if the User is an administrator.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the User is an administrator; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsAdministrator()
        {
            var identity = WindowsIdentity.GetCurrent();
            // A missing identity counts as not an administrator.
            if (identity == null)
            {
                return false;
            }
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Gets the name of the logged in user.
        /// </summary>
        /// <param name="withoutDomain">if set to <c>true</c> its without domain.</param>
        /// <returns></returns>
        public static string GetLoggedInUserName(bool withoutDomain = false)
        {
            string returnValue = null;

            // WMI reports the user logged on to the machine, which can differ from the account
            // this process runs as, the one GetUserName returns.
            var managementClass = new ManagementClass("Win32_ComputerSystem");

            foreach (var managementObject in managementClass.GetInstances())
            {
                var user = (string)managementObject["UserName"];
                if (withoutDomain && user != null)
                {
                    var users = user.Split('\\');
                    returnValue = users[users.Length - 1];
                    break;
                }
                returnValue = user;
                break;
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the name of the currently logged-in user.
        /// </summary>
        public static string GetUserName(bool withoutDomain = false)
        {
            string userName;
            // The Windows identity name usually includes the domain; Environment.UserName has no
            // domain part.
            var identity = WindowsIdentity.GetCurrent();
            if (identity != null)
            {
                userName = identity.Name;
            }
            else
            {
                userName = Environment.UserName;
            }
            if (withoutDomain)
            {
                var users = userName.Split('\\');
                return users[users.Length - 1];
            }
            return userName;
        }

        /// <summary>
        /// Gets the Application Path.
        /// </summary>
        /// <remarks>
        /// This path can be changed, when the installer is not in default setting!
        /// </remarks>
        /// <returns>
        /// Path to the Application.
        /// </returns>
        public static string GetApplicationPath()
        {
            // GetEntryAssembly is null when the entry point is unmanaged. The AppDomain base
            // directory used then normally ends with a separator, while the GetDirectoryName
            // result does not.
            var assembly = Assembly.GetEntryAssembly();
            if(assembly == null)
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }

            return Path.GetDirectoryName(assembly.Location);
        }

        /// <summary>
        /// Gets the application settings path from LocalApplicationData.
        /// </summary>
        public static string GetApplicationJsonSettingsPath(string companyName, string appName)
        {
            return Path.Combine(GetApplicationLocalAppDataPath(companyName, appName), "Settings.json");
        }

        /// <summary>
        /// Gets the application settings path from LocalApplicationData.
        /// </summary>
        public static string GetApplicationJsonSettingsPath(AppInformation appInformation)
        {
            // A null appInformation passes null names on, and the overload below rejects them with
            // NullReferenceException.
            return GetApplicationJsonSettingsPath(appInformation?.CompanyName, appInformation?.AppName);
        }

        /// <summary>
        /// Gets the application settings path from LocalApplicationData.
        /// </summary>
        [Obsolete("Use Json Settings -> GetApplicationJsonSettingsPath(AppInformation appInformation)")]
        public static string GetApplicationSettingsPath(AppInformation appInformation)
        {
            return Path.Combine(GetApplicationLocalAppDataPath(appInformation), "Settings.xml");
        }

        /// <summary>
        /// Gets the local application data path.
        /// </summary>
        /// <param name="appInformation">The application information which contains the app name and company.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">appInformation</exception>
        /// <exception cref="System.NullReferenceException">
        /// CompanyName not set in Appinformation
        /// or
        /// AppName not set in AppInformation
        /// </exception>
        public static string GetApplicationLocalAppDataPath(AppInformation appInformation)
        {
            if (appInformation == null)
            {
                throw new ArgumentNullException(nameof(appInformation));
            }

            if (string.IsNullOrWhiteSpace(appInformation.CompanyName))
            {
                throw new NullReferenceException("CompanyName not set in Appinformation");
            }

            if (string.IsNullOrWhiteSpace(appInformation.AppName))
            {
                throw new NullReferenceException("AppName not set in AppInformation");
            }

            // Both folder levels are created when missing, giving for example
            // LocalApplicationData\Company\App. Every call can therefore create folders on disk.
            var applicationLocalAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appInformation.CompanyName);
            if (!Directory.Exists(applicationLocalAppDataPath))
            {
                Directory.CreateDirectory(applicationLocalAppDataPath);
            }

            applicationLocalAppDataPath = Path.Combine(applicationLocalAppDataPath,
                appInformation.AppName);
            if (!Directory.Exists(applicationLocalAppDataPath))
            {
                Directory.CreateDirectory(applicationLocalAppDataPath);
            }

            return applicationLocalAppDataPath;
        }


        /// <summary>
        /// Gets the local application data path.
        /// </summary>
        public static string GetApplicationLocalAppDataPath(string companyName, string appName)
        {
            if (string.IsNullOrWhiteSpace(companyName))
            {
                throw new NullReferenceException($"{nameof(companyName)} is null or whitespace");
            }

            if (string.IsNullOrWhiteSpace(appName))
            {
                throw new NullReferenceException($"{nameof(appName)} is null or whitespace");
            }

            // Same layout and folder creation as the AppInformation overload, so both overloads
            // return the same path for the same names.
            var applicationLocalAppDataPath =
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), companyName);

            if (!Directory.Exists(applicationLocalAppDataPath))
            {
                Directory.CreateDirectory(applicationLocalAppDataPath);
            }

            applicationLocalAppDataPath = Path.Combine(applicationLocalAppDataPath, appName);
            if (!Directory.Exists(applicationLocalAppDataPath))
            {
                Directory.CreateDirectory(applicationLocalAppDataPath);
            }

            return applicationLocalAppDataPath;
        }


        /// <summary>
        /// Gets the language folder path.
        /// </summary>
        public static string GetLanguageFolderPath(AppInformation appInformation)
        {
            // Path.Combine never returns an empty string here, so the result is always the
            // application folder plus Assets\Languages.
            var assetPath = Path.Combine(GetApplicationPath(), "Assets");
            if (!string.IsNullOrEmpty(assetPath))
            {
                assetPath = Path.Combine(assetPath, "Languages");
            }

            return assetPath;
        }

        /// <summary>
        /// Gets the translator path.
        /// </summary>
        /// <returns></returns>
        public static string GetTranslatorPath()
        {
            return Path.Combine(GetApplicationPath(), "WellaNia.exe");
        }


        /// <summary>
        /// Prevents the application from being run twice. Which could lead to data loos by overwriting the settings from the other instance.
        /// After calling the passed action no further actions should be executed.
        /// </summary>
        /// <param name="name">Use a unique name for the service therefore use the company name and the app name. Or a GUID.</param>
        /// <param name="command">The command which is executed after a secondary instance is detected.</param>
        /// <param name="commandParameter">The command parameter.</param>
        /// <returns></returns>
        public static bool RegisterSingleInstance(string name, ICommand command, object commandParameter)
        {
            // Stored before the handle check so the callback reads it; a later call overwrites it.
            _commandParameter = commandParameter;
            EventWaitHandle eventWaitHandle = null;

            string applicationMutexName = name;
            bool isRunning = false;

            // Opening fails when no event of this name exists yet. This process then creates the
            // event, waits on it, and true is returned. When opening succeeds, the existing event
            // is signalled and false is returned.
            try
            {
                eventWaitHandle = EventWaitHandle.OpenExisting(applicationMutexName);
            }
            catch
            {
                isRunning = true;
            }

            if (isRunning)
            {
                eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, applicationMutexName);
                // The timeout of -1 means wait forever. Because executeOnlyOnce is false, the
                // command runs again on every signal.
                ThreadPool.RegisterWaitForSingleObject(eventWaitHandle, WaitOrTimerCallback, command, -1, false);
                eventWaitHandle.Close();
            }
            else
            {
                // Wakes the wait registered by the other process; AutoReset clears the event after
                // one waiter is released.
                eventWaitHandle.Set();
            }
            return isRunning;
        }

        private static void WaitOrTimerCallback(object command, bool timedOut)
        {
            // Runs on a thread-pool thread, not the UI thread, so the command must marshal any UI
            // work itself.
            if (command != null && ((ICommand)command).CanExecute(_commandParameter))
            {
                ((ICommand)command).Execute(_commandParameter);
            }
        }
    }
}
