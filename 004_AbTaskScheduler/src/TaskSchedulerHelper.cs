using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using AlbeLix.Helper;
using AlbeLix.Models;
using Microsoft.Win32.TaskScheduler;

namespace AbTaskScheduler
{
	/// <summary>
	/// Task Scheduler helper
	/// </summary>
	public static class TaskSchedulerHelper
	{
		#region fields

        private const string FolderNotFoundExceptionCode = "0x80070002";
		
		#endregion

		/// <summary>
		/// Check if the Task Scheduler service is running.
		/// </summary>
		/// <returns>Check if running successfully</returns>
		public static bool IsServiceRunning()
        {
            try
            {
                var scTest = new ServiceController { ServiceName = "Schedule" };
                scTest.Refresh();
                // Any state other than Running, including StartPending, counts as not running.
                return (scTest.Status == ServiceControllerStatus.Running);
            }
            catch (Exception)
            {
                // Task scheduler service not installed
                return false;
            }
        }

		/// <summary>
		/// Check if there is a task with the specified name in the application folder.
		/// </summary>
		/// <param name="appInformation">App information</param>
		/// <param name="name">Name to search for</param>
		/// <returns>Task exists</returns>
		public static bool IsTaskExisting(AppInformation appInformation, string name)
        {
            return GetTask(appInformation, name) != null;
        }

		/// <summary>
		/// Get the task object from the Task Scheduler.
		/// </summary>
		/// <param name="appInformation">App information</param>
		/// <param name="name">Name of the task</param>
		/// <returns>Receive to the found task</returns>
		public static Task GetTask(AppInformation appInformation, string name)
		{
			if (appInformation == null)
			{
				throw new ArgumentException("appinformation null");
			}

			if (string.IsNullOrWhiteSpace(appInformation.CompanyName))
			{
				throw new ArgumentException("appinformation CompanyName null or whitespace");
			}

			if (string.IsNullOrWhiteSpace(name))
			{
				throw new ArgumentException("name null or whitespace");
			}

			try
			{
				using (var service = new TaskService())
				{
					// GetFolder runs even when the root folder is used afterwards, so an
					// unexpected lookup error still ends in the catch and yields null.
					var folder = GetFolder(service, appInformation.CompanyName);
					// Must match the registration condition in RunAppHelper.CreateTask, or a task
					// would be looked up in a different folder from the one it was stored in.
					if (WindowsVersionHelper.Version == WindowsVersion.Windows7 || service.HighestSupportedVersion <= new Version(1, 2))
					{
						folder = service.RootFolder;
					}

					// Only tasks directly in this folder are searched; the name match ignores
					// case.
					return folder.AllTasks.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Deletes the task in Task Scheduler.
		/// </summary>
		/// <param name="appInformation">App information</param>
		/// <param name="name">Name of the task</param>
		/// <param name="duplicates">Delete duplicates too</param>
		/// <returns>Task deletion successful</returns>
		public static bool DeleteTask(AppInformation appInformation, string name, bool duplicates = false)
		{
			if (appInformation == null)
			{
				throw new ArgumentException("appinformation null");
			}

			if (string.IsNullOrWhiteSpace(appInformation.CompanyName))
			{
				throw new ArgumentException("appinformation CompanyName null or whitespace");
			}

			if (string.IsNullOrWhiteSpace(name))
			{
				throw new ArgumentException("name null or whitespace");
			}

			try
			{
				using (var service = new TaskService())
				{
					var folder = GetFolder(service, appInformation.CompanyName);
					if (WindowsVersionHelper.Version == WindowsVersion.Windows7 || service.HighestSupportedVersion <= new Version(1, 2))
					{
						folder = service.RootFolder;
					}

					if (!duplicates)
					{
					    // Deleting a nonexistent task does not throw here because of the false
					    // argument, so this path reports true even when nothing was removed.
					    folder.DeleteTask(name, false);
						return true;
					}

				    // Any task whose name begins with the given name is removed, so "Backup" also
				    // deletes "Backup2"; this prefix match is case-sensitive, unlike GetTask.
				    var task = folder.AllTasks.Where(tmp => tmp.Name.StartsWith(name));
					foreach (var t in task)
					{
                        folder.DeleteTask(t.Name, false);
					}
				}

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Creates or gets the folder in Task Scheduler.
		/// </summary>
		/// <param name="service">Task Service object</param>
		/// <param name="folder">Folder to find or create</param>
		/// <returns>Receive the created or found folder</returns>
		internal static TaskFolder GetOrCreateFolder(TaskService service, string folder)
        {
            // If the folder lookup throws for a reason other than "not found", the exception
            // passes through here and no folder is created.
            return GetFolder(service, folder) ?? service.RootFolder.CreateFolder(folder);
        }

		/// <summary>
		/// Gets the Task Folder by name.
		/// </summary>
		/// <param name="service">Task Service object</param>
		/// <param name="folder">Folder to find</param>
		/// <returns>Receive the found folder</returns>
		internal static TaskFolder GetFolder(TaskService service, string folder)
        {
            try
            {
                return service.GetFolder(folder);
            }
            catch (FileNotFoundException e)
            {
                // The scheduler reports a missing folder as FileNotFoundException carrying this
                // code; any other FileNotFoundException is rethrown so it is not mistaken for
                // "folder absent".
                if (!e.Message.Contains(FolderNotFoundExceptionCode))
                {
                    throw;
                }
            }

            return null;
        }

		/// <summary>
		/// Convert <see cref="DayOfWeek"/> to <see cref="DaysOfTheWeek"/>
		/// </summary>
		/// <param name="day">Day of the week</param>
		/// <returns>Tasks day of week</returns>
		internal static DaysOfTheWeek ConvertDayOfTheWeek(DayOfWeek day)
		{
			switch (day)
			{
				case DayOfWeek.Monday:
					return DaysOfTheWeek.Monday;
				case DayOfWeek.Tuesday:
					return DaysOfTheWeek.Tuesday;
				case DayOfWeek.Wednesday:
					return DaysOfTheWeek.Wednesday;
				case DayOfWeek.Thursday:
					return DaysOfTheWeek.Thursday;
				case DayOfWeek.Friday:
					return DaysOfTheWeek.Friday;
				case DayOfWeek.Saturday:
					return DaysOfTheWeek.Saturday;
				case DayOfWeek.Sunday:
					return DaysOfTheWeek.Sunday;
			}

			return DaysOfTheWeek.Sunday;
		}
	}
}
