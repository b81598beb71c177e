/*
 * Tests the autostart factory: a registry Run entry is created, checked and removed under the
 * current user's hive; the factory rejects missing app info, a missing path or a missing time
 * trigger; and a private trigger conversion, reached by reflection, must map each time-trigger
 * kind to the matching Task Scheduler trigger type. The registry test writes to the real hive
 * under a random name, so repeated runs don't collide.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using AlbeLix.Models;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using WelraLor.Enum;
using WelraLor.Interface;
using WelraLor.Model.TimeTriggers;
using Xunit;

namespace WelraLor.Tests
{
    public class AutostartTests
    {
        /// <summary>
        /// Shared by all tests; its AppId becomes the suffix of the registry value name.
        /// </summary>
        private readonly AppInformation _app = new AppInformation { AppId = 4711, AppName = "Test", CompanyName = "TestCompany" };

        [Fact]
        public void RegistryEntryIsCreatedQueriedAndDeleted()
        {
            // The "N" format gives 32 hex digits without dashes, so every run gets a fresh value
            // name.
            var name = "WelraLorTest" + Guid.NewGuid().ToString("N");
            var entry = AutostartEntryFactory.GetAutostartRegistryEntry(_app, name, "/opt/app/app.exe", "/min");
            Assert.False(entry.IsAutostartEnabled);

            entry.CreateEntry();
            // Same name, different path: the check below still finds the first path, so creating
            // an existing entry again leaves the stored value as it was.
            AutostartEntryFactory.GetAutostartRegistryEntry(_app, name, "/opt/other.exe").CreateEntry();
            Assert.True(entry.IsAutostartEnabled);
            var run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
            // The value name is the entry name, an underscore and the AppId; the data is the path,
            // then the arguments with -autorun appended, quoted together.
            Assert.Equal("/opt/app/app.exe \"/min -autorun\"", run.GetValue(name + "_4711"));

            entry.DeleteEntry();
            Assert.False(entry.IsAutostartEnabled);
            // Deleting an entry that is already gone must not throw.
            entry.DeleteEntry();
        }

        [Fact]
        public void FactoryRefusesIncompleteEntries()
        {
            Assert.Throws<ArgumentNullException>(() => AutostartEntryFactory.GetAutostartRegistryEntry(null, "a", "/a.exe"));
            // An empty path is refused just like a null one.
            Assert.Throws<ArgumentNullException>(() => AutostartEntryFactory.GetAutostartFolderEntry(_app, "a", ""));
            // A time-based start with no time trigger is refused.
            Assert.Throws<ArgumentNullException>(() =>
                AutostartEntryFactory.GetAutostartTaskSchedulerEntry(_app, "a", "/a.exe", startTrigger: StartTrigger.TimeBased));
        }

        /// <summary>
        /// ConvertTrigger is non-public, so it is looked up by name in the factory's assembly; if
        /// it fails, Invoke wraps the exception in TargetInvocationException.
        /// </summary>
        private static Trigger Convert(ITimeTrigger trigger, TimeSpan? delay = null) =>
            (Trigger) typeof(AutostartEntryFactory).Assembly.GetType("WelraLor.Model.TaskScheduler")
                .GetMethod("ConvertTrigger", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { trigger, delay });

        [Fact]
        public void TimeTriggersBecomeTaskSchedulerTriggers()
        {
            var start = new DateTime(2030, 1, 2, 3, 4, 0);
            // A one-off trigger becomes a TimeTrigger, with the start as StartBoundary and the
            // delay as RandomDelay.
            var once = Assert.IsType<TimeTrigger>(Convert(new UniqueTimeTrigger(start), TimeSpan.FromMinutes(5)));
            Assert.Equal(start, once.StartBoundary);
            Assert.Equal(TimeSpan.FromMinutes(5), once.RandomDelay);

            Assert.Equal(3, Assert.IsType<DailyTrigger>(Convert(new DailyTimeTrigger(start, 3))).DaysInterval);

            var weekly = Assert.IsType<WeeklyTrigger>(Convert(new WeeklyTimeTrigger(start, 2, WeekDay.Monday | WeekDay.Sunday)));
            Assert.Equal(DaysOfTheWeek.Monday | DaysOfTheWeek.Sunday, weekly.DaysOfWeek);

            // Passing null days with true gives no fixed days but a run on the last day of each
            // selected month.
            var monthly = Assert.IsType<MonthlyTrigger>(Convert(new MonthlyTimeTrigger(start, Month.March | Month.December, null, true)));
            Assert.Equal(MonthsOfTheYear.March | MonthsOfTheYear.December, monthly.MonthsOfYear);
            Assert.Empty(monthly.DaysOfMonth);
            Assert.True(monthly.RunOnLastDayOfMonth);
            // The set {1, 15} comes back as days 1 and 15, in that order.
            Assert.Equal(new[] { 1, 15 }, ((MonthlyTrigger) Convert(new MonthlyTimeTrigger(start, Month.All, new HashSet<int> { 1, 15 }, false))).DaysOfMonth);

            var dow = Assert.IsType<MonthlyDOWTrigger>(Convert(new MonthlyDayOfWeekTimeTrigger(start, Month.All, MonthWeek.First | MonthWeek.Last, WeekDay.All)));
            // Wrapping the values in object arrays checks months, weeks and days in one assertion.
            Assert.Equal(new object[] { MonthsOfTheYear.AllMonths, WhichWeek.FirstWeek | WhichWeek.LastWeek, DaysOfTheWeek.AllDays },
                new object[] { dow.MonthsOfYear, dow.WeeksOfMonth, dow.DaysOfWeek });
        }
    }
}
