/*
 * Covers settings and application information. It builds AppInformation from the SyncManager
 * program's settings, splits versions into major and minor parts, saves a BaseSettings subclass
 * and loads it back, moves a broken settings file aside, and checks the local app-data paths.
 */
using System;
using System.IO;
using AlbeLix.Factories;
using AlbeLix.Helper;
using AlbeLix.Models;
using Newtonsoft.Json;
using Xunit;

namespace AlbeLix.Tests
{
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own empty folder,
        /// which Dispose removes with all its contents.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "albelix-" + Guid.NewGuid().ToString("N"));

        public SettingsTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        private class MySettings : BaseSettings
        {
            public MySettings() { }
            public MySettings(string path) : base(path) { }
            /// <summary>
            /// The default of 120 differs from the 30 saved below, so a loaded 30 proves that the
            /// subclass's own property was written and read.
            /// </summary>
            public int PollingDurationInSeconds { get; set; } = 120;
        }

        [Fact]
        public void AppInformationIsMadeFromTheProgramsSettingsWithTheirTypes()
        {
            // The expected values are those of the SyncManager program's settings, so they change
            // when that program's settings change.
            var app = AppInformationFactory.Create(SyncManager.Properties.Settings.Default.Properties, null);

            Assert.Equal("SyncManager", app.AppName);
            Assert.Equal("Obrotia", app.CompanyName);
            Assert.Equal(24.01, app.Version);
            Assert.Equal(47, app.AppId);
            Assert.Equal(2025, app.Year);
            Assert.Equal(29.9, app.Price);
            Assert.Equal("59635", app.BuildNumber);
            Assert.Equal("59635", app.BuildId);
            Assert.NotNull(app.Features);
        }

        [Theory]
        [InlineData(24.01, "24.01", 24, 1)]
        [InlineData(25, "25.00", 25, 0)]
        [InlineData(24.1, "24.10", 24, 10)]
        public void VersionParts(double version, string shown, int major, int minor)
        {
            var app = new AppInformation { Version = version };
            Assert.Equal(shown, app.VersionString);
            Assert.Equal(major, ApplicationHelper.GetMajorVersion(app));
            Assert.Equal(minor, ApplicationHelper.GetMinorVersion(app));
        }

        [Fact]
        public void SettingsAreSavedAndLoadedBackToTheSameFile()
        {
            var path = Path.Combine(_dir, "Settings.json");
            new MySettings(path) { Language = "de", MainWindowLeft = 12.5, IsExpired = true, Version = 24.01, PollingDurationInSeconds = 30 }.Save();

            var loaded = BaseSettings.Load<MySettings>(path);
            Assert.Equal("de", loaded.Language);
            Assert.Equal(12.5, loaded.MainWindowLeft);
            // MainWindowTop was never set, so it must come back null rather than 0.
            Assert.Null(loaded.MainWindowTop);
            Assert.True(loaded.IsExpired);
            Assert.Equal(30, loaded.PollingDurationInSeconds);

            loaded.Language = "en";
            loaded.Save();
            // The untyped Load reads the same file, which shows that the second Save overwrote it
            // in place.
            Assert.Equal("en", BaseSettings.Load(path).Language);
        }

        [Fact]
        public void BrokenSettingsFileThrowsAndIsMovedAside()
        {
            var path = Path.Combine(_dir, "Settings.json");
            File.WriteAllText(path, "{ \"Language\": ");

            // ThrowsAny also accepts subclasses, such as Newtonsoft's reader exception, which
            // derives from JsonException.
            Assert.ThrowsAny<JsonException>(() => BaseSettings.Load(path));
            // The backup keeps the broken text unchanged, and the original path no longer exists
            // afterwards.
            var backup = SettingsFileBackupHelper.BackupInvalidSettingsFile(null, path);

            Assert.False(File.Exists(path));
            Assert.Equal("{ \"Language\": ", File.ReadAllText(backup));
        }

        [Fact]
        public void PathsLieUnderLocalAppDataCompanyAndApp()
        {
            // A random company name keeps real app-data folders untouched, and the finally block
            // deletes that company folder with everything under it.
            var company = "AlbeLixTest" + Guid.NewGuid().ToString("N");
            var app = new AppInformation { CompanyName = company, AppName = "SyncManager" };
            try
            {
                var companyDir = ApplicationPathHelper.GetCompanyLocalAppDataPath(company);
                var appDir = ApplicationPathHelper.GetApplicationLocalAppDataPath(app);
                Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), company), companyDir);
                // The app path call must create the folder, not only return its name.
                Assert.True(Directory.Exists(appDir));
                Assert.Equal(Path.Combine(companyDir, "SyncManager", "Settings.json"), ApplicationPathHelper.GetApplicationJsonSettingsPath(app));
                Assert.Equal("WellaNia.exe", Path.GetFileName(ApplicationPathHelper.GetTranslatorPath()));
                // With no AppName the path call throws NullReferenceException, and this assertion
                // expects exactly that.
                Assert.Throws<NullReferenceException>(() => ApplicationPathHelper.GetApplicationLocalAppDataPath(new AppInformation { CompanyName = company }));
            }
            finally
            {
                Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), company), true);
            }
        }
    }
}
