// Example: WelraLor's autostart entries. Usage: WelraLorExample.exe [program path]
// Registers the program to start at logon through the Run key of the registry, shows the entry,
// and removes it again; then does the same with a weekly scheduled task (Windows Task Scheduler).
using System;
using System.Reflection;
using AlbeLix.Models;
using WelraLor;
using WelraLor.Enum;
using WelraLor.Interface;
using WelraLor.Model.TimeTriggers;

namespace WelraLorExample
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var app = new AppInformation { AppId = 1, AppName = "WelraLorExample", CompanyName = "Example" };
            var path = args.Length > 0 ? args[0] : Assembly.GetEntryAssembly().Location;

            Show("Registry", AutostartEntryFactory.GetAutostartRegistryEntry(app, "WelraLorExample", path, "-minimized"));

            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                Console.WriteLine("Scheduled task: the Task Scheduler needs Windows.");
                return;
            }
            var weekly = new WeeklyTimeTrigger(DateTime.Today.AddHours(9), 1, WeekDay.Monday | WeekDay.Thursday);
            var task = AutostartEntryFactory.GetAutostartTaskSchedulerEntry(app, "WelraLorExample", path,
                startTrigger: StartTrigger.TimeBased, timeTrigger: weekly);
            Show("Scheduled task", task);
        }

        private static void Show(string kind, IAutostartEntry entry)
        {
            entry.CreateEntry();
            Console.WriteLine(kind + " entry created: " + entry.IsAutostartEnabled);
            entry.DeleteEntry();
            Console.WriteLine(kind + " entry after delete: " + entry.IsAutostartEnabled);
        }
    }
}
