/*
 * Represents an autostart program registered as a Windows Task Scheduler task, managed through
 * TaskService from Microsoft.Win32.TaskScheduler. The constructor derives Status from the enabled
 * flag and from the delay of the first trigger. Exists, Delete, ChangeStatus and CreateTask each
 * open their own TaskService and choose the same folder: the root when no folder path is set, on
 * Windows XP, or when the scheduler supports version 1.2 or lower, and otherwise the named folder.
 * A task is found by its exact name within that folder. Changing the start user is not supported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using VelneRa.Base;
using VelneRa.Enums;
using VelneRa.Helpers;
using VelneRa.Interfaces;
using VelneRa.Models.TaskTriggerHelper.Interfaces;
using Microsoft.Win32.TaskScheduler;

namespace VelneRa.Models
{
    public class TaskSchedulerEntry : AutostartEntryBase
    {
        /// <summary>
        /// Start time applied as StartBoundary to every trigger when the task is created. The
        /// constructor never stores a time in the past.
        /// </summary>
        public DateTime DateTime
        {
            get;
        }

        private bool _higherRights;
        public bool HigherRights
        {
            get => _higherRights;
            set
            {
                _higherRights = value;
                OnPropertyChanged(nameof(HigherRights));
            }
        }

        private string _taskSchedulerFolderPath;
        public string TaskSchedulerFolderPath
        {
            get => _taskSchedulerFolderPath;
            set
            {
                _taskSchedulerFolderPath = value;
                OnPropertyChanged(nameof(TaskSchedulerFolderPath));
            }
        }

        /// <summary>
        /// Triggers handed in by the constructor. GeTaskTrigger and the Delayed status look only at
        /// the first one.
        /// </summary>
        private readonly List<ITaskTrigger> _taskTriggers;

        public TaskSchedulerEntry(StartUser user, string name, string entryPath, bool enabled, string path, string arguments, bool higherRights, List<ITaskTrigger> taskTriggers, DateTime dateTime)
        {
            AutorunType = AutorunType.TaskScheduler;
            Name = name;
            // Assigned to the field, so no change notification is raised while the object is
            // built.
            _taskSchedulerFolderPath = entryPath;
            _taskTriggers = taskTriggers;

            if (!enabled)
            {
                Status = Status.Deactivated;
            }
            else if (taskTriggers != null && (taskTriggers.Count > 0) && (taskTriggers[0] != null) && (taskTriggers[0].GetTrigger() is ITriggerDelay triggerDelayTrigger) && triggerDelayTrigger.Delay.Ticks > 0)
            {
                Status = Status.Delayed;
            }
            else
            {
                Status = Status.Activated;
            }
            Path = path;
            Arguments = arguments;
            HigherRights = higherRights;
            StartUser = user;
            Location = Location.TaskScheduler;
            // A past date is replaced by the current time. A value of yesterday becomes now, while
            // a later value is kept as given.
            DateTime = ((dateTime >= System.DateTime.Now) ? dateTime : System.DateTime.Now);
        }

        public ITaskTrigger GeTaskTrigger()
        {
            // Returns the first trigger, or null when the list is empty.
            if (_taskTriggers.Count > 0)
            {
                return _taskTriggers[0];
            }
            return null;
        }

        public override bool Exists
        {
            get
            {
                using (TaskService tasks = new TaskService())
                {
                    TaskFolder folder;
                    if (string.IsNullOrWhiteSpace(_taskSchedulerFolderPath) || (WindowsVersionInfo.Version == WindowsVersion.WinXP) || (tasks.HighestSupportedVersion <= new Version(1, 2)))
                        folder = tasks.RootFolder;
                    else
                        folder = tasks.GetFolder(_taskSchedulerFolderPath);
                    if (folder != null)
                    {
                        // The escaped, anchored pattern matches Name literally and completely, so
                        // a.b matches neither aXb nor a.b2. A null Name becomes an empty pattern.
                        Regex regex = new Regex($"^{Regex.Escape(Name ?? "")}$");
                        TaskCollection collection = folder.GetTasks(regex);
                        // Reports existence only when exactly one task in the folder matches.
                        if ((collection != null) && collection.Count == 1)
                            return true;
                    }
                }
                return false;
            }
        }

        public override void Create()
        {
            if (string.IsNullOrEmpty(Name))
                Name = System.IO.Path.GetFileNameWithoutExtension(Path);
            if (!Exists)
                CreateTask(_taskTriggers, Name, TaskSchedulerFolderPath, "some User", "some Descrption", HigherRights, Path, DateTime, Arguments);
        }

        public override void Delete()
        {
            using (TaskService tasks = new TaskService())
            {
                TaskFolder folder;
                if (string.IsNullOrWhiteSpace(_taskSchedulerFolderPath) || (WindowsVersionInfo.Version == WindowsVersion.WinXP) || (tasks.HighestSupportedVersion <= new Version(1, 2)))
                    folder = tasks.RootFolder;
                else
                    folder = tasks.GetFolder(_taskSchedulerFolderPath);
                if (folder != null)
                    folder.DeleteTask(Name, false);
            }
        }

        public override void ChangeStatus(Status newStatus)
        {
            if (Status == newStatus)
                return;

            using (var tasks = new TaskService())
            {
                TaskFolder folder = null;
                if (string.IsNullOrWhiteSpace(_taskSchedulerFolderPath) || (WindowsVersionInfo.Version == WindowsVersion.WinXP) || (tasks.HighestSupportedVersion <= new Version(1, 2)))
                    folder = tasks.RootFolder;
                else
                    folder = tasks.GetFolder(_taskSchedulerFolderPath);
                if (folder != null)
                {
                    var regex = new Regex($"^{Regex.Escape(Name ?? "")}$");
                    var collection = folder.GetTasks(regex);
                    if ((collection != null) && collection.Count == 1)
                    {
                        var task = collection[0];
                        var _ = task.Definition;
                        // Activated and Delayed both enable the task, because the delay is stored
                        // in the trigger and not in the enabled flag.
                        if (newStatus == Status.Activated || newStatus == Status.Delayed)
                        {
                            // ENABLE
                            task.Enabled = true;
                        }
                        else
                        {
                            // Any status other than Activated or Delayed disables the task.
                            task.Enabled = false;
                        }
                    }
                }
            }
        }

        public override void ChangeStartUser(StartUser newStartUser)
        {
            throw new NotSupportedException("ChangeStartUser is not supported for TaskScheduler");
        }

        public override IAutostartEntry Clone()
        {
            var triggers = new List<ITaskTrigger>();
            // Each trigger is cloned so the copy does not share trigger objects with this entry.
            // The status is derived again from the cloned triggers.
            foreach (var trigger in _taskTriggers)
            {
                triggers?.Add(trigger?.Clone());
            }
            return new TaskSchedulerEntry(StartUser, Name, TaskSchedulerFolderPath, !(Status == Status.Deactivated), Path, Arguments, HigherRights, triggers, DateTime);
        }

        /// <summary>
        /// Creates a Task in the Task Scheduler
        /// </summary>
        private static TaskDefinition CreateTask(List<ITaskTrigger> taskTriggers, string name, string folderPath, string author, string description, bool higherRights, string pathToExe, DateTime dateTime, string startingParameter = null)
        {
            // Both the name and the executable path are required; blank values throw before
            // TaskService is opened.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("name null or whitespace");
            }

            if (string.IsNullOrWhiteSpace(pathToExe))
                throw new ArgumentException("pathToExe null or whitespace");

            using (TaskService ts = new TaskService())
            {
                TaskDefinition td = ts.NewTask();
                if (!string.IsNullOrEmpty(author))
                    td.RegistrationInfo.Author = author;
                if (!string.IsNullOrEmpty(description))
                    td.RegistrationInfo.Description = description;

                td.Actions.Add(new ExecAction(pathToExe, startingParameter));

                if (taskTriggers != null)
                {
                    foreach (var taskTrigger in taskTriggers)
                    {
                        var trigger = taskTrigger.GetTrigger();
                        // Every trigger gets the same start boundary, taken from the entry's
                        // DateTime.
                        trigger.StartBoundary = dateTime;
                        td.Triggers.Add(trigger);
                    }
                }

                if (higherRights)
                    td.Principal.RunLevel = TaskRunLevel.Highest;

                // On Windows XP or with scheduler version 1.2 or lower, the task goes into the
                // root folder and folderPath is ignored.
                if (WindowsVersionInfo.Version == WindowsVersion.WinXP || ts.HighestSupportedVersion <= new Version(1, 2))
                {
                    ts.RootFolder.RegisterTaskDefinition(name, td);
                }
                else
                {
                    // Lets a start that was missed, for example while the machine was off, run as
                    // soon as possible.
                    td.Settings.StartWhenAvailable = true;
                    TaskFolder tf;
                    if (string.IsNullOrWhiteSpace(folderPath))
                    {
                        tf = ts.RootFolder;
                    }
                    else
                    {
                        // An existing folder is reused; otherwise it is created under the root.
                        if (ts.GetFolder(folderPath) != null)
                            tf = ts.GetFolder(folderPath);
                        else
                            tf = ts.RootFolder.CreateFolder(folderPath, null, true);
                    }
                    if (tf != null)
                        tf.RegisterTaskDefinition(name, td);
                    else
                        throw new ApplicationException("TaskScheduler Folder could not be created!");
                }
                return td;
            }
        }
    }
}
