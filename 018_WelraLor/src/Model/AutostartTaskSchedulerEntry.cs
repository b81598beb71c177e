/*
 * Describes one Windows scheduled task that starts the program at boot, at user logon, or on a
 * calendar schedule, and hands all Task Scheduler work to the static TaskScheduler class. The
 * constructor validates the inputs and enforces admin rights for boot tasks, all-users tasks and
 * the highest run level. It then appends the -autorun flag and stores everything. Later calls pass
 * the stored name and folder to TaskScheduler, which looks the task up again each time.
 */
using System;
using System.Security;
using WelraLor.Enum;
using WelraLor.Interface;
using AlbeLix.Helper;
using AlbeLix.Models;

namespace WelraLor.Model
{
    public class AutostartTaskSchedulerEntry : IAutostartEntry
    {
        /// <summary>
        /// The task name with the AppId appended. Together with _folder it identifies the task for
        /// lookup, creation and deletion.
        /// </summary>
        private readonly string _name;
        /// <summary>
        /// The Task Scheduler folder; a null or whitespace value means the root folder inside
        /// TaskScheduler.
        /// </summary>
        private readonly string _folder;
        private readonly StartTrigger _startTrigger;
        private readonly string _path;
        private readonly string _arguments;
        private readonly string _workingDirectory;
        private readonly string _description;
        private readonly bool _allUsers;
        private readonly bool _highestRights;
        private readonly TimeSpan? _delay;
        /// <summary>
        /// Filled from AppInformation.AppName and written as the task's author.
        /// </summary>
        private readonly string _author;
        private readonly ITimeTrigger _timeTrigger;

        public AutostartTaskSchedulerEntry(
                AppInformation appInformation,
                string name,
                string path,
                string folder = null,
                string arguments = null,
                string workingDirectory = null,
                string description = null,
                StartTrigger startTrigger = StartTrigger.UserLogin,
                bool allUsers = false,
                bool highestRights = false,
                TimeSpan? delay = null,
                ITimeTrigger timeTrigger = null)
        {
            if (appInformation == null) throw new ArgumentNullException(nameof(appInformation));
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException(nameof(path));

            if (startTrigger == StartTrigger.TimeBased && timeTrigger == null)
                throw new ArgumentNullException(nameof(timeTrigger),
                    "TimeTrigger has to be set, if startTrigger is StartTrigger.TimeBased");

            // Boot tasks need admin rights whatever the other settings are;
            // TaskScheduler.AddBootTask checks this again when the entry is created.
            if (!ApplicationContextHelper.IsAdministrator() && startTrigger == StartTrigger.Boot)
                throw new SecurityException("To add a task that will be started at boot time admin rights are needed");

            if (!ApplicationContextHelper.IsAdministrator() & allUsers)
                throw new SecurityException("To add a task for all users the program needs admin rights");

            if (!ApplicationContextHelper.IsAdministrator() & highestRights)
                throw new SecurityException("To add a task with highest rights the program needs admin rights");

            if (string.IsNullOrEmpty(arguments))
                arguments = "-autorun";
            else
                arguments += " -autorun";
            
            // add the AppId to the entry name so that it can be distinguished from the entries of de app installations
            _name = name + "_" + appInformation.AppId;

            _folder = folder;
            _startTrigger = startTrigger;
            _path = path;
            _arguments = arguments;
            _workingDirectory = workingDirectory;
            _description = description;
            _allUsers = allUsers;
            _highestRights = highestRights;
            _delay = delay;
            _author = appInformation.AppName;
            _timeTrigger = timeTrigger;
        }

        public bool IsAutostartEnabled => TaskScheduler.IsTaskExisting(_name, _folder);

        public void CreateEntry()
        {
            // Exactly one branch runs, for Boot, UserLogin or TimeBased; any other trigger value
            // creates nothing. A task that already exists is left unchanged by TaskScheduler.
            if (_startTrigger == StartTrigger.Boot)
                TaskScheduler.AddBootTask(_name, _folder, _author, _description, _path, _arguments, _workingDirectory,
                    _highestRights, _delay);

            // Only the logon task receives _allUsers. For boot and time-based tasks the flag
            // affects only the admin check in the constructor.
            if (_startTrigger == StartTrigger.UserLogin)
                TaskScheduler.AddUserLoginTask(_name, _folder, _author, _description, _path, _arguments,
                    _workingDirectory, _highestRights, _allUsers, _delay);

            if (_startTrigger == StartTrigger.TimeBased)
                TaskScheduler.AddTimeBasedTask(_name, _folder, _author, _description, _path, _arguments, _workingDirectory,
                    _highestRights, _delay, _timeTrigger);
        }

        public void DeleteEntry()
        {
            // When the task is not found, nothing is called, so deleting twice does no harm.
            if (IsAutostartEnabled) TaskScheduler.DeleteTask(_name, _folder);
        }

        /// <summary>
        /// Returns null when no single task with this exact name exists in the folder.
        /// </summary>
        public DateTime? GetNextRun()
        {
            return TaskScheduler.GetNextRun(_name, _folder);
        }
    }
}
