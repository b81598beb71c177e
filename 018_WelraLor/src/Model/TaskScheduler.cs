/*
 * Wraps the Microsoft.Win32.TaskScheduler library to look up, create and delete scheduled tasks by
 * name and folder. Each of the three Add methods checks its inputs and rights and builds a library
 * trigger: a boot trigger, a logon trigger, or one converted from an ITimeTrigger. It hands that
 * trigger with an ExecAction to AddTask, which registers a new task only when no task of that name
 * exists yet. Every method that touches the scheduler opens its own TaskService, so no state is
 * shared between calls, and a blank folder means the root folder.
 */
using System;
using System.Linq;
using System.Security;
using System.Security.Principal;
using WelraLor.Interface;
using WelraLor.Model.TimeTriggers;
using AlbeLix.Helper;
using Microsoft.Win32.TaskScheduler;

namespace WelraLor.Model
{
    public static class TaskScheduler
    {
        #region {Public Methods}

        /// <summary>
        /// True only when GetTask finds exactly one task whose name matches exactly; throws for a
        /// blank name.
        /// </summary>
        public static bool IsTaskExisting(string name, string folder)
        {
            var task = GetTask(name, folder);

            return task != null;
        }

        /// <summary>
        /// Reads the library's next scheduled run time; the result is null when the task is not
        /// found.
        /// </summary>
        public static DateTime? GetNextRun(string name, string folder)
        {
            var task = GetTask(name, folder);
            return task?.NextRunTime;
        }

        /// <summary>
        /// A blank folder targets the root, and a null folder result is skipped. Passing false asks
        /// the library not to throw when the task is absent.
        /// </summary>
        public static void DeleteTask(string name, string folder)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentNullException(nameof(name));

            using (var ts = new TaskService())
            {
                TaskFolder tf;

                if (string.IsNullOrWhiteSpace(folder))
                    tf = ts.RootFolder;
                else
                    tf = ts.GetFolder(folder);

                if (tf != null) tf.DeleteTask(name, false);
            }
        }

        /// <summary>
        /// Creates a task that runs at system start; admin rights are required regardless of
        /// higherRights. The optional delay becomes the trigger's fixed Delay after boot.
        /// </summary>
        public static void AddBootTask(
                string name,
                string folder,
                string author,
                string description,
                string path,
                string arguments,
                string workingDirectory,
                bool higherRights,
                TimeSpan? delay)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("name null or whitespace");
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("pathToExe null or whitespace");

            if (!ApplicationContextHelper.IsAdministrator())
                throw new SecurityException("To add a task that will be started at boot time admin rights are needed");

            var trigger = new BootTrigger();
            if (delay.HasValue) trigger.Delay = delay.Value;

            AddTask(name, folder, author, description, trigger,
                new ExecAction(path, arguments, workingDirectory), higherRights);
        }

        public static void AddUserLoginTask(
                string name,
                string folder,
                string author,
                string description,
                string path,
                string arguments,
                string workingDirectory,
                bool higherRights,
                bool allUsers,
                TimeSpan? delay)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("name null or whitespace");
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("pathToExe null or whitespace");

            if (!ApplicationContextHelper.IsAdministrator() & allUsers)
                throw new SecurityException("To add a task for all users the program needs admin rights");

            if (!ApplicationContextHelper.IsAdministrator() & higherRights)
                throw new SecurityException("To add a task with highest rights the program needs admin rights");

            var trigger = new LogonTrigger();

            if (!allUsers) trigger.UserId = WindowsIdentity.GetCurrent().Name;

            // Unlike time-based tasks, the delay here is a fixed wait after logon, not a random
            // one.
            if (delay.HasValue) trigger.Delay = delay.Value;

            AddTask(name, folder, author, description, trigger,
                new ExecAction(path, arguments, workingDirectory), higherRights);
        }

        /// <summary>
        /// Creates a task on a calendar schedule. Unlike boot and logon tasks, it passes the
        /// trigger's IfMissedRunAsSoonAsPossible on as StartWhenAvailable instead of the default
        /// true, and it has no allUsers setting.
        /// </summary>
        public static void AddTimeBasedTask(
                string name,
                string folder,
                string author,
                string description,
                string path,
                string arguments,
                string workingDirectory,
                bool higherRights,
                TimeSpan? delay,
                ITimeTrigger timeTrigger
        )
        {
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("name null or whitespace");
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("pathToExe null or whitespace");

            if (!ApplicationContextHelper.IsAdministrator() & higherRights)
                throw new SecurityException("To add a task with highest rights the program needs admin rights");

            if (timeTrigger == null)
                throw new ArgumentNullException(nameof(timeTrigger),
                    "For time based tasks the timeTrigger parameter have to be set");

            // The delay is turned into a random delay inside ConvertTrigger.
            AddTask(name, folder, author, description, ConvertTrigger(timeTrigger, delay),
                new ExecAction(path, arguments, workingDirectory), higherRights, timeTrigger.IfMissedRunAsSoonAsPossible);
        }

        #endregion

        #region {Private Methods}

        /// <summary>
        /// Maps each supported ITimeTrigger class to the matching library trigger and copies Start
        /// as the StartBoundary. The type checks run in order, the first match returns, and a type
        /// matching none of them yields null. A delay is set as RandomDelay for every type, so the
        /// start is spread over a random span up to that length instead of being postponed by a
        /// fixed amount.
        /// </summary>
        private static Trigger ConvertTrigger(ITimeTrigger timeTrigger, TimeSpan? delay)
        {
            // UniqueTimeTrigger becomes a one-time TimeTrigger.
            if (timeTrigger is UniqueTimeTrigger)
            {
                var utTrigger = new TimeTrigger
                {
                    StartBoundary = timeTrigger.Start
                };
                if (delay.HasValue) utTrigger.RandomDelay = delay.Value;
                return utTrigger;
            }

            if (timeTrigger is DailyTimeTrigger)
            {
                // DaysInterval 1 runs every day and 2 runs every other day, counted from
                // StartBoundary.
                var dailyTrigger = new DailyTrigger
                {
                    StartBoundary = timeTrigger.Start,
                    DaysInterval = (timeTrigger as DailyTimeTrigger).DaysInterval
                };
                if (delay.HasValue) dailyTrigger.RandomDelay = delay.Value;
                return dailyTrigger;
            }

            if (timeTrigger is WeeklyTimeTrigger)
            {
                var weeklyTimeTrigger = (timeTrigger as WeeklyTimeTrigger);
                // Example: WeeksInterval 2 with Monday|Friday runs on Mondays and Fridays of every
                // second week from the start date.
                var weeklyTrigger = new WeeklyTrigger
                {
                    StartBoundary = timeTrigger.Start,
                    WeeksInterval = weeklyTimeTrigger.WeeksInterval,
                    DaysOfWeek = ConvertWeekDays(weeklyTimeTrigger.WeekDays)
                };
                if (delay.HasValue) weeklyTrigger.RandomDelay = delay.Value;
                return weeklyTrigger;
            }

            if (timeTrigger is MonthlyTimeTrigger)
            {
                var monthlyTimeTrigger = (timeTrigger as MonthlyTimeTrigger);
                var monthlyTrigger = new MonthlyTrigger
                {
                    StartBoundary = timeTrigger.Start,
                    MonthsOfYear = ConvertMonth(monthlyTimeTrigger.Month)
                };

                // A null or empty set becomes an empty array. Otherwise the HashSet, which holds
                // each day once, is copied to an array in its own enumeration order.
                if (monthlyTimeTrigger.DaysOfMonth == null || monthlyTimeTrigger.DaysOfMonth.Count == 0)
                    monthlyTrigger.DaysOfMonth = new int[0];
                else
                    monthlyTrigger.DaysOfMonth = monthlyTimeTrigger.DaysOfMonth.ToArray();

                monthlyTrigger.RunOnLastDayOfMonth = monthlyTimeTrigger.RunOnLastDayOfMonth;
                if (delay.HasValue) monthlyTrigger.RandomDelay = delay.Value;
                return monthlyTrigger;
            }

            if (timeTrigger is MonthlyDayOfWeekTimeTrigger)
            {
                var monthlyDowTimeTrigger = (timeTrigger as MonthlyDayOfWeekTimeTrigger);
                // Example: Month.All with MonthWeek.First and WeekDay.Monday runs on the first
                // Monday of every month.
                var monthlyDowTrigger = new MonthlyDOWTrigger
                {
                    StartBoundary = timeTrigger.Start,
                    MonthsOfYear = ConvertMonth(monthlyDowTimeTrigger.Month),
                    DaysOfWeek = ConvertWeekDays(monthlyDowTimeTrigger.WeekDays),
                    WeeksOfMonth = ConvertMonthWeek(monthlyDowTimeTrigger.MonthWeek)
                };
                if (delay.HasValue) monthlyDowTrigger.RandomDelay = delay.Value;
                return monthlyDowTrigger;
            }

            return null;
        }

        /// <summary>
        /// Translates the WeekDay flags bit by bit into the library's DaysOfTheWeek flags. All
        /// returns AllDays directly. Otherwise Monday|Friday, for example, gives
        /// DaysOfTheWeek.Monday|Friday, and a value with no day bits gives 0.
        /// </summary>
        private static DaysOfTheWeek ConvertWeekDays(WelraLor.Enum.WeekDay weekdays)
        {
            if (weekdays == Enum.WeekDay.All) return DaysOfTheWeek.AllDays;

            DaysOfTheWeek returnValue = 0;
            if ((weekdays & Enum.WeekDay.Monday) != 0) returnValue |= DaysOfTheWeek.Monday;
            if ((weekdays & Enum.WeekDay.Tuesday) != 0) returnValue |= DaysOfTheWeek.Tuesday;
            if ((weekdays & Enum.WeekDay.Wednesday) != 0) returnValue |= DaysOfTheWeek.Wednesday;
            if ((weekdays & Enum.WeekDay.Thursday) != 0) returnValue |= DaysOfTheWeek.Thursday;
            if ((weekdays & Enum.WeekDay.Friday) != 0) returnValue |= DaysOfTheWeek.Friday;
            if ((weekdays & Enum.WeekDay.Saturday) != 0) returnValue |= DaysOfTheWeek.Saturday;
            if ((weekdays & Enum.WeekDay.Sunday) != 0) returnValue |= DaysOfTheWeek.Sunday;
            return returnValue;
        }

        /// <summary>
        /// Applies the same bitwise mapping to months. All returns AllMonths, January|July gives
        /// the two matching library months, and a value with no month bits gives 0.
        /// </summary>
        private static MonthsOfTheYear ConvertMonth(WelraLor.Enum.Month month)
        {
            if (month == Enum.Month.All) return MonthsOfTheYear.AllMonths;

            MonthsOfTheYear returnValue = 0;
            if ((month & Enum.Month.January) != 0) returnValue |= MonthsOfTheYear.January;
            if ((month & Enum.Month.February) != 0) returnValue |= MonthsOfTheYear.February;
            if ((month & Enum.Month.March) != 0) returnValue |= MonthsOfTheYear.March;
            if ((month & Enum.Month.April) != 0) returnValue |= MonthsOfTheYear.April;
            if ((month & Enum.Month.May) != 0) returnValue |= MonthsOfTheYear.May;
            if ((month & Enum.Month.June) != 0) returnValue |= MonthsOfTheYear.June;
            if ((month & Enum.Month.July) != 0) returnValue |= MonthsOfTheYear.July;
            if ((month & Enum.Month.August) != 0) returnValue |= MonthsOfTheYear.August;
            if ((month & Enum.Month.September) != 0) returnValue |= MonthsOfTheYear.September;
            if ((month & Enum.Month.October) != 0) returnValue |= MonthsOfTheYear.October;
            if ((month & Enum.Month.November) != 0) returnValue |= MonthsOfTheYear.November;
            if ((month & Enum.Month.December) != 0) returnValue |= MonthsOfTheYear.December;
            return returnValue;
        }

        /// <summary>
        /// Applies the same mapping to week-of-month flags. Last maps to LastWeek, so First|Last
        /// selects both the first and the last week.
        /// </summary>
        private static WhichWeek ConvertMonthWeek(Enum.MonthWeek monthWeek)
        {
            if (monthWeek == Enum.MonthWeek.All) return WhichWeek.AllWeeks;

            WhichWeek returnValue = 0;
            if ((monthWeek & Enum.MonthWeek.First) != 0) returnValue |= WhichWeek.FirstWeek;
            if ((monthWeek & Enum.MonthWeek.Second) != 0) returnValue |= WhichWeek.SecondWeek;
            if ((monthWeek & Enum.MonthWeek.Third) != 0) returnValue |= WhichWeek.ThirdWeek;
            if ((monthWeek & Enum.MonthWeek.Fourth) != 0) returnValue |= WhichWeek.FourthWeek;
            if ((monthWeek & Enum.MonthWeek.Last) != 0) returnValue |= WhichWeek.LastWeek;
            return returnValue;
        }

        /// <summary>
        /// This is the registration step shared by the Add methods. It returns silently when a task
        /// with this name already exists in the folder, so an existing task keeps its old trigger,
        /// action and settings. Otherwise it builds a new definition and registers it under the
        /// name. The definition gets author and description only when they are non-empty, one
        /// action, one trigger, and the highest run level only when requested.
        /// </summary>
        private static void AddTask(
                string name,
                string folder,
                string author,
                string description,
                Trigger trigger,
                Microsoft.Win32.TaskScheduler.Action action,
                bool higherRights,
                bool startWhenAvailable = true)
        {
            if (IsTaskExisting(name, folder)) return;
            using (var ts = new TaskService())
            {
                var td = ts.NewTask();
                if (!string.IsNullOrEmpty(author)) td.RegistrationInfo.Author = author;
                if (!string.IsNullOrEmpty(description)) td.RegistrationInfo.Description = description;
                td.Actions.Add(action);
                td.Triggers.Add(trigger);
                if (higherRights) td.Principal.RunLevel = TaskRunLevel.Highest;

                // With StartWhenAvailable true, a run missed while the machine was off starts as
                // soon as possible; only time-based tasks can pass false.
                td.Settings.StartWhenAvailable = startWhenAvailable;
                td.Settings.DisallowStartIfOnBatteries = false; // otherwise not run if on battery
                td.Settings.StopIfGoingOnBatteries = false; // otherwise stop when on battery

                TaskFolder tf;
                if (string.IsNullOrWhiteSpace(folder))
                {
                    tf = ts.RootFolder;
                }
                else
                {
                    tf = ts.GetFolder(folder);
                    // A folder that is not found is created beneath the root; the exception below
                    // is reached only if that still yields null.
                    if (tf == null) tf = ts.RootFolder.CreateFolder(folder); // could be a sub folder
                }

                if (tf != null)
                {
                    tf.RegisterTaskDefinition(name, td);
                }
                else throw new ApplicationException("TaskScheduler Folder could not be created!");
            }
        }

        /// <summary>
        ///     Gets the task in the given folder with the given name
        /// </summary>
        /// <param name="name">the name of the task</param>
        /// <param name="folder">the name of the folder, null for root</param>
        /// <returns>Task or null</returns>
        private static Task GetTask(string name, string folder)
        {
            // A whitespace-only folder value also means the root folder.
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentNullException(nameof(name));

            using (var ts = new TaskService())
            {
                TaskFolder tf;

                if (string.IsNullOrWhiteSpace(folder))
                    tf = ts.RootFolder;
                else
                    tf = ts.GetFolder(folder);

                if (tf != null)
                {
                    // name as regex to get an exact match if more than one task found (e.g. "Chrome" and "Chrome1")
                    var regExp = new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(name) + "$");
                    // Regex.Escape keeps characters such as '.' or '(' in the name literal, and
                    // the ^ and $ anchors reject longer names. The count must be exactly 1, so
                    // zero matches and several matches both give null.
                    var tasks = tf.GetTasks(regExp);

                    // folder exists
                    if (tasks != null && tasks.Count == 1) return tasks.First();
                }
            }

            // no task as found with name
            return null;
        }

        #endregion
    }
}
