/*
 * Lists the scheduled tasks that act as autostart entries, using the Task Scheduler managed
 * wrapper. A TaskService is created only on Windows NT, and its root folder is walked recursively,
 * skipping the \Microsoft folder. Each task with at least one trigger and an exec action becomes a
 * TaskSchedulerEntry. A task counts as enabled only when the task and at least one of its triggers
 * are enabled; other tasks are dropped unless includeDeactivated is set. Errors from creating the
 * service or reading a folder go into the result, while errors for a single task are only written
 * to the console. FromFile finds one task by a path.
 */
#region

using System;
using System.Collections.Generic;
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json.Linq;
using VelneRa.Enums;
using VelneRa.Interfaces;
using VelneRa.Models;
using VelneRa.Models.TaskTriggerHelper;
using VelneRa.Models.TaskTriggerHelper.Interfaces;

#endregion

namespace VelneRa
{
    public class TaskSchedulerStartupController : IStartupController
    {
        public Result<IAutostartEntry> GetAutostartEntries(bool includeDeactivated = false)
        {
            return GetAllAutostartEntries(includeDeactivated);
        }

        public static Result<IAutostartEntry> GetAllAutostartEntries(bool includeDeactivated = false)
        {
            Result<IAutostartEntry> result = new Result<IAutostartEntry>();

            // The service is disposed once loading ends. If it couldn't be created, result still
            // holds the error that CreateTaskService added.
            using (TaskService taskService = CreateTaskService(result))
            {
                if (taskService?.RootFolder != null)
                {
                    result = LoadTasksFromFolderRecursive(taskService.RootFolder, includeDeactivated);
                }
            }

            return result;
        }


        /// <summary>
        /// Keeps only tasks whose name contains containingString, matched case-sensitively. A null
        /// or blank filter keeps all tasks.
        /// </summary>
        public static Result<IAutostartEntry> GetAutostartEntries(string containingString, bool includeDeactivated = false)
        {
            Result<IAutostartEntry> result = new Result<IAutostartEntry>();

            using (TaskService taskService = CreateTaskService(result))
            {
                if (taskService?.RootFolder != null)
                {
                    result = LoadTasksFromFolderRecursive(taskService.RootFolder, includeDeactivated, containingString);
                }
            }
            return result;

        }



        /// <summary>
        /// Without a Task Scheduler the listing is empty and holds the error: null, with the error
        /// added to result. It exists on Windows only; elsewhere a failed TaskService would end the
        /// process when it is finalized.
        /// </summary>
        private static TaskService CreateTaskService(Result<IAutostartEntry> result)
        {
            try
            {
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    throw new PlatformNotSupportedException("The Task Scheduler needs Windows");
                return new TaskService();
            }
            catch (Exception ex)
            {
                result.Errors.Add(ex);
                return null;
            }
        }

        private static Result<IAutostartEntry> LoadTasksFromFolderRecursive(TaskFolder folder, bool includeDeactivated, string containingString = null)
        {
            Result<IAutostartEntry> result = new Result<IAutostartEntry>();
            try
            {
                if (folder != null)
                {
                    // The comparison is exact, and returning here stops the recursion too, so
                    // nothing under \Microsoft is loaded.
                    if (folder.Path.Equals("\\Microsoft"))//avoid loading windows tasks;
                    {
                        return result;

                    }

                    foreach (Task task in folder.GetTasks())
                    {
                        try
                        {
                            if (!string.IsNullOrWhiteSpace(containingString) && !task.Name.Contains(containingString))
                            {
                                continue;
                            }

                            string name = task.Name;
                            bool tastschedulerEnabled = task.Enabled;
                            TaskDefinition def = task.Definition;
                            ActionCollection actions = def.Actions;
                            TriggerCollection triggers = def.Triggers;
                            bool executableEnabled = false;
                            // Tasks set to the Highest run level are marked as needing
                            // administrator rights.
                            bool administratorRights = def.Principal.RunLevel == TaskRunLevel.Highest;

                            // Each trigger overwrites this value, so the entry gets the
                            // StartBoundary of the last trigger. Tasks without triggers are
                            // skipped before it is used.
                            DateTime startBoundary = DateTime.Now;

                            List<ITaskTrigger> resultTriggers = new List<ITaskTrigger>();
                            StartUser startUSer = StartUser.ActualUser;
                            Console.WriteLine(task.Name ?? "");
                            if (triggers != null && triggers.Count > 0)
                            {

                                //check all triggers and collect them
                                foreach (Trigger trigger in triggers)
                                {
                                    startBoundary = trigger.StartBoundary;
                                    ITaskTrigger taskTrigger = null;
                                    // Boot, logon, daily, weekly, monthly and monthly-by-weekday
                                    // triggers get wrappers. Other types only print their type,
                                    // and a null is still added to resultTriggers.
                                    if (trigger.TriggerType == TaskTriggerType.Boot)
                                    {
                                        taskTrigger = new BootTaskTrigger();
                                    }
                                    else
                                    if (trigger.TriggerType == TaskTriggerType.Logon)
                                    {
                                        taskTrigger = new LogonTaskTrigger();
                                    }
                                    else
                                    if (trigger.TriggerType == TaskTriggerType.Daily)
                                    {
                                        taskTrigger = new DailyTaskTrigger();
                                    }
                                    else
                                    if (trigger.TriggerType == TaskTriggerType.Weekly)
                                    {
                                        taskTrigger = new WeeklyTaskTrigger();
                                    }
                                    else
                                    if (trigger.TriggerType == TaskTriggerType.Monthly)
                                    {
                                        taskTrigger = new MonthlyTaskTrigger();
                                    }
                                    else
                                    if (trigger.TriggerType == TaskTriggerType.MonthlyDOW)
                                    {
                                        taskTrigger = new MonthlyDowTaskTrigger();
                                    }
                                    else
                                    {
                                        Console.WriteLine("triggger" + trigger.TriggerType.ToString());
                                    }



                                    if (taskTrigger != null)
                                    {
                                        taskTrigger.SetTrigger(trigger);
                                    }



                                    // One enabled trigger is enough to mark the task as enabled
                                    // and as starting for all users. Otherwise the start user
                                    // stays ActualUser.
                                    if (trigger.Enabled)
                                    {
                                        executableEnabled = true;
                                        startUSer = StartUser.AllUsers;
                                    }

                                    resultTriggers.Add(taskTrigger);
                                }
                            }

                            // Only a task with no triggers at all ends up here.
                            if (resultTriggers.Count == 0)
                            {
                                continue;
                            }


                            // For example, an enabled task whose triggers are all disabled gives
                            // false here and is skipped unless includeDeactivated is set.
                            executableEnabled = executableEnabled && tastschedulerEnabled;
                            if (!executableEnabled && !includeDeactivated)
                            {
                                continue;
                            }

                            // find the first action that is a exec action.
                            if (actions != null && actions.Count > 0)
                            {
                                ExecAction action = null;
                                // Takes the first Execute action that casts to ExecAction. A task
                                // with only other kinds of action produces no entry.
                                foreach (Microsoft.Win32.TaskScheduler.Action ac in actions)
                                {
                                    if (ac.ActionType == TaskActionType.Execute)
                                    {
                                        action = ac as ExecAction;
                                        if (action != null)
                                        {
                                            break;
                                        }
                                    }
                                }
                                if (action == null)
                                {
                                    continue;
                                }



                                // The entry records the folder path separately from the task name;
                                // FromFile combines them again.
                                TaskSchedulerEntry tsi = new TaskSchedulerEntry(
                                    startUSer,
                                    name,
                                    folder.Path,
                                    executableEnabled,
                                    action.Path, action.Arguments,
                                administratorRights,
                                resultTriggers,
                                startBoundary);
                                result.Items.Add(tsi);

                            }
                        }
                        catch (Exception ex)
                        {

                            // Exceptions for a single task go only to the console, not to
                            // result.Errors. The loop then moves on to the next task.
                            Console.WriteLine(ex.StackTrace);

                        }
                    }
                    //				start recursive, subfolders also

                    foreach (TaskFolder subfolder in folder.SubFolders)
                    {
                        // Items and errors from subfolders are appended after those of the current
                        // folder.
                        Result<IAutostartEntry> subResult = LoadTasksFromFolderRecursive(subfolder, includeDeactivated, containingString);
                        if (subResult.HasItems)
                        {
                            result.Items.AddRange(subResult.Items);
                        }

                        if (subResult.HasErrors)
                        {
                            result.Errors.AddRange(subResult.Errors);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                // A failure at folder level keeps the items already gathered and adds the error.
                result.Errors.Add(ex);
            }

            return result;

        }




        /// <summary>
        /// Strips the task store prefix, matched case-sensitively, so
        /// "C:\Windows\System32\Tasks\Foo\Bar" becomes "\Foo\Bar". That path is compared with each
        /// entry's Path and with its folder plus name. Returns null if nothing matches; otherwise
        /// the last match wins, together with all the listing's errors.
        /// </summary>
        public static OneResult<IAutostartEntry> FromFile(string fullPath)
        {
            Result<IAutostartEntry> all = GetAllAutostartEntries(true);
            OneResult<IAutostartEntry> result = null;
            fullPath = fullPath.Replace("C:\\Windows\\System32\\Tasks", "");

            if (all.HasItems)
            {
                foreach (IAutostartEntry entry in all.Items)
                {
                    if (entry.Path.Equals(fullPath))
                    {
                        result = new OneResult<IAutostartEntry> { Item = entry, Errors = all.Errors };
                    }

                    if (entry.Location == Location.TaskScheduler)
                    {
                        // The cast relies on every entry with Location.TaskScheduler being a
                        // TaskSchedulerEntry.
                        TaskSchedulerEntry taskSchedulerEntry = (TaskSchedulerEntry)entry;
                        string path = taskSchedulerEntry.TaskSchedulerFolderPath + "\\" + taskSchedulerEntry.Name;

                        // For the root folder "\", the name is added without a second separator,
                        // so folder "\" and name "Bar" give "\Bar" rather than "\\Bar".
                        if (taskSchedulerEntry.TaskSchedulerFolderPath.Equals("\\"))
                        {
                            path = taskSchedulerEntry.TaskSchedulerFolderPath + taskSchedulerEntry.Name;
                        }

                        if (path.Equals(fullPath))
                        {
                            result = new OneResult<IAutostartEntry> { Item = entry, Errors = all.Errors };
                        }
                    }
                }
            }

            return result;
        }


    }
}
