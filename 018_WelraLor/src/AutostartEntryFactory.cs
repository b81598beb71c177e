/*
 * Builds the three kinds of autostart entries after a shared check of the inputs: a scheduled
 * task, a value under the Run registry key, and a startup-folder shortcut. Each public method
 * calls ValidateParameters first and only then constructs the entry, so a null AppInformation
 * fails with ArgumentNullException before its CompanyName is read. The returned entries change
 * nothing on the system until the caller invokes CreateEntry or DeleteEntry on them.
 */
using System;
using WelraLor.Enum;
using WelraLor.Interface;
using WelraLor.Model;
using AlbeLix.Models;

namespace WelraLor
{
    public static class AutostartEntryFactory
    {
        public static AutostartTaskSchedulerEntry GetAutostartTaskSchedulerEntry(
            AppInformation appInformation,
            string name,
            string path,
            string arguments = null,
            string workingDirectory = null,
            string description = null,
            StartTrigger startTrigger = StartTrigger.UserLogin,
            bool allUsers = false,
            bool highestRights = false,
            TimeSpan? delay = null,
            ITimeTrigger timeTrigger = null)
        {
            // This must run before the constructor call below, which reads
            // appInformation.CompanyName. A TimeBased trigger without a timeTrigger is also
            // rejected here.
            ValidateParameters(appInformation, name, path, arguments, startTrigger, allUsers, highestRights, timeTrigger);

            // The company name is passed in the folder parameter, so the task is registered in a
            // Task Scheduler folder of that name rather than in the root.
            var autostartTaskSchedulerEntry = new AutostartTaskSchedulerEntry(appInformation, name, path,
                appInformation.CompanyName, arguments, workingDirectory, description, startTrigger, allUsers,
                highestRights, delay, timeTrigger);

            return autostartTaskSchedulerEntry;
        }

        public static AutostartRegistryEntry GetAutostartRegistryEntry(
            AppInformation appInformation,
            string name,
            string path,
            string arguments = null,
            bool allUsers = false)
        {
            // UserLogin and false are fixed here, so the time-trigger rule in the shared check can
            // never fire for registry or folder entries.
            ValidateParameters(appInformation, name, path, arguments, StartTrigger.UserLogin, allUsers, false);

            var autostartRegistryEntry = new AutostartRegistryEntry(appInformation, name, path, arguments, allUsers);

            return autostartRegistryEntry;
        }

        public static AutostartFolderEntry GetAutostartFolderEntry(
            AppInformation appInformation,
            string name,
            string path,
            string arguments = null,
            string workingDirectory = null,
            bool allUsers = false)
        {
            ValidateParameters(appInformation, name, path, arguments, StartTrigger.UserLogin, allUsers, false);

            var autostartFolderEntry = new AutostartFolderEntry(appInformation, name, path, arguments,
                workingDirectory, allUsers);

            return autostartFolderEntry;
        }

        /// <summary>
        /// Throws ArgumentNullException in four cases: a null appInformation, a null or empty name,
        /// a null or empty path, or TimeBased without a timeTrigger. The admin-rights checks are
        /// made in the entry constructors, not here.
        /// </summary>
        private static void ValidateParameters(
            AppInformation appInformation,
            string name,
            string path,
            string arguments,
            StartTrigger startTrigger,
            bool allUsers,
            bool highestRights,
            ITimeTrigger timeTrigger = null)
        {
            if (appInformation == null)
                throw new ArgumentNullException(nameof(appInformation));
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            if (startTrigger == StartTrigger.TimeBased && timeTrigger == null)
                throw new ArgumentNullException(nameof(timeTrigger), "TimeTrigger has to be set, if startTrigger is StartTrigger.TimeBased");
        }
    }
}
