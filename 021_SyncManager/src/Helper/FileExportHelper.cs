/*
 * Writes a plain-text protocol of one sync job's log into a target folder and returns the file's
 * path. The file name is built from the job title and the current time, then shortened and
 * sanitized. The lines come from localized resources and the log items. The folder is then
 * searched for an existing protocol whose name starts with the same prefix: if one is found, its
 * path is returned and nothing is written; otherwise a new file is written. A failure outside the
 * folder lookup makes it return null.
 */
using CytaLin.Commons.Interfaces;
using SyncManager.Global.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace SyncManager.Helper
{
    public class FileExportHelper
    {
        public static string CreateSyncJobProtocol(Guid jobId, string jobTitle, SyncLog syncLog, string targetfolder, ICytaLin log)
        {
            try
            {
                var maxLength = 255;
                // DateTime.Now becomes text through the current culture, so the name's length and
                // characters vary by locale.
                var fileName = jobTitle + " " + DateTime.Now + ".txt";

                if (fileName.Length > maxLength)
                {
                    var nameDatelength = DateTime.Now.ToString().Length;
                    var titleLength = jobTitle.Length;
                    // wenn accordingname länger ist als timestamp reduzier länge um timestmp
                    if (titleLength > nameDatelength)
                    {
                        // Example: a 260-character title and a 19-character timestamp give 260 -
                        // 19 - 5 = 236 title characters. The name is then those plus the
                        // timestamp, 255 characters, with no space and no .txt extension.
                        titleLength = titleLength - nameDatelength - 5; // Rest;
                    }

                    fileName = jobTitle.Substring(0, titleLength) + DateTime.Now;
                }
                // remove chars which are not allowed
                foreach (var c in Path.GetInvalidFileNameChars())
                {
                    // Runs after shortening, so characters such as colons or slashes from the
                    // timestamp become underscores.
                    fileName = fileName.Replace(c, '_');
                }
            
                List<string> txt;
                // The detailed listing needs both a non-blank title and a log. Otherwise the
                // header is followed by the Export.File.Error text, and a null log leaves the time
                // placeholder empty.
                if (!string.IsNullOrWhiteSpace(jobTitle) && syncLog != null)
                {
                    txt = new List<string>
                    {
                        string.Format((string)Application.Current.Resources["SyncManager.SyncLog.Export.File.SyncJob"],
                            jobTitle, jobId),
                        string.Format((string)Application.Current.Resources["SyncManager.SyncLog.Export.File.SyncTime"],
                            syncLog.LastSync),
                        " "
                    };

                    if (syncLog.LogItems != null && syncLog.LogItems.Count > 0)
                    {
                        foreach (var item in syncLog.LogItems)
                        {
                            txt.Add(item.ToString());
                        }
                    }
                    else
                    {
                        txt.Add((string)Application.Current.Resources["SyncManager.SyncLog.Export.File.Nothing"]);
                    }
                }
                else
                {
                    txt = new List<string>
                    {
                        string.Format((string)Application.Current.Resources["SyncManager.SyncLog.Export.File.SyncJob"],
                            jobTitle, jobId),
                        string.Format((string)Application.Current.Resources["SyncManager.SyncLog.Export.File.SyncTime"],
                            syncLog?.LastSync),
                        " ",
                        (string)Application.Current.Resources["SyncManager.SyncLog.Export.File.Error"]
                    };
                }

                var createNew = false;
                try
                {
                    var directoryFiles = Directory.GetFiles(targetfolder).ToList();
                    // The prefix is the full name minus its last seven characters, compared
                    // against existing file names without their extension.
                    if (directoryFiles.Any(file => Path.GetFileNameWithoutExtension(file).StartsWith(fileName.Substring(0, fileName.Length - 7))))
                    {
                        log.Warn("found a file that has been created lateley.");
                        createNew = false;
                        // Last returns the path as Directory.GetFiles gives it, not a bare name.
                        // When that path is rooted, Path.Combine below returns it unchanged.
                        fileName = directoryFiles.Last(file =>
                            Path.GetFileNameWithoutExtension(file).StartsWith(fileName.Substring(0, fileName.Length - 7)));
                    }
                    else
                    {
                        createNew = true;
                    }
                }
                catch (Exception)
                {
                    // If the folder listing fails, a new file is written; if that write also
                    // fails, null is returned.
                    log.Error("Cannot get information about latest logfile creations.");
                    createNew = true;
                }

                if (createNew)
                {
                    File.WriteAllLines(Path.Combine(targetfolder, fileName), txt.ToArray());
                }
                else
                {
                    log.Info("Open old protocol");
                }

                return Path.Combine(targetfolder, fileName);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
