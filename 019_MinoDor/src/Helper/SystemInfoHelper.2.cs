/*
 * Builds a diagnostic zip archive on a background task. It first asks msinfo32 to export a system
 * report to the temp folder, then copies the application's .log files there, and finally zips
 * those temp files together with caller-supplied extra files into the target path. The logger is
 * unlocked while its log files are read and relocked afterwards. Failures of the report step and
 * of zipping are logged rather than thrown, and the task result says whether the archive exists at
 * the end. Temporary copies are removed as they are archived, while the extra files stay in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using AlbeLix.Helper;
using AlbeLix.Models;
using CytaLin.Commons.Interfaces;

namespace MinoDor.Helper
{
    public class SystemInfoHelper
    {
        public static async Task<bool> WriteSysInfoToFile(string path, AppInformation appInfo, ICytaLin logger,
            List<string> additionalFiles)
        {
            // The work runs inside Task.Factory.StartNew, so the blocking process wait and the
            // file I/O stay off the caller's thread.
            return await Task<bool>.Factory.StartNew(() =>
            {
                try
                {
                    var filesToZip = new List<string>();
                    try
                    {
                        var msInfoFile = WriteMsInfo32ToFile();
                        if (File.Exists(msInfoFile))
                            filesToZip.Add(msInfoFile);
                        else
                            throw new ApplicationException("MsInfo32 file has not been added to system information");
                    }
                    catch (Exception ex)
                    {
                        // A missing or failing msinfo32 only costs the report entry, and
                        // collection of the log files still goes ahead.
                        logger?.Error(ex);
                    }

                    var dir = ApplicationPathHelper.GetApplicationLocalAppDataPath(appInfo);
                    if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                    {
                        try
                        {
                            // The logger is unlocked before reading so its .log files can be
                            // copied; with no logger the files are copied without this step.
                            logger?.Unlock();

                            if (logger == null || logger.IsUnlocked)
                            {
                                var logFiles = Directory.GetFiles(dir, "*.log");
                                if (logFiles.Length > 0)
                                {
                                    foreach (var logFile in logFiles)
                                    {
                                        var fileName = Path.GetFileName(logFile);
                                        if (!string.IsNullOrWhiteSpace(fileName))
                                        {
                                            // Each log is copied to the temp folder under its own
                                            // name, replacing any earlier copy, and ZipFiles
                                            // deletes these copies once they are archived.
                                            var tmpPath = Path.Combine(Path.GetTempPath(), fileName);
                                            if (File.Exists(tmpPath)) File.Delete(tmpPath);
                                            File.Copy(logFile, tmpPath);
                                            filesToZip.Add(tmpPath);
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // The finally block relocks the logger even when copying throws. Such
                            // an IOException is not caught here and surfaces through the awaited
                            // task.
                            if (logger != null && logger.IsUnlocked)
                                logger.Lock();
                        }
                    }

                    try
                    {
                        return ZipFiles(path, filesToZip, additionalFiles);
                    }
                    catch (Exception e)
                    {
                        logger?.Error(e);
                        return false;
                    }
                }
                catch (TaskCanceledException)
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// With an empty list nothing is written and the additional files are ignored. Any file
        /// already at the destination is left untouched, so the result then only reports whether
        /// that file exists.
        /// </summary>
        private static bool ZipFiles(string destinationPath, List<string> filesToZip, List<string> additionalFiles)
        {
            if (filesToZip != null && filesToZip.Count > 0)
            {
                // ZipArchiveMode.Create opens the path as a new file, so an existing archive is
                // deleted first.
                if (File.Exists(destinationPath)) File.Delete(destinationPath);
                using (var zip = System.IO.Compression.ZipFile.Open(destinationPath, ZipArchiveMode.Create))
                {
                    foreach (var fileToZip in filesToZip)
                        if (File.Exists(fileToZip))
                        {
                            // Entries are named by file name only, so the folder structure is
                            // dropped.
                            zip.CreateEntryFromFile(fileToZip, Path.GetFileName(fileToZip));
                            File.Delete(fileToZip);
                        }

                    if (additionalFiles != null)
                        foreach (var fileToZip in additionalFiles)
                            if (File.Exists(fileToZip)) zip.CreateEntryFromFile(fileToZip, Path.GetFileName(fileToZip));
                }
            }

            return File.Exists(destinationPath);
        }

        /// <summary>
        /// Runs msinfo32.exe from the system folder with /nfo to write SystemInformation.nfo into
        /// the temp folder, and returns that path on exit code 0. Otherwise it throws with the
        /// standard error text or a generic exit-code message, or throws FileNotFoundException when
        /// the executable is absent.
        /// </summary>
        private static string WriteMsInfo32ToFile()
        {
            var msinfo32 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "msinfo32.exe");
            if (!string.IsNullOrEmpty(msinfo32) && File.Exists(msinfo32))
            {
                var file = Path.Combine(Path.GetTempPath(), "SystemInformation.nfo");
                if (File.Exists(file)) File.Delete(file);
                var startInfo = new ProcessStartInfo(msinfo32, "/nfo \"" + file + "\"");
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.CreateNoWindow = true;
                startInfo.RedirectStandardError = true;
                startInfo.UseShellExecute = false;
                var process = Process.Start(startInfo);
                // The code stays -1 when Process.Start returns null, which leads to the exit-code
                // exception below.
                var code = -1;
                string stdError = null;
                if (process != null)
                {
                    // Standard error is read to the end before WaitForExit, so a full redirected
                    // pipe cannot stall the child process while this thread waits.
                    stdError = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    code = process.ExitCode;
                    process.Close();
                }

                if (code == 0)
                {
                    return file;
                }

                if (!string.IsNullOrWhiteSpace(stdError))
                {
                    throw new ApplicationException(stdError);
                }

                throw new ApplicationException("MsInfo32 ExitCode != 0");
            }

            throw new FileNotFoundException("MSInfo32.exe was not found at " + msinfo32);
        }
    }
}
