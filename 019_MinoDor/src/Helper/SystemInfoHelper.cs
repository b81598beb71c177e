using AlbeLix.Helper;
using AlbeLix.Models;
using CytaLin.Commons.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace MinoDor.Helper
{
    /// <summary>
    /// Collects an event log export, an msinfo32 report and the application's log files into one
    /// zip file.
    /// </summary>
    public class SystemInfoHelper
    {
        /// <summary>
        /// Writes the system information to file.
        /// </summary>
        /// <param name="path">The file destination-path to write the screenshot to.</param>
        /// <param name="appInfo">The application info.</param>
        /// <param name="logger">The logger for logging the log file of th current application</param>
        /// <param name="additionalFiles">The additional files that should be put into the zip file</param>
        /// <returns>
        /// True if and only if writing the files succeeded.
        /// </returns>
        public static async Task<bool> WriteSysInfoToFile(string path, AppInformation appInfo, ICytaLin logger, List<string> additionalFiles)
        {
            // Runs on a separate task because waiting for msinfo32 and copying files block.
            return await Task.Factory.StartNew(() =>
             {
                try
                {
                    var filesToZip = new List<string>();
                    // A failure here is only logged and the zip is still built. If the event log
                    // step throws, msinfo32 is never run.
                    try
                    {
                        // Create EventLog File and add to file list
                        var eventLog = WriteEventLogToFile();
                        if (File.Exists(eventLog))
                            filesToZip.Add(eventLog);
                        else
                            throw new ApplicationException("Eventlog file has not been added to system information");

                        var msInfo32 = WriteMsInfo32ToFile();
                        if (File.Exists(msInfo32))
                            filesToZip.Add(msInfo32);
                        else
                            throw new ApplicationException("MsInfo32 file has not been added to system information");
                    }
                    catch (Exception ex)
                    {
                        logger?.Error(ex);
                    }

                    // Try to read and lock the current logfile created by CytaLin framework
                    var whereAreTheLogFiles = ApplicationPathHelper.GetApplicationLocalAppDataPath(appInfo);
                    if (!string.IsNullOrEmpty(whereAreTheLogFiles) && Directory.Exists(whereAreTheLogFiles))
                    {
                        try
                        {
                            // Make kind of a transaction. Get the current rotated logfiles and lock log file access until they are zipped.
                            logger?.Unlock();
                            if (logger == null || logger.IsUnlocked)
                            {

                                var appLogFiles = Directory.GetFiles(whereAreTheLogFiles, "*.log").ToList(); // Gets count 0 on no files found
                                appLogFiles.AddRange(Directory.GetFiles(whereAreTheLogFiles, "*.json"));
                                if (appLogFiles.Count > 0)
                                {
                                    foreach (var logFile in appLogFiles)
                                    {
                                        var fileName = Path.GetFileName(logFile);
                                        if (!string.IsNullOrWhiteSpace(fileName))
                                        {
                                            // Copy the log file to temp file. While zipping all files the logfiles may already be rotated by CytaLin 
                                            var logFileToZip = Path.Combine(Path.GetTempPath(), fileName);
                                            // File.Copy without overwrite throws when the target
                                            // exists, so a copy left from an earlier run is
                                            // removed first.
                                            if (File.Exists(logFileToZip))
                                                File.Delete(logFileToZip);

                                            File.Copy(logFile, logFileToZip);
                                            filesToZip.Add(logFileToZip);
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            if (logger != null && logger.IsUnlocked)
                                logger.Lock();
                        }
                    }

                    try
                    {
                        // ZipFiles deletes every file in filesToZip after adding it, which removes
                        // the temp log copies, EventLog.evtx and the nfo file. additionalFiles are
                        // left in place.
                        return ZipFiles(path, filesToZip, additionalFiles);
                    }
                    catch (Exception ex)
                    {
                        logger?.Error(ex);
                        return false;
                    }
                }
                catch(TaskCanceledException)
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// Writes the recent application eventlog as .evtx to the %temp% directory
        /// </summary>
        /// <returns>String. A full path to the .evtx file</returns>
        private static string WriteEventLogToFile()
        {
            var logName = "Application";
			var query = "<QueryList><Query Id=\"0\" Path = \"Application\"><Select Path=\"Application\">*[System[(EventID=1000 or EventID=1026)]]</Select></Query></QueryList>";
			var eventLogFile = Path.Combine(Path.GetTempPath(), "EventLog.evtx");

            if(File.Exists(eventLogFile))
                File.Delete(eventLogFile);

            try
            {
                // The query limits the export to events with ID 1000 or 1026. The target was
                // deleted beforehand so the export writes a new file.
                EventLogSession.GlobalSession.ExportLogAndMessages(logName, PathType.LogName, query, eventLogFile, true, CultureInfo.InvariantCulture);
            }
            catch (EventLogException ex)
			{
                // Ignore Error, no Application eventlog available
                if (new Win32Exception(267).Message.Equals(ex.Message))
                {
                    // Nothing to do here.
                }
                else
                {
                    throw;
                }
			}
            return eventLogFile;
        }

        /// <summary>
        /// Zips the files.
        /// </summary>
        /// <param name="destinationPath">The destination file name</param>
        /// <param name="filesToZip">Files to compress</param>
        /// <param name="additionalFiles">The files that are additional, besides the log files</param>
        /// <returns>True, if successful</returns>
        private static bool ZipFiles(string destinationPath, List<string> filesToZip, List<string> additionalFiles)
        {
            // With an empty file list nothing is written, so additionalFiles alone never produce a
            // zip. An existing destination is deleted first because ZipArchiveMode.Create does not
            // overwrite.
            if (filesToZip != null && filesToZip.Count > 0)
            {
                // Check if the dest file exists already, and if we are allowed to overwrite the 
                // ZipFile.Open() behavior has changed to the behavior up to v.4.0.30319
                if (File.Exists(destinationPath))
                    File.Delete(destinationPath);
                else
                {
                    // Like ZipFile.Open(), we create the directory if it does not exist.
                    if (!Directory.Exists(Path.GetDirectoryName(destinationPath)))
                        Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                }

                // Open the zip file, to add the logfile
                using (ZipArchive zipFile = ZipFile.Open(destinationPath, ZipArchiveMode.Create))
                {
                    foreach (var file in filesToZip)
                    {
                        if (File.Exists(file))
                        {
                            // Entries are named by file name only, so two sources with the same
                            // name give duplicate entries.
                            zipFile.CreateEntryFromFile(file, Path.GetFileName(file));
                            File.Delete(file);
                        }
                    }

                    if (additionalFiles != null)
                    {
                        foreach (var file in additionalFiles)
                        {
                            if (File.Exists(file))
                                zipFile.CreateEntryFromFile(file, Path.GetFileName(file));
                        }
                    }
                }
            }
            return File.Exists(destinationPath);
        }

        /// <summary>
        /// Writes the system information to a file in temporary path.
        /// </summary>
        /// <returns>String. Dateipath</returns>
        private static string WriteMsInfo32ToFile()
        {
 
            // msinfo32.exe is looked up only in the System folder. When it is absent,
            // FileNotFoundException is thrown and logged by the caller.
            var msinfo32Path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "msinfo32.exe");
            if(!string.IsNullOrEmpty(msinfo32Path) && File.Exists(msinfo32Path))
            {
                var nfoFileDestination = Path.Combine(Path.GetTempPath(), "SystemInformation.nfo");
                if (File.Exists(nfoFileDestination))
                    File.Delete(nfoFileDestination);

                var procInfo = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = msinfo32Path,
                        Arguments = $"/nfo \"{nfoFileDestination}\"",

                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    }
                };

				procInfo.Start();

				string cv_error = null;
				// Both redirected streams are drained on their own threads before WaitForExit.
				// Otherwise a full pipe buffer could block the child, and the wait would never
				// return.
				var errorThread = new Thread((ThreadStart)delegate { cv_error = procInfo.StandardError.ReadToEnd(); });
				errorThread.Start();

				string cv_out = null;
				var outThread = new Thread((ThreadStart)delegate { cv_out = procInfo.StandardOutput.ReadToEnd(); });
				outThread.Start();

				string output = null;
				int exitCode = -1;

				procInfo.WaitForExit();
				exitCode = procInfo.ExitCode;
				outThread.Join();
				errorThread.Join();

				procInfo.Close();

				// Only exit code 0 counts as success; the caller checks whether the nfo file
				// exists.
				if (exitCode == 0)
				{
					return nfoFileDestination;
				}
				else if (!string.IsNullOrWhiteSpace(output))
				{
					throw new ApplicationException(output);
				}
				else
				{
					throw new ApplicationException("MsInfo32 ExitCode != 0");
				}
			}
			else
            {
                throw new FileNotFoundException("MSInfo32.exe was not found at " + msinfo32Path);
            }
        }
    }
}
