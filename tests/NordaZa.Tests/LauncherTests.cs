/*
 * Runs the launcher executable under mono in a temporary install folder and checks which program
 * version it starts. The constructor copies the launcher assembly into inst, and App builds a
 * program folder whose app.sh writes its version and arguments into started.txt. Run writes
 * Launcher.cfg, starts the launcher with -x and returns what the script wrote. The config places
 * Download, Backup and Program beside inst through {NordaZaPath}/.., so each test arranges these
 * folders and reads the outcome.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace NordaZa.Tests
{
    /// <summary>
    /// Runs "mono NordaZa.exe" in a temporary install folder, as the launcher is started, with the
    /// update plug-in in the program folder and a shell script as the program.
    /// </summary>
    public class LauncherTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "nordaza-" + Guid.NewGuid().ToString("N"));
        private string Program => Path.Combine(_root, "Program");
        private string Download => Path.Combine(_root, "Download");
        private string Backup => Path.Combine(_root, "Backup");
        private string Started => Path.Combine(_root, "started.txt");

        public LauncherTests()
        {
            var inst = Directory.CreateDirectory(Path.Combine(_root, "inst")).FullName;
            File.Copy(typeof(Update.UpdateManager).Assembly.Location, Path.Combine(inst, "NordaZa.exe"));
        }

        public void Dispose() => Directory.Delete(_root, true);

        private void App(string folder, string version, bool plugin = true)
        {
            Directory.CreateDirectory(folder);
            var script = Path.Combine(folder, "app.sh");
            // The script records its version and every argument it got, so "new -x" means the new
            // program started with the launcher's own argument.
            File.WriteAllText(script, "#!/bin/sh\necho " + version + " \"$@\" > '" + Started + "'\n");
            // Marks the script executable so it can be run directly.
            Process.Start("chmod", "+x '" + script + "'").WaitForExit();
            // Only folders made with plugin true get the update routines library; download folders
            // are made without it.
            if (plugin)
                File.Copy(typeof(UpdateRoutines.MoveFoldersApplyUpdate).Assembly.Location,
                    Path.Combine(folder, "NordaZa.UpdateRoutines.dll"));
        }

        private string Run(string downloadFolder = "{NordaZaPath}/../Download", bool config = true)
        {
            if (config)
                File.WriteAllText(Path.Combine(_root, "inst", "Launcher.cfg"),
                    "<UpdateConfiguration><DownloadFolder>" + downloadFolder + "</DownloadFolder>" +
                    "<BackupFolder>{NordaZaPath}/../Backup</BackupFolder><ProgramFolder>{NordaZaPath}/../Program</ProgramFolder>" +
                    "<ExecutablePath>{NordaZaPath}/../Program/app.sh</ExecutablePath></UpdateConfiguration>");
            var p = Process.Start(new ProcessStartInfo("mono", "'" + Path.Combine(_root, "inst", "NordaZa.exe") + "' -x")
                { UseShellExecute = false, RedirectStandardError = true });
            // Standard error is read to the end before waiting for exit, so a full pipe cannot
            // stall the child.
            var error = p.StandardError.ReadToEnd();
            p.WaitForExit();
            Assert.True(p.ExitCode == 0, error);
            // Polls up to 50 times at 100 ms, about 5 seconds, for the script's file; one more 100
            // ms pause follows before it is read.
            for (var i = 0; i < 50 && !File.Exists(Started); i++) Thread.Sleep(100);
            Thread.Sleep(100);
            // Null means no program wrote its file within that time.
            return File.Exists(Started) ? File.ReadAllText(Started).Trim() : null;
        }

        [Fact]
        public void WaitingUpdateIsAppliedThroughPluginAndProgramStarted()
        {
            App(Program, "old");
            App(Download, "new", false);

            Assert.Equal("new -x", Run());
            Assert.False(Directory.Exists(Backup));
            Assert.False(Directory.Exists(Download));
            Assert.Contains("new", File.ReadAllText(Path.Combine(Program, "app.sh")));
        }

        [Fact]
        public void FailedUpdateIsRevertedByPlugin()
        {
            App(Program, "old");
            // a download folder inside the program folder leaves with the old program, so the move fails
            App(Path.Combine(Program, "update"), "new", false);

            Assert.Equal("old -x", Run("{NordaZaPath}/../Program/update"));
            Assert.False(Directory.Exists(Backup));
            Assert.Contains("old", File.ReadAllText(Path.Combine(Program, "app.sh")));
        }

        [Fact]
        public void InterruptedUpdateIsRevertedFromBackup()
        {
            // Only a backup exists, so the launcher must bring it back as the program and start
            // the old version.
            App(Backup, "old");

            Assert.Equal("old -x", Run());
            Assert.False(Directory.Exists(Backup));
        }

        [Fact]
        public void PartialDownloadIsNotApplied()
        {
            App(Program, "old");
            App(Download, "new", false);
            // An empty .part file in the download folder is enough to keep the update from being
            // applied.
            File.WriteAllText(Path.Combine(Download, "app.zip.part"), "");

            Assert.Equal("old -x", Run());
            Assert.True(Directory.Exists(Download));
        }

        [Fact]
        public void MissingLauncherCfgFallsBackToDefaults()
        {
            // Without Launcher.cfg the launcher still exits with 0 but starts no program in these
            // folders.
            Assert.Null(Run(config: false));
        }
    }
}
