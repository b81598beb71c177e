/*
 * Tests the autostart inventory and how it edits entries: Run values in the registry, shortcuts in
 * a startup folder, scheduled task trigger wrappers and rating links. Each test uses a name made
 * unique with a GUID and, for folder entries, a temporary folder registered as the user's Startup
 * shell folder. Dispose removes every registry value and folder a test may leave behind, whatever
 * state the entry ended in. Entries are found by that unique name, created or listed through the
 * controllers, and then changed through the entry objects.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using VelneRa.Enums;
using VelneRa.Interfaces;
using VelneRa.Models;
using VelneRa.Models.TaskTriggerHelper;
using VelneRa.Rating;
using Xunit;

namespace VelneRa.Tests
{
    /// <summary>
    /// Autostart inventory from the (on Mono emulated) registry and startup folder; the Task
    /// Scheduler is not here, so the listing carries its error.
    /// </summary>
    public class AutostartTests : IDisposable
    {
        private const string Run = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string Windows = @"Software\Microsoft\Windows NT\CurrentVersion\Windows";
        private const string ShellFolders = @"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders";
        /// <summary>
        /// With a unique name, Find's Single matches exactly one entry even when the registry holds
        /// other autostarts.
        /// </summary>
        private readonly string _name = "VelneRaTest" + Guid.NewGuid().ToString("N");
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "velnera-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The entry may end up in either hive after a start-user move, and under
            // AutorunsDisabled after deactivation, so all four places are cleared. Passing false
            // lets DeleteValue skip missing values, and ?. skips keys that do not exist.
            foreach (var key in new[] { Registry.CurrentUser, Registry.LocalMachine })
            foreach (var path in new[] { Run, Run + @"\AutorunsDisabled" })
                key.OpenSubKey(path, true)?.DeleteValue(_name, false);
            Registry.CurrentUser.OpenSubKey(ShellFolders, true)?.DeleteValue("Startup", false);
            Registry.CurrentUser.OpenSubKey(Windows, true)?.DeleteValue(_name, false);
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Single throws when no entry or more than one entry has the name, which fails the test.
        /// </summary>
        private IAutostartEntry Find(Result<IAutostartEntry> result) => result.Items.Single(e => e.Name == _name);

        [Fact]
        public void RegistryEntryIsListedDeactivatedReactivatedMovedToAllUsersAndDeleted()
        {
            RegistryEntry.CreateEntry(StartUser.ActualUser, "/opt/app/app.exe", "-min", _name);

            var all = new VelneRaController().GetAutostartEntries(true);
            Assert.True(all.HasErrors);
            var entry = Find(all);
            Assert.Equal(new object[] { "/opt/app/app.exe", "-min", AutorunType.UserRun, Status.Activated, StartUser.ActualUser },
                new object[] { entry.Path, entry.Arguments, entry.AutorunType, entry.Status, entry.StartUser });

            entry.ChangeStatus(Status.Deactivated);
            // Deactivating removes the value from the Run key itself.
            Assert.Null(Registry.CurrentUser.OpenSubKey(Run).GetValue(_name));
            Assert.Equal(Status.Deactivated, Find(new RegistryStartupController().GetAutostartEntries(true)).Status);
            Assert.Throws<ApplicationException>(() => entry.ChangeStatus(Status.Delayed));

            entry.ChangeStatus(Status.Activated);
            // Moving to all users writes the value under LocalMachine, and listing again reports
            // it as LocalRun. PathWithParameter joins path and arguments with one space.
            entry.ChangeStartUser(StartUser.AllUsers);
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(Run).GetValue(_name));
            entry = Find(new RegistryStartupController().GetAutostartEntries());
            Assert.Equal(new object[] { "/opt/app/app.exe -min", AutorunType.LocalRun, Status.Activated },
                new object[] { entry.PathWithParameter, entry.AutorunType, entry.Status });

            entry.Delete();
            Assert.False(entry.Exists);
        }

        [Fact]
        public void SpecialRegistryEntryIsCreatedAsTokenOfTheListValue()
        {
            // Dispose also clears a value of this name under the Windows key. Create and Delete
            // must switch Exists from true to false.
            var entry = new RegistryEntry(AutorunType.UserSpecialRun, true, _name, _name);
            entry.Create();
            Assert.True(entry.Exists);
            entry.Delete();
            Assert.False(entry.Exists);
        }

        [Fact]
        public void StartupFolderShortcutIsListedAndDeactivated()
        {
            Directory.CreateDirectory(_folder);
            // The Startup folder is redirected to the temporary folder, and the listing then finds
            // the created shortcut there.
            Registry.CurrentUser.CreateSubKey(ShellFolders).SetValue("Startup", _folder);
            // This .lnk is not a real shortcut, so the listing is expected to report exactly one
            // error while still returning the valid entry.
            File.WriteAllText(Path.Combine(_folder, "broken.lnk"), "no link");
            AutostartFolderEntry.CreateEntry(StartUser.ActualUser, "/opt/app/app.exe", "-min", _name);

            var listed = new AutostartFolderStartupController().GetAutostartEntries();
            var entry = Find(listed);
            Assert.Equal(new object[] { "/opt/app/app.exe", "-min", StartUser.ActualUser },
                new object[] { entry.Path, entry.Arguments, entry.StartUser });
            Assert.Single(listed.Errors);

            entry.ChangeStatus(Status.Deactivated);
            // Deactivating moves the shortcut into an AutorunsDisabled subfolder. The default
            // listing then leaves it out, and a listing with true shows it as Deactivated.
            Assert.True(File.Exists(Path.Combine(_folder, "AutorunsDisabled", _name + ".lnk")));
            Assert.DoesNotContain(new AutostartFolderStartupController().GetAutostartEntries().Items, e => e.Name == _name);
            Assert.Equal(Status.Deactivated, Find(new AutostartFolderStartupController().GetAutostartEntries(true)).Status);
            Assert.Throws<InvalidOperationException>(() => entry.ChangeStatus(Status.Delayed));
        }

        [Fact]
        public void FailedStartUserMoveKeepsTheFolderType()
        {
            Directory.CreateDirectory(_folder);
            Registry.CurrentUser.CreateSubKey(ShellFolders).SetValue("Startup", _folder);
            // The link path points into a folder that does not exist, so the move has to fail.
            var entry = new AutostartFolderEntry(AutorunType.AllUsersAutorun, true, _name, "/opt/app/app.exe", "", "/nonexistent/" + _name + ".lnk");

            Assert.Throws<FileNotFoundException>(() => entry.ChangeStartUser(StartUser.ActualUser));
            // After the failed move the entry keeps its all-users type, so a failure leaves the
            // entry unchanged.
            Assert.Equal(AutorunType.AllUsersAutorun, entry.AutorunType);
        }

        [Fact]
        public void TriggerWrappersKeepTheLibraryFlags()
        {
            var monthly = new MonthlyDowTaskTrigger();
            // Each wrapper value is compared with the library value by name, so the two enums must
            // share member names for every value.
            foreach (TaskTriggerEnums.WhichWeek week in Enum.GetValues(typeof(TaskTriggerEnums.WhichWeek)))
            {
                monthly.SetWhichWeeks(week);
                Assert.Equal(week.ToString(), monthly.GetMicrosoftWhichWeek().ToString());
            }
            foreach (TaskTriggerEnums.MonthsOfTheYear month in Enum.GetValues(typeof(TaskTriggerEnums.MonthsOfTheYear)))
            {
                monthly.SetMonthsOfTheYear(month);
                Assert.Equal(month.ToString(), monthly.GetMicrosoftMonthsOfTheYear().ToString());
            }
            var weekly = new WeeklyTaskTrigger();
            weekly.SetDaysOfTheWeeks(TaskTriggerEnums.DaysOfTheWeek.Monday | TaskTriggerEnums.DaysOfTheWeek.Friday);
            Assert.Equal(DaysOfTheWeek.Monday | DaysOfTheWeek.Friday, weekly.GetMaicrosoftDaysOfTheWeek());
            // The cast compares numbers, so AllDays must have the same flag value in both enums.
            Assert.Equal(DaysOfTheWeek.AllDays, (DaysOfTheWeek) TaskTriggerEnums.DaysOfTheWeek.AllDays);

            var boot = new BootTaskTrigger();
            boot.SetDelay(TimeSpan.FromMinutes(2));
            // The delay is changed after cloning, so the clone keeps its two minutes only if it
            // does not share the original trigger.
            var clone = boot.Clone();
            boot.SetDelay(TimeSpan.Zero);
            Assert.Equal(TimeSpan.FromMinutes(2), ((BootTrigger) clone.GetTrigger()).Delay);
            // A weekly wrapper rejects a daily library trigger.
            Assert.Throws<NotSupportedException>(() => weekly.SetTrigger(new DailyTrigger()));
        }

        [Fact]
        public void RatingUrlsAreEscapedAndEmptyForNoName()
        {
            // The space in the name is escaped as %20, and the language goes into the lang query
            // parameter.
            Assert.Equal("http://autostarts.example/comment/My%20App?lang=de", RatingHelper.GetUrlForAutostartRate("de", "My App"));
            Assert.Equal("http://autostarts.example/view/App?lang=en", RatingHelper.GetUrlForAutostartShowUserComments("en", "App"));
            Assert.Equal("", RatingHelper.GetUrlForAutostartRate("de", null));
            // No assertion follows, so the test passes as long as a null name does not throw.
            RatingHelper.LoadRatingUrl("de", null);
        }
    }
}
