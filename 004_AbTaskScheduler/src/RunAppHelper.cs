using System;
using AlbeLix.Helper;
using AlbeLix.Models;
using Microsoft.Win32.TaskScheduler;

namespace AbTaskScheduler
{
	/// <summary>
	/// Task Scheduler helper for app start.
	/// </summary>
	public static class RunAppHelper
	{
	    /// <summary>
	    /// Runs app every week on specified day of week at specified time.
	    /// </summary>
	    /// <param name="appInformation">App information.</param>
	    /// <param name="name">Name of the task.</param>
	    /// <param name="description">Description of the task.</param>
	    /// <param name="appName">Path to the executable.</param>
	    /// <param name="time">Run at specific time.</param>
	    /// <param name="startingParameter">Starting parameters.</param>
	    /// <param name="day">Day of week.</param>
	    /// <returns>Success</returns>
	    public static bool Weekly(AppInformation appInformation, string name, string description, string appName, DateTime time, string startingParameter = null, DayOfWeek day = DayOfWeek.Sunday)
	    {
	        // The constructor day is only a placeholder; DaysOfWeek is overwritten two lines below
	        // from the day argument.
	        var trigger = new WeeklyTrigger(DaysOfTheWeek.Sunday);
	        // Only the time of day from StartBoundary sets the weekly run time; the date marks
	        // when the trigger first becomes active.
	        trigger.StartBoundary = time;
	        // An unknown DayOfWeek value falls back to Sunday in ConvertDayOfTheWeek.
	        trigger.DaysOfWeek = TaskSchedulerHelper.ConvertDayOfTheWeek(day);
	        return CreateTask(trigger, appInformation, name, description, appName, startingParameter) != null;
	    }

	    /// <summary>
	    /// Runs app every day at a specified time.
	    /// </summary>
	    /// <param name="appInformation">App information.</param>
	    /// <param name="name">Name of the task.</param>
	    /// <param name="description">Description of the task.</param>
	    /// <param name="appName">Path to the executable.</param>
	    /// <param name="time">Run at a specified time.</param>
	    /// <param name="startingParameter">Starting parameters.</param>
	    /// <param name="daysInterval">X days interval.</param>
	    /// <returns>Success</returns>
	    public static bool Daily(AppInformation appInformation, string name, string description, string appName, DateTime time, string startingParameter = null, short daysInterval = 1)
	    {
	        var trigger = new DailyTrigger();
	        trigger.StartBoundary = time;
	        // With daysInterval 2 and a start of Monday 08:00, the app runs Monday, Wednesday,
	        // Friday and so on at 08:00.
	        trigger.DaysInterval = daysInterval;
	        return CreateTask(trigger, appInformation, name, description, appName, startingParameter) != null;
	    }

	    /// <summary>
	    /// Runs app at user logon.
	    /// </summary>
	    /// <param name="appInformation">App information.</param>
	    /// <param name="name">Name of the task.</param>
	    /// <param name="description">Description of the task.</param>
	    /// <param name="executablePath">Path to the executable.</param>
	    /// <param name="startingParameter">Starting parameters.</param>
	    /// <returns>Success</returns>
	    public static bool AtUserLogon(AppInformation appInformation, string name, string description, string executablePath, string startingParameter = null)
	    {
	        var trigger = new LogonTrigger();
	        // Starting the boundary now makes the trigger active from registration on.
	        trigger.StartBoundary = DateTime.Now;
	        // The logon trigger fires only for the user who registered the task, not for every
	        // user.
	        trigger.UserId = Environment.UserName;
	        return CreateTask(trigger, appInformation, name, description, executablePath, startingParameter) != null;
	    }

	    /// <summary>
	    /// Create the task with given parameters.
	    /// </summary>
	    /// <param name="trigger">Trigger that starts the task.</param>
	    /// <param name="appInformation">App information.</param>
	    /// <param name="name">Name of the task.</param>
	    /// <param name="description">Description of the task.</param>
	    /// <param name="executablePath">Path to the executable.</param>
	    /// <param name="startingParameter">Starting parameters.</param>
	    /// <returns>Success as TaskDefinition</returns>
	    private static TaskDefinition CreateTask(Trigger trigger, AppInformation appInformation, string name, string description, string executablePath, string startingParameter = null)
	    {
	        // All validation failures throw ArgumentException before the scheduler is touched, so
	        // invalid input never leaves a partial task behind.
	        if (appInformation == null)
	        {
	            throw new ArgumentException("appinformation null");
	        }

	        if (string.IsNullOrWhiteSpace(appInformation.Title))
	        {
	            throw new ArgumentException("appinformation Title null or whitespace");
	        }

	        if (string.IsNullOrWhiteSpace(appInformation.CompanyName))
	        {
	            throw new ArgumentException("appinformation CompanyName null or whitespace");
	        }

	        if (string.IsNullOrWhiteSpace(name))
	        {
	            throw new ArgumentException("name null or whitespace");
	        }

	        if (string.IsNullOrWhiteSpace(description))
	        {
	            throw new ArgumentException("description null or whitespace");
	        }

	        if (string.IsNullOrWhiteSpace(executablePath))
	        {
	            throw new ArgumentException("executablePath null or whitespace");
	        }

	        try
	        {
	            using (var service = new TaskService())
	            {
	                var scheduler = service.NewTask();
	                scheduler.RegistrationInfo.Author = appInformation.Title;
	                scheduler.RegistrationInfo.Description = description;

	                // Highest run level is requested only when the current process is elevated, so
	                // a non-admin caller is never asked for a level it cannot grant.
	                if (ApplicationHelper.IsAdministrator())
	                {
	                    scheduler.Principal.RunLevel = TaskRunLevel.Highest;
	                }

	                scheduler.Actions.Add(new ExecAction(executablePath, startingParameter));
	                scheduler.Triggers.Add(trigger);

	                // On Windows 7 or a scheduler at version 1.2 or lower, the task goes straight
	                // into the root folder and StartWhenAvailable stays unset; GetTask and
	                // DeleteTask look in the root folder under the same condition, so both checks
	                // must stay identical.
	                if (WindowsVersionHelper.Version == WindowsVersion.Windows7 || service.HighestSupportedVersion <= new Version(1, 2))
	                {
	                    service.RootFolder.RegisterTaskDefinition(name, scheduler);
	                }
	                else
	                {
	                    scheduler.Settings.StartWhenAvailable = true;
	                    // The company folder is created on first use, so later tasks from the same
	                    // company share it.
	                    TaskSchedulerHelper.GetOrCreateFolder(service, appInformation.CompanyName).RegisterTaskDefinition(name, scheduler);
	                }

	                // Any failure in building or registering the task is swallowed and turns into
	                // null, which the public methods report as false.
	                return scheduler;
	            }
	        }
	        catch (Exception)
	        {
	            // Task creation failed, or no Task Scheduler here
	            return null;
	        }
	    }
    }
}
