/*
 * Compares two folder trees and makes them match, either one way or in both directions, keeping a
 * SyncDB of known files and folders with their hashes between runs. SyncFolders checks that both
 * roots exist, takes syncLock, fills the database on its first run, and then picks the one-way or
 * two-way path. Each path first walks the trees recursively and fills a list of SyncFileObject
 * work items: copy, delete, rename, and create, delete or rename a directory. SyncList then
 * carries out those items, and after each successful step ProcessDbUpdatesForSFO applies the
 * database changes the item carries. InitDatabase must run before SyncFolders, because every scan
 * reads _syncDB. Progress and errors are reported only through the public events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using TalnoRex.Database;
using TalnoRex.Enums;
using TalnoRex.Events;
using TalnoRex.Helpers;
using TalnoRex.Helpers.HardLink;
using CytaLin.Commons.Interfaces;
using ZetaLongPaths;
using ZetaLongPaths.Native;
using System.Linq;
using FileAttributes = ZetaLongPaths.Native.FileAttributes;
using FileAccess = System.IO.FileAccess;

namespace TalnoRex.Synchronisation
{
	/// <summary>
	/// Main class that deals with the folder/file synchronization
	/// </summary>
	public class SyncEngine
    {
        #region private/public variables

        /// <summary>
        /// Stays null until InitDatabase runs. The scans use the stored hashes and paths to tell a
        /// rename or a deletion apart from a new file, and SyncList writes back to it after each
        /// completed item.
        /// </summary>
        private SyncDB _syncDB;
		/// <summary>
		/// SyncFolders holds this lock for the whole run, from the database scan to the last item.
		/// A second call on the same engine therefore waits until the first one finishes. The lock
		/// is public, so callers can also take it.
		/// </summary>
		public readonly object syncLock = new();
        /// <summary>
        /// Flag to determine the sync status
        /// </summary>
        public bool IsSynching { get; set; }
		/// <summary>
		/// Every use in this class goes through the null-conditional operator, so a null logger
		/// just means nothing is logged here. The same instance is also passed on to SyncDB.
		/// </summary>
		private readonly ICytaLin _log;
        #endregion

        #region long path helpers
        /// <summary>
        /// SyncFolders overwrites this from the job at the start of every run, so it holds the
        /// value of the last job. When it is true, the scans skip hard-linked files and
        /// junction-point folders.
        /// </summary>
        private bool IgnoreReparsePoints = false;
		/// <summary>
		/// Constructor 
		/// </summary>
		public SyncEngine(ICytaLin log)
        {
            // Only stores the logger. The database is created later by InitDatabase.
            _log = log;
        }
        /// <summary>
        /// Get sync database 
        /// </summary>
        public SyncDB GetDB()
        {
            // Returns null until InitDatabase has been called.
            return _syncDB;
        }
		/// <summary>
		/// Recursivly fetches all files from a root directory in a 
		/// preorder depth-first search manner
		/// </summary>
		private void GetFolderFileStructureDirectional(SyncObject syncJob, ref List<SyncFileObject> syncList, string baseFolderOverwrite = null, string targetFolderOverwrite = null)
        {
            // Builds the one-way work list with a preorder, depth-first walk: the files of one
            // folder pair are handled first, then the method calls itself for each subfolder. The
            // top-level call passes no overwrite paths, so the roots come from the job and swap
            // for RIGHTTOLEFT. Recursive calls pass the exact child paths, so the swap is done
            // only once.
            string baseFolder = syncJob.BaseFolder;
            string targetFolder = syncJob.TargetFolder;
            if (syncJob.Direction == SyncDirection.RIGHTTOLEFT)
            {
                baseFolder = syncJob.TargetFolder;
                targetFolder = syncJob.BaseFolder;
            }

            if (baseFolderOverwrite != null)
            {
                baseFolder = baseFolderOverwrite;
            }

            if (targetFolderOverwrite != null)
            {
                targetFolder = targetFolderOverwrite;
            }

            // Cancellation is checked once per folder before any disk access. The
            // OperationCanceledException thrown here travels up to SyncFolders, which reports
            // CANCELLED.
            syncJob.CancelToken.ThrowIfCancellationRequested();
            var baseDir = new ZlpDirectoryInfo(baseFolder);

            var targetDir = new ZlpDirectoryInfo(targetFolder);
            // The target listing is kept so that, after the base files are processed, target names
            // with no base counterpart can be queued for deletion.
            var targetFiles = targetDir.GetFiles();

            var baseFiles = baseDir.GetFiles();

            // Once a directory rename is queued for this folder, the file scan and the recursion
            // below are skipped, because moving the folder already brings its contents along.
            bool hasDirMoveBeenProcessed = false;
            bool createDirectory = false;

            // The target folder is missing. The code either finds an existing folder recorded in
            // the database with the same hash or object id and queues a rename, or queues a fresh
            // creation.
            if (!targetDir.Exists)
            {
                var source = new DBDirectoryInfo(baseDir, true, true);
                HashSet<DBDirectoryInfo> existingSourceDirs = new HashSet<DBDirectoryInfo>();
                // An empty base folder skips the database lookup. The set stays empty, so the
                // count test below sets createDirectory and an empty folder is always created
                // rather than matched.
                if (!baseDir.IsEmpty)
                {
                    existingSourceDirs = _syncDB.GetDirectoriesWithSameHashOrObjectId(source.Path, source.Hash);
                }
                // If the lookup returns null, createDirectory stays false, so this folder gets
                // neither a rename nor a creation.
                if (existingSourceDirs != null)
                {
                    if (existingSourceDirs.Count == 0)
                    {
                        createDirectory = true;
                    }
                    else
                    {
                        // createDirectory is set to true at the start of every candidate. Only the
                        // first candidate that passes the test below queues a rename and stops the
                        // loop; if none passes, creation is queued.
                        foreach (var existingSourceDir in existingSourceDirs)
                        {
                            try
                            {
                                // Worked example: the target is D:\T\New and does not exist, the
                                // base is C:\B\New, and the database holds a matching candidate
                                // named Old. sourceRenameTarget becomes D:\T\Old and
                                // targetRenameSourceFolder becomes D:\T\New, so the old-named
                                // target copy is renamed in place.
                                var sourceRenameTarget = new ZlpDirectoryInfo(targetDir.Parent + "\\" + existingSourceDir.Name);
                                var targetRenameSourceFolder = new ZlpDirectoryInfo(targetDir.Parent + "\\" + baseDir.Name);
                                var existingDBFolder = new ZlpDirectoryInfo(existingSourceDir.ToString());
                                var targetRenameDBFolder = new ZlpDirectoryInfo(existingSourceDir.Path + "\\" + baseDir.Name);
                                createDirectory = true;

                                // A rename is queued only when the candidate is not the source
                                // folder itself and a folder with the candidate's name still
                                // exists beside the missing target.
                                if (!existingSourceDir.ToString().Equals(source.ToString()) && sourceRenameTarget.Exists)
                                {
                                    SyncFileObject sfoRename = new SyncFileObject(sourceRenameTarget, targetRenameSourceFolder, SyncFileMode.RENAME_DIRECTORY);

                                    // The first pair updates the database entry of the matched
                                    // folder to the new name, and the second updates the
                                    // target-side entry. ProcessDbUpdatesForSFO applies both pairs
                                    // through RenameDirectory after the move succeeds.
                                    sfoRename.FoldersToRename.Add(new(existingDBFolder, targetRenameDBFolder));
                                    sfoRename.FoldersToRename.Add(new(sourceRenameTarget, targetRenameSourceFolder));
                                    hasDirMoveBeenProcessed = true;
                                    syncList.Add(sfoRename);
                                    createDirectory = false;
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                                // An error with one candidate is swallowed only when the job
                                // ignores errors; otherwise it ends the scan.
                                if (!syncJob.IgnoreErrors)
                                {
                                    throw;
                                }
                            }
                        }
                    }
                }

                if (createDirectory)
                {
                    // After SyncList creates the folder, both the target and the base path are
                    // written to the database, so the next run knows the pair.
                    SyncFileObject sfo = new SyncFileObject(baseDir, targetDir, SyncFileMode.CREATE_DIRECTORY)
					{
						IsNASFolder = syncJob.TargetFolderIsNAS
					};
                    sfo.AddFoldersToDb.Add(targetDir.ToString());
                    sfo.AddFoldersToDb.Add(baseDir.ToString());
                    syncList.Add(sfo);
                }
            }

            if (!hasDirMoveBeenProcessed)
            {
			    // Loads the stored records for this base folder, keyed by the id made from its
			    // full path. They are searched below for files that vanished from disk but whose
			    // hash matches a new file.
			    HashSet<DBFileInfo> storedFileInfosTarget = _syncDB.GetFiles(SyncDB.GetDatabaseFileOrPathId(baseDir.FullName));

			    foreach (var f in baseFiles)
                {
                    // ScannedFiles adds up across every level of recursion.
                    // SyncFoldersOneDirectional resets it to zero before the walk.
                    syncJob.ScannedFiles++;
                    ScanStatusOperation?.Invoke(new(SyncStatus.SCANONGOING, syncJob.ScannedFiles));
				    try
				    {
					    // The condition reduces to "not ignoring reparse points, or not a hard
					    // link", so hard links are skipped only when IgnoreReparsePoints is true.
					    if ((IgnoreReparsePoints &&
						    !HardlinkWrapper.IsHardlink(f)) || !IgnoreReparsePoints)

                        {
						    // A separator is added only when the folder string lacks one. For
						    // example, "D:\T" and "a.txt" give "D:\T\a.txt", and "D:\T\" gives the
						    // same.
						    var fileInfoTarget = new ZlpFileInfo(targetFolder.EndsWith("\\") ? targetFolder + f.Name : targetFolder + "\\" + f.Name);
                            // A cancel found here returns from this folder only. The caller's loop
                            // then starts the next sibling, whose ThrowIfCancellationRequested at
                            // the top turns the cancel into an exception.
                            if (syncJob.CancelToken.IsCancellationRequested)
                            {
                                StatusOperation?.Invoke(new TalnoRexStatusEvent(new ZlpFileInfo(baseFolder), new ZlpFileInfo(targetFolder), SyncStatus.CANCELLED));
                                
							    return;
                            }

						    // A file missing on the target side may be either a new file or a
						    // renamed one, so its hash is computed before choosing between a copy
						    // and a rename.
						    if (!fileInfoTarget.Exists)
						    {
							    string srchash = null;
							    // A null hash is treated as a file in use: ACCESS_DENIED is raised
							    // and the file gets no work item in this run.
							    srchash = HashHelper.GetBlake2Hash(f, syncJob.CancelToken);

							    if (srchash is null)
							    {
								    //File is in use!
								    OnFileError?.Invoke(new (f, fileInfoTarget, ErrorTypes.ACCESS_DENIED));
								    continue;
							    }

							    // Records whether the base file is already in the database. If it
							    // is, the copy item below adds only the target path.
							    var isKnowDbFile = _syncDB.ContainsFile(SyncDB.GetDatabaseFileOrPathId(baseDir.FullName), f.Name);
							    bool movedToLateProcessing = false;
							    
							    // Rename detection: a stored record whose file is gone from disk,
							    // whose hash equals the new file's hash, whose name differs, and
							    // whose new name does not yet exist on the target side.
							    foreach (var existingFileInfo in storedFileInfosTarget)
							    {
								    ZlpFileInfo targetRenameTarget = new ZlpFileInfo(targetDir.GetFullPath() + "\\" + f.Name);
								    if (!File.Exists(existingFileInfo.ToString()))
								    {
									    if ((existingFileInfo.Hash.Equals(srchash)) && (!existingFileInfo.GetFullName().Equals(f.FullName)) &&
										    !targetRenameTarget.Exists)
									    {
										    ZlpFileInfo renameTarget = new(targetDir.GetFullPath() + "\\" + existingFileInfo.Name);
										    // If the target side has no file under the old name
										    // either, there is nothing to rename. The stale record
										    // is deleted at once during the scan, and the file
										    // falls through to a normal copy.
										    if(!renameTarget.Exists)
                                            {
                                                _syncDB.DeleteFile(existingFileInfo.DbId);
                                            }
                                            else
                                            {
                                                // Worked example: base a.txt was renamed to b.txt.
                                                // The record for a.txt is missing on disk with an
                                                // equal hash, and D:\T\a.txt exists, so D:\T\a.txt
                                                // is moved to D:\T\b.txt. The old ids are removed,
                                                // and the new target and base paths are added.
                                                SyncFileObject sfoRename = new SyncFileObject(new ZlpFileInfo(targetDir.GetFullPath() + "\\" + existingFileInfo.Name), targetRenameTarget, SyncFileMode.RENAME);
										        sfoRename.DeleteFilesFromDb.Add(existingFileInfo.DbId);
										        sfoRename.DeleteFilesFromDb.Add(SyncDB.GetDatabaseFileOrPathId(renameTarget.GetFullPath().ToString()));
										        sfoRename.AddFilesToDb.Add(targetDir.OriginalPath + "\\" + targetRenameTarget.Name);
										        sfoRename.AddFilesToDb.Add(f.ToString());

										        syncList.Add(sfoRename);
										        movedToLateProcessing = true;
										        break;
                                            }
									    }
								    }
							    }

							    // No rename matched, so the file is copied. The target path is
							    // always recorded, and the base path is recorded only when the
							    // database did not know it yet.
							    if (!movedToLateProcessing)
							    {
								    SyncFileObject sfo = new(f, fileInfoTarget, SyncFileMode.COPY);
								    sfo.AddFilesToDb.Add(fileInfoTarget.GetFullPath().ToString());
								    if (!isKnowDbFile) sfo.AddFilesToDb.Add(f.GetFullPath().ToString());
								    syncList.Add(sfo);
							    }
						    }
						    else if ((ZetaStreamHelper.HasFileAccess(f, FileAccess.Read) == FileAccessCodes.ACCESSABLE) && (ZetaStreamHelper.HasFileAccess(fileInfoTarget, FileAccess.Read) == FileAccessCodes.ACCESSABLE))
						    {
							    // Both files exist and can be read, so their SHA1 values are
							    // compared. In one-way mode any difference means the base file
							    // wins, whatever the timestamps.
							    if (!FileComparisonHelper.CheckIfEqual(f, fileInfoTarget, CompareTypes.SHA1))
							    {
								    SyncFileObject sfo = new SyncFileObject(f, fileInfoTarget, SyncFileMode.COPY);
								    sfo.AddFilesToDb.Add(fileInfoTarget.GetFullPath().ToString());
								    syncList.Add(sfo);
							    }
						    }
                            else
                            {
                                //File is in USE!
                                OnFileError?.Invoke(new(f, fileInfoTarget, ErrorTypes.ACCESS_DENIED));
                            }
                        }
				    }
				    catch (Exception)
				    {
					    // Any exception for one file is swallowed when the job ignores errors.
					    // Otherwise it ends the scan and reaches SyncFolders, which reports ERROR.
					    if (!syncJob.IgnoreErrors)
					    {
						    throw;
					    }
				    }
			    }

			    // The search for deleted files runs only when the target folder holds strictly
			    // more files than the base folder. In that case every target name missing from the
			    // base is queued for deletion.
			    if (baseFiles.Length < targetFiles.Length)
			    {
				    var leftFiles = new HashSet<string>(baseFiles.Select(f => f.Name));
				    var deletedfiles = targetFiles.Where(f => !leftFiles.Contains(f.Name));
				    foreach (var f in deletedfiles)
				    {
					    // DELETE items built here carry no database changes; stale records are
					    // removed later by SyncOneWayDeprecatedFolders.
					    syncList.Add(new SyncFileObject(f, SyncFileMode.DELETE));
					    if (syncJob.CancelToken.IsCancellationRequested)
					    {
						    StatusOperation?.Invoke(new TalnoRexStatusEvent(new ZlpFileInfo(baseFolder), new ZlpFileInfo(targetFolder), SyncStatus.CANCELLED));

						    return;
					    }
				    }
			    }
			    // Subfolders are visited after this folder's files, so a parent's CREATE_DIRECTORY
			    // item always comes before the COPY items of its children in the list.
			    var sourceDirectories = baseDir.GetDirectories();
			    // The null-conditional comparison treats a null listing as having no subfolders.
			    if (sourceDirectories?.Length > 0 == true)
                {
                    foreach (var directoryInfo in sourceDirectories)
                    {
                        if ((IgnoreReparsePoints && !JunctionPoint.IsJunctionPoint(directoryInfo)) || !IgnoreReparsePoints)
                        {
                            // The child target path is built by appending the child's name to the
                            // current target folder, which keeps both sides at the same depth.
                            GetFolderFileStructureDirectional(syncJob, ref syncList, directoryInfo.FullName, targetFolder + "\\" + directoryInfo.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans one side of a two-way sync. It is called twice on the same list, the second time
        /// with reverseFolders set so that the roles of the two roots swap. The database decides
        /// whether a file or folder missing on one side is new, which means copy or create, or was
        /// deleted, which means delete on the other side. When both sides have a file, the newer
        /// write time wins.
        /// </summary>
        private void GetFolderFileStructureBiDirectional(SyncObject syncJob, ref List<SyncFileObject> syncList, bool isRootDir, bool reverseFolders, string baseFolderOverwrite = null, string targetFolderOverwrite = null)
		{
			string leftFolder = syncJob.BaseFolder;
			string rightFolder = syncJob.TargetFolder;

			if (baseFolderOverwrite != null)
			{
				leftFolder = baseFolderOverwrite;
			}

			if (targetFolderOverwrite != null)
			{
				rightFolder = targetFolderOverwrite;
			}
			// reverseFolders replaces any overwrite paths with the swapped roots. Recursive calls
			// always pass false, so the swap applies only at the root call.
			if (reverseFolders)
			{
				leftFolder = syncJob.TargetFolder;
				rightFolder = syncJob.BaseFolder;
			}

			syncJob.CancelToken.ThrowIfCancellationRequested();
			var baseDir = new ZlpDirectoryInfo(leftFolder);

			var targetDir = new ZlpDirectoryInfo(rightFolder);
			var targetFiles = targetDir.GetFiles();

			var baseFiles = baseDir.GetFiles();

			bool hasDirMoveBeenProcessed = false;
			bool createDirectory = false;

			// A folder that is missing on disk but recorded in the database is read as deleted on
			// that side, not as new.
			bool folderAlreadyKnownInDB = _syncDB.ContainsDirectory(rightFolder) == true;
			// Creation or rename matching happens only for a folder that is both missing and
			// unknown to the database.
			if (!targetDir.Exists && !folderAlreadyKnownInDB)
			{
				var source = new DBDirectoryInfo(baseDir, true, true);
				var existingSourceDirs = new HashSet<DBDirectoryInfo>();
				if (!baseDir.IsEmpty)
				{
					existingSourceDirs = _syncDB.GetDirectoriesWithSameHashOrObjectId(source.Path, source.Hash);
				}
				if (existingSourceDirs != null)
				{
					if (existingSourceDirs.Count == 0)
					{
						createDirectory = true;
					}
					else
					{
						foreach (var existingSourceDir in existingSourceDirs)
						{
							try
							{
								var sourceRenameTarget = new ZlpDirectoryInfo(targetDir.Parent + "\\" + existingSourceDir.Name);
								var targetRenameSourceFolder = new ZlpDirectoryInfo(targetDir.Parent + "\\" + baseDir.Name);
								var existingDBFolder = new ZlpDirectoryInfo(existingSourceDir.ToString());
								var targetRenameDBFolder = new ZlpDirectoryInfo(existingSourceDir.Path + "\\" + baseDir.Name);

								if (!existingSourceDir.ToString().Equals(source.ToString()) && sourceRenameTarget.Exists)
								{
									var sfoRename = new SyncFileObject(sourceRenameTarget, targetRenameSourceFolder, SyncFileMode.RENAME_DIRECTORY);

									sfoRename.FoldersToRename.Add(new(existingDBFolder, targetRenameDBFolder));
									sfoRename.FoldersToRename.Add(new(sourceRenameTarget, targetRenameSourceFolder));
									hasDirMoveBeenProcessed = true;

									syncList.Add(sfoRename);
									createDirectory = false;
									break;
								}
							}
							catch (Exception)
							{
								if (!syncJob.IgnoreErrors)
								{
									throw;
								}
							}
						}
					}
				}

				if (createDirectory)
				{
					// This passes targetDir as both source and destination. SyncList creates
					// TargetDirectory only when it does not exist yet.
					var sfo = new SyncFileObject(targetDir, targetDir, SyncFileMode.CREATE_DIRECTORY);
					sfo.IsNASFolder = syncJob.TargetFolderIsNAS;
					sfo.AddFoldersToDb.Add(targetDir.ToString());
					sfo.AddFoldersToDb.Add(baseDir.ToString());
					syncList.Add(sfo);
				}
			}

			// Worked example: C:\B\X and D:\T\X were both recorded, then D:\T\X was deleted.
			// Scanning C:\B\X finds the target missing but known, so C:\B\X is queued for
			// deletion. Both records are dropped, and its contents are not scanned. The root pair
			// is never deleted this way.
			if (!hasDirMoveBeenProcessed && !createDirectory && !targetDir.Exists && !isRootDir && folderAlreadyKnownInDB)
			{
				var sfo = new SyncFileObject(baseDir, baseDir, SyncFileMode.DELETE_DIRECTORY);

				sfo.DeleteFoldersFromDB.Add(new DBDirectoryInfo(targetDir, false, false).DbId);
				sfo.DeleteFoldersFromDB.Add(new DBDirectoryInfo(baseDir, false, false).DbId);

				sfo.IsNASFolder = syncJob.TargetFolderIsNAS;
				syncList.Add(sfo);
				return;
			}

			if (!hasDirMoveBeenProcessed)
			{
				HashSet<DBFileInfo> storedFileInfosTarget =
					_syncDB.GetFiles(SyncDB.GetDatabaseFileOrPathId(baseDir.FullName))
                    ;

				foreach (var f in baseFiles)
				{
					syncJob.ScannedFiles++;
					ScanStatusOperation?.Invoke(new(SyncStatus.SCANONGOING, syncJob.ScannedFiles));
					try
					{
						if ((IgnoreReparsePoints &&
						     !HardlinkWrapper.IsHardlink(f)) || !IgnoreReparsePoints)

						{
							var fileInfoTarget = new ZlpFileInfo(rightFolder.EndsWith("\\") ? rightFolder + f.Name : rightFolder + "\\" + f.Name);
							if (syncJob.CancelToken.IsCancellationRequested)
							{
								StatusOperation?.Invoke(new TalnoRexStatusEvent(new ZlpFileInfo(leftFolder),
									new ZlpFileInfo(rightFolder), SyncStatus.CANCELLED));
								
								return;
							}

							// Checks whether a file with this name was recorded in the target
							// folder. A recorded but now missing target file means it was deleted
							// on that side.
							bool isFileKnowInDD = _syncDB.ContainsFile(SyncDB.GetDatabaseFileOrPathId(targetDir.FullName), f.Name);

                            if (!fileInfoTarget.Exists)
							{
								// Deleted on the other side: the file on this side is deleted, and
								// the records of both paths are removed. The two GetFile lookups
								// run now, while the list is being built.
								if (isFileKnowInDD)
								{
									var sfo = new SyncFileObject(f, SyncFileMode.DELETE);
									sfo.DeleteFilesFromDb.Add(_syncDB.GetFile(new(fileInfoTarget.ToString())).DbId);
									sfo.DeleteFilesFromDb.Add(_syncDB.GetFile(new(f.ToString())).DbId);
									syncList.Add(sfo);
								}
								else
								{
									// Unknown on the other side, so the file is new: it is copied,
									// and both paths are recorded.
									SyncFileObject sfo = new(f, fileInfoTarget, SyncFileMode.COPY);
									sfo.AddFilesToDb.Add(fileInfoTarget.ToString());
									sfo.AddFilesToDb.Add(f.ToString());
									syncList.Add(sfo);
								}
							}
							else if ((ZetaStreamHelper.HasFileAccess(f, FileAccess.Read) == FileAccessCodes.ACCESSABLE)
							         && (ZetaStreamHelper.HasFileAccess(fileInfoTarget, FileAccess.Read) ==
							             FileAccessCodes.ACCESSABLE))
							{
								// The file is copied only when this side was written later. The
								// reverse pass covers the opposite case, so equal ticks with
								// different content lead to no copy in either pass.
								if (!FileComparisonHelper.CheckIfEqual(f, fileInfoTarget, CompareTypes.SHA1))
								{
									if (f.LastWriteTime.Ticks > fileInfoTarget.LastWriteTime.Ticks)
									{
										SyncFileObject sfo = new(f, fileInfoTarget, SyncFileMode.COPY);
										sfo.AddFilesToDb.Add(fileInfoTarget.GetFullPath().ToString());
										syncList.Add(sfo);
									}
								}
							}
							else
							{
								// An access problem is raised only in the forward pass, so a
								// locked pair is not reported twice.
								if (!reverseFolders)
								{
									//File is in USE!
									OnFileError?.Invoke(new(f, fileInfoTarget, ErrorTypes.ACCESS_DENIED));
								}
							}
						}
					}
					catch (Exception)
					{
						if (!syncJob.IgnoreErrors)
						{
							throw;
						}
					}
				}

				var sourceDirectories = baseDir.GetDirectories();
				if (sourceDirectories?.Length > 0 == true)
				{
					foreach (var directoryInfo in sourceDirectories)
					{
						if ((IgnoreReparsePoints && !JunctionPoint.IsJunctionPoint(directoryInfo)) || !IgnoreReparsePoints)
						{
							// Child calls pass isRootDir false, which enables the deleted-folder
							// check above for every level below the roots.
							GetFolderFileStructureBiDirectional(syncJob, ref syncList, false, false, directoryInfo.FullName, rightFolder + "\\" + directoryInfo.Name);
						}
					}
				}
			}
		}

        /// <summary>
        /// One-way cleanup after the copies. It deletes every file and folder under the right root
        /// that has no counterpart under the left root. It then prunes every database record, for
        /// files and for folders, whose path no longer exists. Both callers pass true for
        /// deleteFromLocalDisk.
        /// </summary>
        private void SyncOneWayDeprecatedFolders(SyncObject syncJob, bool deleteFromLocalDisk)
        {

            string leftFolder = syncJob.BaseFolder;
            string rightFolder = syncJob.TargetFolder;

            if (syncJob.Direction == SyncDirection.RIGHTTOLEFT)
            {
                leftFolder = syncJob.TargetFolder;
                rightFolder = syncJob.BaseFolder;
            }

            #region Cleanup removed folders and files

            var deprecatedDirectories = new List<ZlpDirectoryInfo>();
            var deprecatedFiles = new List<ZlpFileInfo>();
            if (deleteFromLocalDisk)
            {
                // Collects every file and subfolder under the right root. The root itself is left
                // out of the folder list, so it can never be deleted here.
                GetFlatList(ref deprecatedDirectories, ref deprecatedFiles, new(rightFolder), true);
                foreach (var file in deprecatedFiles)
                {
                    
                    try
                    {
                        // The cleanup stops at once if either root disappears midway, so a missing
                        // left root cannot make every right file look orphaned.
                        if (!IOHelper.DirExists(leftFolder) || !IOHelper.DirExists(rightFolder)) return;
                        // Both roots get a trailing separator so that Replace swaps the whole root
                        // prefix. For example, with right "D:\T\" and left "C:\B\", D:\T\sub\a.txt
                        // maps to C:\B\sub\a.txt.
                        if (!leftFolder.EndsWith(Path.DirectorySeparatorChar.ToString())) leftFolder += Path.DirectorySeparatorChar;
                        if (!rightFolder.EndsWith(Path.DirectorySeparatorChar.ToString())) rightFolder += Path.DirectorySeparatorChar;

                        var targetFile = new ZlpFileInfo(file.GetFullPath().ToString().Replace(rightFolder, leftFolder));
                        
                        if (!targetFile.Exists)
                        {
                            if ((!IgnoreReparsePoints &&
                                 !HardlinkWrapper.IsHardlink(file)) || IgnoreReparsePoints)
                            {
                                try
                                {
                                    // Any failure deleting one orphaned file is swallowed here,
                                    // even when the job does not ignore errors.
                                    DeleteFileOrDirectory(file, syncJob.DeleteToRecycleBin, false);
                                    
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        if (!syncJob.IgnoreErrors)
                        {
                            throw;
                        }
                    }
                }
                // Folders are in preorder, so a parent comes before its children. Once a parent is
                // deleted, a later child path no longer exists; DeleteFileOrDirectory then falls
                // into its file branch, finds nothing, and returns true.
                foreach (var directory in deprecatedDirectories)
                {
                    if (!IOHelper.DirExists(leftFolder) || !IOHelper.DirExists(rightFolder)) return;
                    try
                    {
                        if (!leftFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        {
                            leftFolder += Path.DirectorySeparatorChar;
                        }

                        if (!rightFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        {
                            rightFolder += Path.DirectorySeparatorChar;
                        }
						var di = new ZlpDirectoryInfo(directory.GetFullPath().ToString().Replace(rightFolder, leftFolder));
						// Folders whose lower-cased left-side name is in the blacklist are kept
						// even when they have no left counterpart.
						if (!BlackListHelper.FolderBlackList.Contains(di.Name.ToLower()) && !di.Exists)
						{
							DeleteFileOrDirectory(directory, syncJob.DeleteToRecycleBin, syncJob.TargetFolderIsNAS);
						}
					}
                    catch (Exception)
                    {
                        if (!syncJob.IgnoreErrors)
                        {
                            throw;
                        }
                    }
                }
            }

            // Database pruning runs whether or not anything was deleted from disk. Every file
            // record whose full name no longer exists is collected and removed in a single call.
            var files = _syncDB.GetAllFiles();
            var fileToRemove = new HashSet<DBFileInfo>();
            foreach (var file in files)
            {
                if (!ZlpIOHelper.FileExists(file.GetFullName()))
                {
                    fileToRemove.Add(file);
                }
            }
            _syncDB.DeleteFiles(fileToRemove);
            fileToRemove.Clear();
            files.Clear();
            // The same pruning is applied to folder records, using a directory existence check.
            var directories = _syncDB.GetDirectories();
            var directoriesToRemove = new HashSet<DBDirectoryInfo>();
            foreach (var directory in directories)
            {
                if (!ZlpIOHelper.DirectoryExists(directory.GetFullName()))
                {
                    directoriesToRemove.Add(directory);
                }
            }
            _syncDB.DeleteDirectories(directoriesToRemove);
            directoriesToRemove.Clear();
            directories.Clear();
            #endregion
        }

		/// <summary>
		/// Get all Folder from the root element to the base and get all the files in all 
		/// traversed directories.
		/// </summary>
		private void GetFlatList(ref List<ZlpDirectoryInfo> dirs, ref List<ZlpFileInfo> files, ZlpDirectoryInfo targetFolder, bool isRootDir)
        {
            // The root call passes true, so only folders below the root are collected; the files
            // of the root itself are still included.
            if (!isRootDir)
            {
                dirs.Add(targetFolder);
            }
            //The files of the current directory are concattenated with the files of the children directory.
            files.AddRange(targetFolder.GetFiles());

            // Recursion happens after the folder's own files, which gives the preorder that the
            // cleanup's parent-first deletion relies on.
            foreach (var zlpDirectoryInfo in targetFolder.GetDirectories())
            {
                GetFlatList(ref dirs, ref files, zlpDirectoryInfo, false);
            }
        }

        /// <summary>
        /// Sets up the database
        /// </summary>
		public void InitDatabase(SyncObject syncJob)
        {
            // The database path is built by plain concatenation, so ConfigurationPath must end
            // with its own separator. This must run before SyncFolders, because every scan reads
            // _syncDB.
            _syncDB = new SyncDB(syncJob.ConfigurationPath + syncJob.DatabaseName, syncJob.IgnoreReparsePoints, _log);
        }

        /// <summary>
        /// Tests, in order: both roots missing, only the base missing, only the target missing.
        /// Each case raises DONE and then the matching directory error, and returns true. SyncList
        /// calls this before every item, so losing a root mid-run ends execution.
        /// </summary>
        public bool HasBaseOrTargetFolderMissing(SyncObject syncJob){
            if (!IOHelper.DirExists(syncJob.BaseFolder) && !IOHelper.DirExists(syncJob.TargetFolder))
            {
                StatusOperation?.Invoke(new (new(syncJob.BaseFolder), new(syncJob.TargetFolder), SyncStatus.DONE)); 
                
                OnDirectoryError?.Invoke(new (new(syncJob.BaseFolder),(new (syncJob.TargetFolder)), ErrorTypes.BASEFOLDERANDTARGETFOLDER_NOT_FOUND));

                return true;
            }
            if (!IOHelper.DirExists(syncJob.BaseFolder))
            {
                StatusOperation?.Invoke(new (new(syncJob.BaseFolder), new(syncJob.TargetFolder), SyncStatus.DONE));
                
                OnDirectoryError?.Invoke(new (new(syncJob.BaseFolder), new(syncJob.TargetFolder), ErrorTypes.BASEFOLDER_NOT_FOUND));
                
                return true;
            }
            if (!IOHelper.DirExists(syncJob.TargetFolder))
            {
                StatusOperation?.Invoke(new (new(syncJob.BaseFolder), new(syncJob.TargetFolder), SyncStatus.DONE));
                
                OnDirectoryError?.Invoke(new (new(syncJob.BaseFolder), new(syncJob.TargetFolder), ErrorTypes.TARGETFOLDER_NOT_FOUND));
                
                return true;
            }

            return false;
        }


        #endregion

        #region events
        /// <summary>
        /// All events are raised with the null-conditional operator, so none needs a handler.
        /// Handlers run synchronously on the syncing thread while syncLock is held.
        /// </summary>
        public delegate void StatusEvent(TalnoRexStatusEvent talnoRexStatusEvent);
        public delegate void FileOperationEvent(TalnoRexFileOperationEvent talnoRexFileOperationEvent);
        public delegate void DirectoryOperationEvent(TalnoRexDirectoryOperationEvent talnoRexDirectoryOperationEvent);
        public delegate void FileErrorEvent(TalnoRexFileErrorEvent talnoRexFileErrorEvent);
        public delegate void DirectoryErrorEvent(TalnoRexDirectoryErrorEvent talnoRexDirectoryErrorEvent);
        public delegate void ScanStatusEvent(TalnoRexScanOperationEvent talnoRexScanEvent);
        public delegate void UnexpectedErrorEvent(string message, Exception exception);
        public event StatusEvent? StatusOperation;
        public event FileOperationEvent? OnFileOperation;
        public event DirectoryOperationEvent? OnDirectoryOperation;
        public event FileErrorEvent? OnFileError;
        public event DirectoryErrorEvent? OnDirectoryError;
        public event ScanStatusEvent? ScanStatusOperation;
        public event UnexpectedErrorEvent? UnexpectedError;
        #endregion

        #region Engine Functions
        /// <summary>
        /// Creates a sync list and perform the synchroniation on base folder
        /// and target folder according to the base folder as reference
        /// </summary>
        public void SyncFolders(SyncObject syncJob)
        {
            // Returns before taking the lock, so IsSynching is not changed and no scan starts.
            if (HasBaseOrTargetFolderMissing(syncJob))
            {
                return;
            }

            // This is copied into the shared field before the lock is taken, and the scans and the
            // cleanup read it.
            IgnoreReparsePoints = syncJob.IgnoreReparsePoints;

            lock(syncLock)
            {
                IsSynching = true;

                //Only populate DB if DB is new
                if (_syncDB.IsEmpty())
                {
                    try
                    {
                        // While the initial scan runs, database progress is passed on through this
                        // engine's ScanStatusOperation via the handler below.
                        _syncDB.ScanStatusOperation += _syncDB_ScanStatusOperation;

                        StatusOperation?.Invoke(new(new(syncJob.BaseFolder), new(syncJob.TargetFolder), SyncStatus.STARTDBSCAN));

                        // Both trees are stored on the first run, so later runs have a baseline
                        // for detecting renames and deletions.
                        _syncDB.RecurAndStore(new(syncJob.BaseFolder), syncJob.CancelToken);
                        _syncDB.RecurAndStore(new(syncJob.TargetFolder), syncJob.CancelToken);
                        StatusOperation?.Invoke(new(new(syncJob.BaseFolder), new(syncJob.TargetFolder), SyncStatus.DBSCANDONE));

                        _syncDB.ScanStatusOperation -= _syncDB_ScanStatusOperation;
                    }
                    catch (OperationCanceledException e) when (e.CancellationToken == syncJob.CancelToken)
                    {
                        // A cancelled initial scan clears the database. Because the database is
                        // then empty, the next run starts a full scan again instead of trusting a
                        // partial baseline.
                        _syncDB.ClearDatabase();
                        StatusOperation?.Invoke(new(new(syncJob.BaseFolder), new(syncJob.TargetFolder), SyncStatus.CANCELLED));
                        IsSynching = false;
                        return;
                    }

                }

                try
                {
                    // LEFTTORIGHT and RIGHTTOLEFT share one method, which swaps the roots itself.
                    // Any other direction value does nothing.
                    switch (syncJob.Direction)
                    {
                        case SyncDirection.LEFTTORIGHT:
                            {
                                SyncFoldersOneDirectional(syncJob);
                            }
                            break;
                        case SyncDirection.RIGHTTOLEFT:
                            {
                                SyncFoldersOneDirectional(syncJob);
                            }
                            break;
                        case SyncDirection.BIDIRECTIONAL:
                            {
                                SyncFoldersBidirectional(syncJob);
                            }
                            break;
                    }
                }
                catch (OperationCanceledException e) when (e.CancellationToken == syncJob.CancelToken)
                {
                    // Only cancellation from this job's own token counts as a cancel. Any other
                    // exception, including one from a different token, goes to the general handler
                    // below and is reported as ERROR.
                    StatusOperation?.Invoke(new(new(syncJob.BaseFolder), new(syncJob.TargetFolder), SyncStatus.CANCELLED));
                }
                catch (Exception ex)
                {
                    UnexpectedError?.Invoke("Unexpected error happened during sync, canceling sync", ex);
                    StatusOperation?.Invoke(new(new(syncJob.BaseFolder), new(syncJob.TargetFolder), SyncStatus.ERROR));
                }

                // Reached after every outcome of the switch, because both catch blocks fall
                // through to here.
                IsSynching = false;
            }
        }

        

        private void _syncDB_ScanStatusOperation(TalnoRexScanOperationEvent talnoRexScanEvent)
        {
            // Passes a database scan progress event on unchanged to the engine's own subscribers.
            ScanStatusOperation?.Invoke(talnoRexScanEvent);
        }

        /// <summary>
        /// One-way run: reset the counter, scan into a fresh list, carry out the list, then delete
        /// orphans and prune the database.
        /// </summary>
        private void SyncFoldersOneDirectional(SyncObject syncJob)
        {

            string leftFolder = syncJob.BaseFolder;
            string rightFolder = syncJob.TargetFolder;

            if (syncJob.Direction == SyncDirection.RIGHTTOLEFT)
            {
                leftFolder = syncJob.TargetFolder;
                rightFolder = syncJob.BaseFolder;
            }
            List<SyncFileObject> syncList = new();
            List<SyncFileObject> failedEntries = new();
            // Resets ScannedFiles, which the recursive scan increments for every base file it
            // visits.
            syncJob.ScannedFiles = 0;
            StatusOperation?.Invoke(new(new(syncJob.BaseFolder), new(syncJob.TargetFolder), SyncStatus.STARTSCAN));
            GetFolderFileStructureDirectional(syncJob, ref syncList);
            // One last progress event carries the final count before SCANDONE.
            ScanStatusOperation?.Invoke(new(SyncStatus.SCANONGOING, syncJob.ScannedFiles));
            StatusOperation?.Invoke(new(new(syncJob.BaseFolder), new(syncJob.TargetFolder), SyncStatus.SCANDONE));
            // The deprecated cleanup runs after SyncList reports no errors, and also when there
            // was no work.
            if (syncList.Count > 0 && SyncList(syncJob, ref syncList, ref failedEntries))
            {
                SyncOneWayDeprecatedFolders(syncJob, true);
                return;
            }
            // When SyncList returned false, nothing more happens here: SyncList has already raised
            // its own DONE or error events, and no cleanup runs.
            if (syncList.Count == 0)
            {

                // With an empty list SyncList is never called, so START and DONE are raised here
                // to give listeners a complete cycle around the cleanup.
                StatusOperation?.Invoke(new(new(syncJob.BaseFolder), new(syncJob.TargetFolder), SyncStatus.START));
                SyncOneWayDeprecatedFolders(syncJob, true);
                StatusOperation?.Invoke(new(new(syncJob.BaseFolder), new(syncJob.TargetFolder), SyncStatus.DONE));
            }
        }

        /// <summary>
        /// Two-way run: two scans into one list, then a single execution. The result of SyncList is
        /// not used, and there is no orphan cleanup in this mode.
        /// </summary>
        private void SyncFoldersBidirectional(SyncObject syncJob)
        {

            string leftFolder = syncJob.BaseFolder;
            string rightFolder = syncJob.TargetFolder;

            List<SyncFileObject> syncList = new();
            List<SyncFileObject> failedEntries = new();
            syncJob.ScannedFiles = 0;
            StatusOperation?.Invoke(new(new(syncJob.BaseFolder), new(syncJob.TargetFolder), SyncStatus.STARTSCAN));
            // The forward pass comes first and the pass with swapped roles second. All items of
            // the reverse pass are placed after the forward items in the shared list.
            GetFolderFileStructureBiDirectional(syncJob, ref syncList, true, false);
            GetFolderFileStructureBiDirectional(syncJob, ref syncList, true, true);
            ScanStatusOperation?.Invoke(new(SyncStatus.SCANONGOING,syncJob.ScannedFiles));
            StatusOperation?.Invoke(new(new(syncJob.BaseFolder), new(syncJob.TargetFolder), SyncStatus.SCANDONE));
            SyncList(syncJob, ref syncList, ref failedEntries);
        }

        /// <summary>
        /// Carries out the work list. A foreach cannot continue after its list changes, so every
        /// item that finishes is removed, and the scan breaks and restarts from the top. Items that
        /// are not removed are visited again on each pass and must cope with work that is already
        /// done. It returns true only when every pass ran without errors; on failures that stop
        /// early it returns false, sometimes without a DONE event.
        /// </summary>
        private bool  SyncList(SyncObject syncJob, ref List<SyncFileObject> fileList, ref List<SyncFileObject> failedEntriesList)
        {
            StatusOperation?.Invoke(new(new(syncJob.BaseFolder), new(syncJob.TargetFolder), SyncStatus.START));

            bool hasFinishedList = false;
            bool hasErrors = false;
            var counter = 0;
            // Only COPY, DELETE and RENAME items count toward the total given in progress events.
            // counter goes up each time such an item is handled, including on repeat passes.
            int totalItemsCount = fileList.Where(p => p.Mode == SyncFileMode.COPY || p.Mode == SyncFileMode.DELETE || p.Mode == SyncFileMode.RENAME).Count();
            while (!hasFinishedList)
            {
                // Assumes this pass will be the last; any removal below sets the flag back to
                // false and starts another pass.
                hasFinishedList = true;
                foreach (var fileOrDirectory in fileList)
                {
                    // query both locations if they still exist, if at least one is missing, send the DONE event and return
                    if(HasBaseOrTargetFolderMissing(syncJob))
                    {
                        return false;
                    }

                    try
                    {
                        // Cancellation is checked before every item, and the exception passes
                        // through every catch block here to SyncFolders.
                        syncJob.CancelToken.ThrowIfCancellationRequested();
                        // Hidden and system filtering applies only to items that have a BaseFile.
                        // A skipped item stays in the list and is skipped again on each pass.
                        if (fileOrDirectory.BaseFile is not null && syncJob.IgnoreHiddenFiles && fileOrDirectory.BaseFile.Attributes.HasFlag(FileAttributes.Hidden))
                        {
                            continue;
                        }
                        if (fileOrDirectory.BaseFile is not null && syncJob.IgnoreSystemFiles && fileOrDirectory.BaseFile.Attributes.HasFlag(FileAttributes.System))
                        {
                            continue;
                        }

                        if (fileOrDirectory.Mode == SyncFileMode.COPY)
                        {
                            try
                            {
                                counter++;
                                // A BaseFile that exists as a file is copied. Otherwise the path
                                // is treated as a folder in the branch below.
                                if (fileOrDirectory.BaseFile.Exists)
                                {
                                    // The target's parent folder is created first, on the
                                    // NAS-aware path when the target is on a NAS.
                                    var dir = new ZlpDirectoryInfo(fileOrDirectory.TargetFile.Directory.OriginalPath);
                                    if (!dir.Exists)
                                    {
                                        OnDirectoryOperation?.Invoke(new(dir, null, FileOrDirectoryStatus.CREATING_DIRECTORY));
                                        IOHelper.CreateDirectory(dir, syncJob.TargetFolderIsNAS);
                                        OnDirectoryOperation?.Invoke(new(dir, null, FileOrDirectoryStatus.DIRECTORY_CREATED));
                                    }
                                    // Both files must report read access. If either does not,
                                    // ACCESS_DENIED is raised and the item is still removed, so it
                                    // is not retried in this run.
                                    if ((ZetaStreamHelper.HasFileAccess(fileOrDirectory.BaseFile, FileAccess.Read) == FileAccessCodes.ACCESSABLE) && (ZetaStreamHelper.HasFileAccess(fileOrDirectory.TargetFile, FileAccess.Read) == FileAccessCodes.ACCESSABLE))
                                    {
                                        // When both files exist, the content is compared again
                                        // right before copying, so a pair that became equal since
                                        // the scan is not copied a second time.
                                        if (fileOrDirectory.BaseFile.Exists && fileOrDirectory.TargetFile.Exists)
                                        {
                                            if (fileOrDirectory.BaseFile.Exists && fileOrDirectory.TargetFile.Exists)
                                            {
                                                if (!FileComparisonHelper.CheckIfEqual(fileOrDirectory.BaseFile, fileOrDirectory.TargetFile, CompareTypes.SHA1))
                                                {
                                                    try
                                                    {
                                                        //Copy File:
                                                        if (CopyFile(fileOrDirectory.BaseFile, fileOrDirectory.TargetFile, syncJob.CancelToken, totalItemsCount, counter))
                                                        {
                                                            // The database changes are applied only after a copy
                                                            // succeeds. A false result marks the run as having
                                                            // errors, and the item is still removed below.
                                                            ProcessDbUpdatesForSFO(fileOrDirectory, syncJob.CancelToken);
                                                        }
                                                        else
                                                        {
                                                            hasErrors = true;
                                                        }
                                                    }
                                                    catch (OperationCanceledException ex)
                                                    {
                                                        _log?.Error(ex);

                                                        throw;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            //Copy file
                                            try
                                            {
                                                //Copy File:
                                                if (CopyFile(fileOrDirectory.BaseFile, fileOrDirectory.TargetFile, syncJob.CancelToken, totalItemsCount, counter))
                                                {
                                                    ProcessDbUpdatesForSFO(fileOrDirectory, syncJob.CancelToken);
                                                }
                                                else
                                                {
                                                    hasErrors = true;
                                                }
                                            }
                                            catch (OperationCanceledException ex)
                                            {
                                                _log?.Error(ex);

                                                throw;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        OnFileError?.Invoke(new(fileOrDirectory.BaseFile, fileOrDirectory.TargetFile, ErrorTypes.ACCESS_DENIED));
                                    }
                                    // Removing the item and breaking out is required because the
                                    // list is being enumerated; the outer while loop starts a
                                    // fresh pass.
                                    fileList.Remove(fileOrDirectory);
                                    hasFinishedList = false;
                                    break;
                                }
                                else
                                {
                                    //Add directory
                                    try
                                    {
                                        var dir = new ZlpDirectoryInfo(fileOrDirectory.BaseFile.FullName);
                                        // Only an attribute value exactly equal to Directory
                                        // creates the target folder. Such an item is not removed
                                        // and does not trigger a new pass.
                                        if (dir.Exists && dir.Attributes == FileAttributes.Directory)
                                        {
                                            var targetDirectory = new ZlpDirectoryInfo(fileOrDirectory.TargetFile.FullName);
                                            if (!targetDirectory.Exists)
                                            {
                                                OnDirectoryOperation?.Invoke(new(new(fileOrDirectory.BaseFile.FullName), null, FileOrDirectoryStatus.CREATING_DIRECTORY));
                                                IOHelper.CreateDirectory(targetDirectory, syncJob.TargetFolderIsNAS);
                                                OnDirectoryOperation?.Invoke(new(new(fileOrDirectory.BaseFile.FullName), null, FileOrDirectoryStatus.DIRECTORY_CREATED));
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        _log?.Error(ex);
                                        OnDirectoryError?.Invoke(new(new(fileOrDirectory.BaseFile.FullName), null, ErrorTypes.DIRECTORY_CREATION_FAILED));
                                        OnDirectoryOperation?.Invoke(new(new(fileOrDirectory.BaseFile.FullName), null, FileOrDirectoryStatus.ERROR));
                                        // Rethrown to the COPY catch below, which records the item
                                        // as failed.
                                        throw;
                                    }
                                }
                            }
                            catch (OperationCanceledException ex)
                            {
                                _log?.Error(ex);

                                throw;
                            }
                            catch (Exception ex)
                            {
                                // A failed copy is moved to failedEntriesList. With IgnoreErrors
                                // the loop restarts and the run is marked as having errors;
                                // without it SyncList returns false at once, with no DONE event.
                                _log?.Error(ex);

                                OnFileError?.Invoke(new(fileOrDirectory.BaseFile, null, ErrorTypes.COPYING_FAILED));
                                fileList.Remove(fileOrDirectory);
                                failedEntriesList.Add(fileOrDirectory);

                                if (syncJob.IgnoreErrors)
                                {
                                    hasFinishedList = false;
                                    hasErrors = true; 
                                    break;
                                }

                                return false;
                            }
                        }
                        if (fileOrDirectory.Mode == SyncFileMode.CREATE_DIRECTORY)
                        {
                            try
                            {
                                // TargetDirectory is the path that CREATE_DIRECTORY entries are
                                // built to make. Once it exists, later passes over the same entry
                                // do nothing.
                                if (!fileOrDirectory.TargetDirectory.Exists)
                                {
                                    OnDirectoryOperation?.Invoke(new(fileOrDirectory.BaseDirectory, fileOrDirectory.BaseDirectory, FileOrDirectoryStatus.CREATING_DIRECTORY));
                                    IOHelper.CreateDirectory(fileOrDirectory.TargetDirectory, fileOrDirectory.IsNASFolder);
                                    // The new folder receives the base folder's timestamps, and
                                    // then the database changes are applied.
                                    CloneDates(fileOrDirectory.BaseDirectory, fileOrDirectory.TargetDirectory);
                                    OnDirectoryOperation?.Invoke(new(fileOrDirectory.BaseDirectory, fileOrDirectory.BaseDirectory, FileOrDirectoryStatus.DIRECTORY_CREATED));
                                    ProcessDbUpdatesForSFO(fileOrDirectory, syncJob.CancelToken);
                                }
                            }
                            catch (OperationCanceledException ex)
                            {
                                _log?.Error(ex);
                                throw;
                            }
                            catch (Exception)
                            {
                                // A failed creation is dropped from the list and recorded as
                                // failed, following the same IgnoreErrors rules as the other item
                                // types.
                                OnDirectoryError?.Invoke(new(fileOrDirectory.BaseDirectory, null, ErrorTypes.DIRECTORY_CREATION_FAILED));
                                fileList.Remove(fileOrDirectory);
                                failedEntriesList.Add(fileOrDirectory);
                                if (syncJob.IgnoreErrors)
                                {
                                    hasFinishedList = false;
                                    hasErrors = true;
                                    break;
                                }
                                return false;
                            }
                        }
                        if (fileOrDirectory.Mode == SyncFileMode.RENAME_DIRECTORY)
                        {
                            try
                            {
                                //Rename Directory
                                OnDirectoryOperation?.Invoke(new(fileOrDirectory.BaseDirectory, fileOrDirectory.TargetDirectory,
                                    FileOrDirectoryStatus.RENAME_START));
                                // The folder is moved first, and only after the move succeeds are
                                // the database rename pairs applied. The item is then removed and
                                // a new pass starts.
                                fileOrDirectory.BaseDirectory.MoveTo(fileOrDirectory.TargetDirectory, false);
                                OnDirectoryOperation?.Invoke(new(fileOrDirectory.BaseDirectory, fileOrDirectory.TargetDirectory,
                                    FileOrDirectoryStatus.RENAME_END));
                                ProcessDbUpdatesForSFO(fileOrDirectory, syncJob.CancelToken);
                                fileList.Remove(fileOrDirectory);
                                hasFinishedList = false;
                                break;
                            }
                            catch (OperationCanceledException ex)
                            {
                                _log?.Error(ex);
                                throw;
                            }
                            catch (Exception)
                            {
                                OnDirectoryError?.Invoke(new(fileOrDirectory.BaseDirectory, null, ErrorTypes.RENAMING_ERROR));
                                fileList.Remove(fileOrDirectory);
                                failedEntriesList.Add(fileOrDirectory);
                                if (syncJob.IgnoreErrors)
                                {
                                    hasFinishedList = false;
                                    hasErrors = true;
                                    break;
                                }
                                return false;
                            }
                        }
                        if (fileOrDirectory.Mode == SyncFileMode.DELETE_DIRECTORY)
                        {
                            try
                            {
                                //Delete Directory:
                                DeleteFileOrDirectory(fileOrDirectory.BaseDirectory, syncJob.DeleteToRecycleBin, fileOrDirectory.IsNASFolder);
                                ProcessDbUpdatesForSFO(fileOrDirectory, syncJob.CancelToken);
                            }
                            catch (OperationCanceledException ex)
                            {
                                _log?.Error(ex);
                                throw;
                            }
                            catch (Exception)
                            {
                                OnDirectoryError?.Invoke(new(fileOrDirectory.BaseDirectory, null, ErrorTypes.DIRECTORY_DELETION_FAILED));
                                fileList.Remove(fileOrDirectory);
                                failedEntriesList.Add(fileOrDirectory);
                                if (syncJob.IgnoreErrors)
                                {
                                    hasFinishedList = false;
                                    hasErrors = true;
                                    break;
                                }
                                return false;
                            }
                        }
                        if (fileOrDirectory.Mode == SyncFileMode.RENAME)
                        {
                            counter++;

                            try
                            {
                                //Rename File when a file with same hash and different name exists
                                var zlpFileInfo = new ZlpFileInfo(fileOrDirectory.TargetFile.FullName.Replace(fileOrDirectory.TargetDirectory.ToString(), fileOrDirectory.BaseDirectory.ToString()));
                                var zlpDirInfo = new ZlpDirectoryInfo(fileOrDirectory.TargetFile.FullName.Replace(fileOrDirectory.TargetDirectory.ToString(), fileOrDirectory.BaseDirectory.ToString()));
                                // && binds tighter than ||, so the test passes when both files
                                // exist or when both folders exist.
                                if (zlpFileInfo.Exists && new ZlpFileInfo(fileOrDirectory.BaseFile.FullName).Exists || zlpDirInfo.Exists && new ZlpDirectoryInfo(fileOrDirectory.BaseFile.FullName).Exists)
                                {

                                    
                                    OnFileOperation?.Invoke(new(fileOrDirectory.BaseFile, fileOrDirectory.TargetFile,
                                        FileOrDirectoryStatus.RENAME_START, totalItemsCount, counter, 0));
                                    // The database is updated between the RENAME_START and
                                    // RENAME_END events. A successful rename item is not removed
                                    // from the list.
                                    ZlpIOHelper.MoveFile(fileOrDirectory.BaseFile.FullName,
                                        fileOrDirectory.TargetFile.FullName, false);
                                    ProcessDbUpdatesForSFO(fileOrDirectory, syncJob.CancelToken);
                                    OnFileOperation?.Invoke(new(fileOrDirectory.BaseFile, fileOrDirectory.TargetFile,
                                        FileOrDirectoryStatus.RENAME_END, totalItemsCount, counter, 100));
                                }
                                //It can be the case that the file already exists and was found by the GetFileStructure method. This is all handled in the CopyFile(...) method
                                else
                                {
									ZlpFileInfo knownDBFilePath = null;
                                    ZlpFileInfo renameTargetFile = null;
                                    // The counterpart of BaseFile on the other side is found by
                                    // swapping whichever of the two folder prefixes BaseFile
                                    // contains.
                                    if (fileOrDirectory.BaseFile.FullName.Contains(fileOrDirectory.TargetDirectory.ToString()))
                                    {
										knownDBFilePath = new ZlpFileInfo(fileOrDirectory.BaseFile.FullName.Replace(fileOrDirectory.TargetDirectory.ToString(),fileOrDirectory.BaseDirectory.ToString()));
                                        renameTargetFile = fileOrDirectory.BaseFile;
									}
                                    else
                                    {
                                        knownDBFilePath = new ZlpFileInfo(fileOrDirectory.BaseFile.FullName.Replace(fileOrDirectory.BaseDirectory.ToString(), fileOrDirectory.TargetDirectory.ToString()));
                                        renameTargetFile = fileOrDirectory.BaseFile;
                                    }

                                    // If both the counterpart and BaseFile exist, are different
                                    // paths and can be read, and their SHA1 differs, the
                                    // counterpart is copied over BaseFile.
                                    if(knownDBFilePath.Exists && renameTargetFile.Exists && knownDBFilePath.FullName != renameTargetFile.FullName)
                                    {
                                        if ((ZetaStreamHelper.HasFileAccess(knownDBFilePath, FileAccess.Read) == FileAccessCodes.ACCESSABLE) && (ZetaStreamHelper.HasFileAccess(renameTargetFile, FileAccess.Read) == FileAccessCodes.ACCESSABLE))
                                        {
                                            if (knownDBFilePath.Exists && renameTargetFile.Exists && !FileComparisonHelper.CheckIfEqual(knownDBFilePath, renameTargetFile, CompareTypes.SHA1))
                                            {
                                                if (!CopyFile(knownDBFilePath, renameTargetFile, syncJob.CancelToken, totalItemsCount, counter))
                                                {
                                                    hasErrors = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            OnFileError?.Invoke(new(knownDBFilePath, renameTargetFile, ErrorTypes.ACCESS_DENIED));
                                        }
                                    }
                                }
                            }
                            catch (OperationCanceledException ex)
                            {
                                _log?.Error(ex);
                                throw;
                            }
                            catch (Exception ex)
                            {
                                _log?.Error(ex);
                                OnFileError?.Invoke(new(fileOrDirectory.BaseFile, fileOrDirectory.TargetFile, ErrorTypes.RENAMING_ERROR));
                                OnFileOperation?.Invoke(new(fileOrDirectory.BaseFile, fileOrDirectory.TargetFile, FileOrDirectoryStatus.ERROR, totalItemsCount, counter, 0));
                                fileList.Remove(fileOrDirectory);
                                failedEntriesList.Add(fileOrDirectory);
                                if (syncJob.IgnoreErrors)
                                {
                                    hasFinishedList = false;
                                    hasErrors = true;
                                    break;
                                }
                                return false;
                            }
                        }
                        // Deletes BaseFile. The NAS flag is set if either side is on a NAS, and
                        // after the database update the item is removed and a new pass starts.
                        if (fileOrDirectory.Mode == SyncFileMode.DELETE)
                        {
                            counter++;

                            try
                            {
                                //Delete File:
                                DeleteFileOrDirectory(fileOrDirectory.BaseFile, syncJob.DeleteToRecycleBin, syncJob.BaseFolderIsNAS || syncJob.TargetFolderIsNAS);
                                ProcessDbUpdatesForSFO(fileOrDirectory, syncJob.CancelToken);
                                fileList.Remove(fileOrDirectory);
                                hasFinishedList = false;
                                break;
                            }
                            catch (OperationCanceledException ex)
                            {
                                _log?.Error(ex);
                                throw;
                            }
                            catch (Exception)
                            {
                                OnFileError?.Invoke(new(fileOrDirectory.BaseFile, null, ErrorTypes.DELETION_FAILED));
                                fileList.Remove(fileOrDirectory);
                                failedEntriesList.Add(fileOrDirectory);
                                if (syncJob.IgnoreErrors)
                                {
                                    hasFinishedList = false;
                                    hasErrors = true;
                                    break;
                                }
                                return false;
                            }
                        }
                    }
                    catch (OperationCanceledException ex)
                    {
                        _log?.Error(ex);
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Any exception that no inner block handles ends the run with false and an
                        // UnexpectedError event, but no DONE status.
                        UnexpectedError?.Invoke("An unecpected error happened in SyncList();", ex);
                        return false;
                    }
                }

            }
            // DONE is raised in both cases; only the return value tells callers whether errors
            // happened.
            if (hasErrors)
            {
				
				StatusOperation?.Invoke(new TalnoRexStatusEvent(new(syncJob.BaseFolder), new(syncJob.TargetFolder), SyncStatus.DONE));
				return false;
            }
            else
            {
                StatusOperation?.Invoke(new(new(syncJob.BaseFolder), new(syncJob.TargetFolder), SyncStatus.DONE));
                return true;
            }
        }
        /// <summary>
        /// Applies the database changes an item carries, in fixed order: deletions of files and
        /// folders, then additions, then folder renames. For a RENAME item this removes the old ids
        /// before adding the new target and base paths. Building each DBFileInfo takes the
        /// cancellation token, so the additions can be cancelled partway.
        /// </summary>
        private void ProcessDbUpdatesForSFO(SyncFileObject sfo, CancellationToken token)
        {
            foreach (var fileToClean in sfo.DeleteFilesFromDb)
            {
                _syncDB.DeleteFile(fileToClean);
            }
            foreach (var folderToClean in sfo.DeleteFoldersFromDB)
            {
                _syncDB.DeleteDirectory(folderToClean);
            }
            foreach (var fileToUpdate in sfo.AddFilesToDb)
            {
                DBFileInfo dbFileInfo = new DBFileInfo(fileToUpdate, token);
                _syncDB.AddFileAndDirInfo(dbFileInfo);
            }
            foreach (var folderToUpdate in sfo.AddFoldersToDb)
            {
                DBDirectoryInfo dbDirInfo = new DBDirectoryInfo(new ZlpDirectoryInfo(folderToUpdate), true, true);
                _syncDB.AddDirectoryInfo(dbDirInfo);
            }
            foreach (var renameSet in sfo.FoldersToRename)
            {
                _syncDB.RenameDirectory(renameSet.Key, renameSet.Value);
            }
        }
        /// <summary>
        /// Copies one file. It returns true on success or when the file is skipped, and false when
        /// the source never settles or never becomes readable. For any other failure it raises
        /// error events and throws.
        /// </summary>
        private bool CopyFile(ZlpFileInfo baseFile, ZlpFileInfo targetFile, CancellationToken cancelationToken, int totalItems, int counter)
        {
            // Any name starting with "~" or ".~lock." returns true without copying; the "~" test
            // already covers "~$". The caller then applies the database changes as if the copy had
            // succeeded.
            if (baseFile.Name.StartsWith("~$") || baseFile.Name.StartsWith(".~lock.") || baseFile.Name.StartsWith("~")) return true;
            // Clears a read-only flag on an existing target so that overwriting it is not refused.
            if (targetFile.Exists && targetFile.IsReadOnly)
            {
                targetFile.IsReadOnly = false;
            }

            try
            {
                // A readable source is copied at once; an unreadable one goes to the waiting
                // branch below.
                if (ZetaStreamHelper.HasFileAccess(baseFile,FileAccess.Read) == FileAccessCodes.ACCESSABLE)
                {
                    // Creates the missing parent folder of the target and copies the folder
                    // timestamps from the source side.
                    if (!new ZlpDirectoryInfo(targetFile.Directory.OriginalPath).Exists)
                    {
                        var dir = new ZlpDirectoryInfo(targetFile.Directory.OriginalPath);
                        OnDirectoryOperation?.Invoke(new(dir, null, FileOrDirectoryStatus.CREATING_DIRECTORY));
                        dir.Create();
                        UpdateDirectoryTimestamps(baseFile, targetFile);
                        OnDirectoryOperation?.Invoke(new(dir, null, FileOrDirectoryStatus.DIRECTORY_CREATED));
                    }
                    // Sources shorter than 10485760 bytes are copied in one call. For example, a 5
                    // MB file takes CopySmallFile, while a file of exactly 10485760 bytes goes to
                    // the chunked copy, which checks for cancellation.
                    if (baseFile.Length < 10485760)
                    {
                        CopySmallFile(baseFile, targetFile, totalItems, counter);
                        UpdateDirectoryTimestamps(baseFile, targetFile);
                    }
                    else
                    {
                        CopyLargeFile(baseFile, targetFile, cancelationToken, totalItems, counter);
                        UpdateDirectoryTimestamps(baseFile, targetFile);
                    }
                }
                else
                {
                    // The source is not readable, so its length is read twice, one second apart.
                    // If the two reads differ, the loop sleeps in one-second steps and returns
                    // false with COPYING_FAILED once delayCounter passes 3.
                    long size = baseFile.Length;
                    Thread.Sleep(1000);
                    long largestSet = 0;
                    long newSize = new ZlpFileInfo(baseFile.FullName).Length;
                    int delayCounter = 0;
                    while (size != newSize)
                    {
                        var diffSet = newSize - size;
                        if (diffSet != largestSet)
                        {
                            largestSet += diffSet;
                            delayCounter = 0;
                        }
                        Thread.Sleep(1000);
                        delayCounter++;
                        if (delayCounter > 3)
                        {
                            OnFileError?.Invoke(new(baseFile, targetFile, ErrorTypes.COPYING_FAILED));
                            OnFileOperation?.Invoke(new(baseFile, targetFile, FileOrDirectoryStatus.ERROR, totalItems, counter, 0));
                            return false;
                        }
                    }
                    // The code then polls for read access every 100 ms. After 20 failed polls,
                    // about two seconds, it reports COPYING_FAILED and returns false.
                    delayCounter = 0;
                    while (ZetaStreamHelper.HasFileAccess(baseFile,FileAccess.Read) != FileAccessCodes.ACCESSABLE)
                    {
                        Thread.Sleep(100);
                        delayCounter++;
                        if (delayCounter >= 20)
                        {
                            OnFileError?.Invoke(new(baseFile, targetFile, ErrorTypes.COPYING_FAILED));
                            OnFileOperation?.Invoke(new(baseFile, targetFile, FileOrDirectoryStatus.ERROR, totalItems, counter, 0));
                            return false;
                        }
                    }
                    FileStream readFileStream = null;
                    try
                    {
                        // A read stream is opened and closed at once, so the source can be shown
                        // to open before the copy; if it cannot, the catch below reports and
                        // rethrows.
                        readFileStream = ZetaStreamHelper.GetFileStream(baseFile, FileAccess.Read);

                        readFileStream.Close();
                        if (!new ZlpDirectoryInfo(targetFile.Directory.OriginalPath).Exists)
                        {
                            var dir = new ZlpDirectoryInfo(targetFile.Directory.OriginalPath);
                            OnDirectoryOperation?.Invoke(new(dir, null, FileOrDirectoryStatus.CREATING_DIRECTORY));
                            dir.Create();
                            UpdateDirectoryTimestamps(baseFile, targetFile);
                            OnDirectoryOperation?.Invoke(new(dir, null, FileOrDirectoryStatus.DIRECTORY_CREATED));
                        }
                        if (baseFile.Length < 10485760)
                        {
                            CopySmallFile(baseFile, targetFile, totalItems, counter);
                            UpdateDirectoryTimestamps(baseFile, targetFile);
                        }
                        else
                        {
                            CopyLargeFile(baseFile, targetFile, cancelationToken, totalItems, counter);
                            UpdateDirectoryTimestamps(baseFile, targetFile);
                        }
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            // If GetFileStream threw, readFileStream is still null; the
                            // NullReferenceException from Close is absorbed by the empty catch.
                            readFileStream.Close();
                        }
                        catch
                        {

                        }
                        OnFileError?.Invoke(new(baseFile, targetFile, ErrorTypes.UNSPECIFIED, ex));
                        OnFileOperation?.Invoke(new TalnoRexFileOperationEvent(baseFile, targetFile, FileOrDirectoryStatus.ERROR, totalItems, counter, 0));
                        throw;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown without any error events, unlike every other failure.
                throw;
            }
            catch (Exception ex)
            {
                // When the exception has an inner exception, that inner exception is what the
                // caller receives, after the error events are raised for it.
                if (ex.InnerException != null)
                {
                    OnFileError?.Invoke(new(baseFile, targetFile, ErrorTypes.UNSPECIFIED, ex.InnerException));
                    OnFileOperation?.Invoke(new(baseFile, targetFile, FileOrDirectoryStatus.ERROR, totalItems, counter, 0));
                    throw ex.InnerException;
                }
                else
                {
                    OnFileError?.Invoke(new(baseFile, targetFile, ErrorTypes.UNSPECIFIED, ex));
                    OnFileOperation?.Invoke(new(baseFile, targetFile, FileOrDirectoryStatus.ERROR, totalItems, counter, 0));
                    throw;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the timestamps of the base file's folder onto the target file's folder. The local
        /// variable targetDirectory holds the base side and is the date source, and baseDirectory
        /// holds the target side and receives the dates. Failures are only logged.
        /// </summary>
        private void UpdateDirectoryTimestamps(ZlpFileInfo baseFile, ZlpFileInfo targetFile)
        {
            try
            {
                var targetDirectory = baseFile.Directory;
                var baseDirectory = targetFile.Directory;
                CloneDates(targetDirectory, baseDirectory);
            }
            catch (Exception ex)
            {
                _log?.Error("Error while setting timestamps for directories.", ex);
            }
        }

        /// <summary>
        /// Copies a small file in one piece
        /// </summary>
        /// <param name="baseFile"></param>
        /// <param name="targetFile"></param>
        /// <param name="totalItems"></param>
        /// <param name="counter"></param>
        private void CopySmallFile(ZlpFileInfo baseFile, ZlpFileInfo targetFile, int totalItems, int counter)
        {
            // Copies the whole file in a single call, with start and end events and no
            // cancellation check during the copy.
            try
            {
                OnFileOperation?.Invoke(new(baseFile, targetFile, FileOrDirectoryStatus.COPY_START, totalItems, counter, 0));

                string basePath = baseFile.FullName;
                string targetPath = targetFile.FullName;

                // Paths not starting with "\\" get the Win32 long-path prefix. For example,
                // C:\a.txt becomes \\?\C:\a.txt, while a UNC path or an already prefixed path is
                // left as it is.
                if (!basePath.StartsWith(@"\\"))
                {
                    basePath = @"\\?\" + basePath;
                }

                if (!targetPath.StartsWith(@"\\"))
                {
                    targetPath = @"\\?\" + targetPath;
                }

                ZlpIOHelper.CopyFileExact(basePath, targetPath, true);
                OnFileOperation?.Invoke(new(baseFile, targetFile, FileOrDirectoryStatus.COPY_END, totalItems, counter, 100));
            }
            catch (Win32Exception ex)
            {
                // Both catch blocks raise UNSPECIFIED and a CANCELED file status, then rethrow to
                // CopyFile.
                OnFileError?.Invoke(new(baseFile, targetFile, ErrorTypes.UNSPECIFIED, ex));
                OnFileOperation?.Invoke(new(baseFile, targetFile, FileOrDirectoryStatus.CANCELED, totalItems, counter, 0));
                throw;
            }
            catch (Exception ex)
            {
                OnFileError?.Invoke(new(baseFile, targetFile, ErrorTypes.UNSPECIFIED, ex));
                OnFileOperation?.Invoke(new(baseFile, targetFile, FileOrDirectoryStatus.CANCELED, totalItems, counter, 0));
                throw;
            }
        }

        /// <summary>
        /// Copies a large file in transfer chunks
        /// </summary>
        /// <param name="baseFile"></param>
        /// <param name="targetFile"></param>
        /// <param name="totalItems"></param>
        /// <param name="counter"></param>
        public void CopyLargeFile(ZlpFileInfo baseFile, ZlpFileInfo targetFile, CancellationToken cancelationToken, int totalItems, int counter)
        {
            // Streams the file in 10 MB chunks and raises an ONGOING progress event after each
            // chunk. On cancellation the partial target is deleted; otherwise the source
            // timestamps are copied once the streams are closed.
            OnFileOperation?.Invoke(new(baseFile, targetFile, FileOrDirectoryStatus.COPY_START, totalItems, counter, 0));
            // Read a file  
            const int chunkSize = 10485760; // 10 MB  
            // A new 10 MB buffer is allocated on every call and reused for every chunk of that
            // file.
            byte[] buffer = new byte[chunkSize];
            FileStream outputFormatSream = null;
            FileStream inputFormatStream = null;
            try
            {


                inputFormatStream = ZetaStreamHelper.GetFileStream(baseFile, FileAccess.Read);
                // The source length is the denominator for progress. An empty source never enters
                // the loop, so no division by zero happens.
                long size = inputFormatStream.Length;
                outputFormatSream = ZetaStreamHelper.GetFileStream(targetFile, FileAccess.Write);

                long totalCpy = 0;
                int countlen = -1;
                while ((countlen = inputFormatStream.Read(buffer, 0, chunkSize)) > 0)
                {
                    totalCpy += countlen;
                    // Worked example: a 26214400-byte file is read in chunks of 10485760, 10485760
                    // and 5242880 bytes, giving progress values of 40, 80 and 100.
                    double progress = totalCpy * 100.0 / size;
                    outputFormatSream.Write(buffer, 0, countlen);
                    //Check after a chunk has been written if the user has requested a cancel.
                    cancelationToken.ThrowIfCancellationRequested();
                    OnFileOperation?.Invoke(new(baseFile, targetFile, FileOrDirectoryStatus.ONGOING, totalItems, counter, progress));
                }
            }
            catch (OperationCanceledException)
            {
                OnFileOperation?.Invoke(new(baseFile, targetFile, FileOrDirectoryStatus.CANCELED, totalItems, counter, 0));
                throw;
            }
            catch (Win32Exception ex)
            {
                OnFileError?.Invoke(new(baseFile, targetFile, ErrorTypes.UNSPECIFIED, ex));
                OnFileOperation?.Invoke(new(baseFile, targetFile, FileOrDirectoryStatus.CANCELED, totalItems, counter, 0));
                throw;
            }
            catch (Exception ex)
            {
                OnFileError?.Invoke(new(baseFile, targetFile, ErrorTypes.UNSPECIFIED, ex));
                OnFileOperation?.Invoke(new(baseFile, targetFile, FileOrDirectoryStatus.CANCELED, totalItems, counter, 0));
                throw;
            }
            finally
            {
                // The streams are closed in finally, so both handles are released before the
                // partial target is deleted or its dates are set.
                if (inputFormatStream != null)
                {
                    try
                    {
                        inputFormatStream.Close();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
                if (outputFormatSream != null)
                {
                    try
                    {
                        outputFormatSream.Close();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }

                // Cancellation can stop the copy after a chunk has been written, so the incomplete
                // target is deleted, and any failure to delete it is ignored.
                if (cancelationToken.IsCancellationRequested)
                {
                    //Remove incomplete file
                    try
                    {
                        ZlpIOHelper.DeleteFile(targetFile.FullName);
                    }
                    catch (Exception)
                    {
                    }

                }
                else
                {
                    // The dates are set after both streams are closed, so closing the output
                    // cannot overwrite the copied last-write time.
                    CloneDates(baseFile, targetFile);
                }
            }
            OnFileOperation?.Invoke(new(baseFile, targetFile, FileOrDirectoryStatus.COPY_END, totalItems, counter, 0));
        }
        /// <summary>
        /// Copies creation, last-access and last-write times. A value equal to DateTime.MinValue is
        /// skipped, so an unset time never overwrites the target.
        /// </summary>
        private void CloneDates(ZlpFileInfo sourceFile, ZlpFileInfo targetFile)
        {
            DateTime creationTime = sourceFile.CreationTime;
            DateTime lastAccessTime = sourceFile.LastAccessTime;
            DateTime lastWriteTime = sourceFile.LastWriteTime;

            if (creationTime > DateTime.MinValue)
            {
                targetFile.CreationTime = creationTime;
            }

            if (lastAccessTime > DateTime.MinValue)
            {
                targetFile.LastAccessTime = lastAccessTime;
            }

            if (lastWriteTime > DateTime.MinValue)
            {
                targetFile.LastWriteTime = lastWriteTime;
            }

        }
        /// <summary>
        /// Does the same for folders, with the same DateTime.MinValue rule for each of the three
        /// times.
        /// </summary>
        private void CloneDates(ZlpDirectoryInfo sourceDirectory, ZlpDirectoryInfo targetDirectory)
        {
            DateTime creationTime = sourceDirectory.CreationTime;
            DateTime lastAccessTime = sourceDirectory.LastAccessTime;
            DateTime lastWriteTime = sourceDirectory.LastWriteTime;

            if (creationTime > DateTime.MinValue)
            {
                targetDirectory.CreationTime = creationTime;
            }

            if (lastAccessTime > DateTime.MinValue)
            {
                targetDirectory.LastAccessTime = lastAccessTime;
            }

            if (lastWriteTime > DateTime.MinValue)
            {
                targetDirectory.LastWriteTime = lastWriteTime;
            }
        }

        /// <summary>
        /// Both typed overloads pass the path string on to the overload below.
        /// </summary>
        private bool DeleteFileOrDirectory(ZlpFileInfo target, bool DeleteToRecycleBin, bool isNASFolder)
        {
            return DeleteFileOrDirectory(target.ToString(), DeleteToRecycleBin, isNASFolder);
        }
        private bool DeleteFileOrDirectory(ZlpDirectoryInfo target, bool DeleteToRecycleBin, bool isNASFolder)
        {
            return DeleteFileOrDirectory(target.ToString(), DeleteToRecycleBin, isNASFolder);
        }
        /// <summary>
        /// Deletes a path either to the recycle bin or for good, raising operation events. A path
        /// is handled as a folder only when it exists as a directory and carries the Directory
        /// attribute; everything else takes the file branch. A path that exists as neither returns
        /// true with no events. Every failure raises error events and is rethrown.
        /// </summary>
        private bool DeleteFileOrDirectory(string target, bool DeleteToRecycleBin, bool isNASFolder)
        {
            if (ZlpIOHelper.DirectoryExists(target) && (new ZlpFileInfo(target).Attributes.HasFlag(FileAttributes.Directory)))
            {
                try
                {
                    //Delete dir here
                    OnDirectoryOperation?.Invoke(new(new(target), null, FileOrDirectoryStatus.DELETING_DIRECTORY));

                    if (DeleteToRecycleBin)
                    {
                        // When recycling, the folder must be gone afterwards; if it still exists,
                        // an exception is thrown and reported as a deletion failure.
                        if (new ZlpFileOrDirectoryInfo(target).SafeExists())
                        {
                            ZlpIOHelper.MoveDirectoryToRecycleBin(target);
                            if(new ZlpFileOrDirectoryInfo(target).SafeExists())
                            {
                                throw new Exception("File was not moved to recycle bin");
                            }
                        }
                    }
                    else
                    {
                        // A permanent delete goes through IOHelper, with the NAS flag passed
                        // along.
                        IOHelper.DeleteDirectory(new(target), isNASFolder);
                    }
                    OnDirectoryOperation?.Invoke(new TalnoRexDirectoryOperationEvent(new ZlpDirectoryInfo(target), null, FileOrDirectoryStatus.DIRECTORY_DELETED, 100));
                }
                catch (Exception ex)
                {
                    _log?.Error(ex);

                    OnDirectoryError?.Invoke(new(new(target), null, ErrorTypes.DIRECTORY_DELETION_FAILED));
                    OnDirectoryOperation?.Invoke(new(new(target), null, FileOrDirectoryStatus.ERROR));
                    // Logged and reported as DIRECTORY_DELETION_FAILED, then rethrown so that
                    // SyncList can record the item as failed.
                    throw;
                }
            }
            else
            {
                var fi = new ZlpFileInfo(target);
                if (fi.Exists)
                {
                    // The read-only flag is cleared before deleting, so that a permanent delete or
                    // a move to the recycle bin is not refused.
                    if (fi.IsReadOnly)
                    {
                        fi.IsReadOnly = false;
                    }
                    //Delete file here
                    try
                    {
                        OnFileOperation?.Invoke(new(new(target), null, FileOrDirectoryStatus.DELETING_START, 0, 0, 0));
                        if (DeleteToRecycleBin)
                        {
                            // After a move to the recycle bin, the file must no longer exist;
                            // otherwise an exception is thrown and handled like any other deletion
                            // failure.
                            ZlpIOHelper.MoveFileToRecycleBin(target);
                            if(fi.Exists)
                            {
                                throw new Exception("File was not moved to recycle bin");
                            }
                        }
                        else
                        {
                            ZlpIOHelper.DeleteFile(target);
                        }
                        OnFileOperation?.Invoke(new(new(target), null, FileOrDirectoryStatus.DELETING_END, 0, 0, 100));
                    }
                    catch (Exception ex)
                    {
                        _log?.Error(ex);

                        OnFileError?.Invoke(new(new(target), null, ErrorTypes.DELETION_FAILED));
                        OnFileOperation?.Invoke(new TalnoRexFileOperationEvent(new ZlpFileInfo(target), null, FileOrDirectoryStatus.ERROR, 0, 0, 0));
                        // Rethrown after DELETION_FAILED and an ERROR status are raised, so that
                        // the caller decides whether the run continues.
                        throw;
                    }
                }
            }
            return true;
        }

        #endregion

    }
}
