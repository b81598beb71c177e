/*
 * Decides whether a sync job's new left folder, right folder or sync direction may be kept, by
 * comparing it with the folders and directions of the other jobs in a list. Four private scanners
 * walk that list, skip the entry with the same Id, and pick matches by the pair of directions. Two
 * of them yield soft conflicts the user may accept, and two yield serious clashes that are
 * refused. The public async checks publish a dialog message on the hub and await a
 * TaskCompletionSource that the dialog's confirm or decline action completes, then log and return
 * true to keep the change. The direction checks also ask before changing an Enabled or Ongoing
 * job, and IsSubDirectory separately tests whether two paths are the same folder or one is nested
 * in the other.
 */
using CytaLin.Commons.Interfaces;
using Easy.MessageHub;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using SyncManager.Global.Enums;
using SyncManager.Global.Model;
using SyncManager.Interfaces.Messages;
using SyncManager.Messages.Navigation;
using SyncManager.Messages.Operations;
using SyncManager.ViewModel.ViewModels;

namespace SyncManager.Helper
{
    /// <summary>
    /// Holds no state: each call gets the hub, the log, the edited job and the job list, and the
    /// edited job must already carry the new folder or direction, because every scanner reads the
    /// job's stored values, not a separate proposed value.
    /// </summary>
    public static class SourceValidationHelper
    {
        #region private

        /// <summary>
        /// Collects jobs whose folders clash with this job's left folder in a way the user may
        /// accept after a confirmation. Only other jobs running RightToLeft or LeftToRight are checked;
        /// Bidirectional or None jobs fall through the switch and never land here. A null or
        /// empty list gives an empty result.
        /// </summary>
        private static List<SyncJob> GetConflictsLeftSource(SyncJob syncJob, List<SyncJob> jobList)
        {
            var returnValue = new List<SyncJob>();

            if (jobList != null && jobList.Count > 0)
            {
                foreach (var job in jobList)
                {
                    // Matching by Id means the list may contain the edited job itself, or a copy
                    // of it, without it ever being reported against itself.
                    if (job.Id != syncJob.Id)
                    {
                        // The outer switch picks the other job's direction and the inner tests
                        // pick this job's direction; when this job is Bidirectional or None no
                        // inner branch matches, so this scanner returns nothing for it.
                        switch (job.SyncSourceConnection.SyncDirection)
                        {
                            case SyncDirection.RightToLeft:
                                if (syncJob.SyncSourceConnection.SyncDirection == SyncDirection.RightToLeft)
                                {
                                    // Whole strings are compared ignoring case with no path
                                    // normalisation: 'D:\Share' matches 'd:\share', but not
                                    // 'd:\share\' or 'd:\share\sub', so nested folders are not
                                    // caught by any scanner.
                                    if (job.SyncSourceConnection.RightSyncSource.Location.Equals(syncJob.SyncSourceConnection.LeftSyncSource.Location, StringComparison.OrdinalIgnoreCase) ||
                                        job.SyncSourceConnection.LeftSyncSource.Location.Equals(syncJob.SyncSourceConnection.LeftSyncSource.Location, StringComparison.OrdinalIgnoreCase))
                                    {
                                        returnValue.Add(job);
                                    }
                                }
                                else if (syncJob.SyncSourceConnection.SyncDirection == SyncDirection.LeftToRight)
                                {
                                    // This LeftToRight job against another RightToLeft job
                                    // compares only the other job's right folder;
                                    // GetForbiddenLeftSource matches the very same pair, so every
                                    // public caller ends up refusing it instead of asking.
                                    if (job.SyncSourceConnection.RightSyncSource.Location.Equals(syncJob.SyncSourceConnection.LeftSyncSource.Location, StringComparison.OrdinalIgnoreCase))
                                    {
                                        returnValue.Add(job);
                                    }
                                }

                            break;

                            case SyncDirection.LeftToRight:
                                // This job running RightToLeft writes into its left folder, so
                                // either folder of the other LeftToRight job equal to it is
                                // listed.
                                if (syncJob.SyncSourceConnection.SyncDirection == SyncDirection.RightToLeft)
                                {
                                    if (job.SyncSourceConnection.RightSyncSource.Location.Equals(syncJob.SyncSourceConnection.LeftSyncSource.Location, StringComparison.OrdinalIgnoreCase) ||
                                        job.SyncSourceConnection.LeftSyncSource.Location.Equals(syncJob.SyncSourceConnection.LeftSyncSource.Location, StringComparison.OrdinalIgnoreCase))
                                    {
                                        returnValue.Add(job);
                                    }
                                }
                                else if (syncJob.SyncSourceConnection.SyncDirection == SyncDirection.LeftToRight)
                                {
                                    // Two LeftToRight jobs reading the same left folder are flagged
                                    // here as a soft conflict only.
                                    if (job.SyncSourceConnection.LeftSyncSource.Location.Equals(syncJob.SyncSourceConnection.LeftSyncSource.Location, StringComparison.OrdinalIgnoreCase))
                                    {
                                        // GetForbiddenLeftSource also lists this LeftToRight pair,
                                        // and every public caller tests forbidden matches before
                                        // or alongside soft ones, so in practice the change is
                                        // refused.
                                        returnValue.Add(job);
                                    }
                                }

                            break;
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Collects jobs whose clash with this job's left folder is serious enough to refuse the
        /// change. Any job that is Bidirectional and shares the left folder on either side is
        /// always listed, whatever this job's direction is.
        /// </summary>
        private static List<SyncJob> GetForbiddenLeftSource(SyncJob syncJob, List<SyncJob> jobList)
        {
            var returnValue = new List<SyncJob>();

            if (jobList != null && jobList.Count > 0)
            {
                foreach (var job in jobList)
                {
                    if (job.Id != syncJob.Id)
                    {
                        // Unlike the conflict scanners, this switch has a Bidirectional case, and
                        // the inner branches also test this job being Bidirectional, so a
                        // Bidirectional job is judged only by the forbidden scanners.
                        switch (job.SyncSourceConnection.SyncDirection)
                        {
                            case SyncDirection.RightToLeft:
                                // The first half of this condition adds nothing; only syncJob
                                // being LeftToRight passes.
                                if (syncJob.SyncSourceConnection.SyncDirection != SyncDirection.RightToLeft &&
                                    syncJob.SyncSourceConnection.SyncDirection == SyncDirection.LeftToRight)
                                {
                                    // With this job LeftToRight and the other RightToLeft, the same pairing
                                    // as in GetConflictsLeftSource is matched, so a job can land
                                    // in both lists.
                                    if (job.SyncSourceConnection.RightSyncSource.Location.Equals(syncJob.SyncSourceConnection.LeftSyncSource.Location,
                                        StringComparison.OrdinalIgnoreCase))
                                    {
                                        returnValue.Add(job);
                                    }
                                }
                                // This job being bidirectional writes into its left folder, so the
                                // other job writing into the same folder is refused.
                                else if (syncJob.SyncSourceConnection.SyncDirection == SyncDirection.Bidirectional)
                                {
                                    // Example: this job Bidirectional with left 'E:\Work' and
                                    // another RightToLeft job with left 'e:\work' both write into
                                    // that folder, so the other job is listed.
                                    if (job.SyncSourceConnection.LeftSyncSource.Location.Equals(syncJob.SyncSourceConnection.LeftSyncSource.Location,
                                        StringComparison.OrdinalIgnoreCase))
                                    {
                                        returnValue.Add(job);
                                    }
                                }

                            break;

                            case SyncDirection.LeftToRight:
                                if (syncJob.SyncSourceConnection.SyncDirection != SyncDirection.RightToLeft &&
                                    syncJob.SyncSourceConnection.SyncDirection == SyncDirection.LeftToRight)
                                {
                                    // Two LeftToRight jobs with the same left folder are listed
                                    // here as well as in GetConflictsLeftSource.
                                    if (job.SyncSourceConnection.LeftSyncSource.Location.Equals(syncJob.SyncSourceConnection.LeftSyncSource.Location,
                                        StringComparison.OrdinalIgnoreCase))
                                    {
                                        returnValue.Add(job);
                                    }
                                }
                                else if (syncJob.SyncSourceConnection.SyncDirection == SyncDirection.Bidirectional)
                                {
                                    // A Bidirectional job writing into its left folder clashes
                                    // with a LeftToRight job whose target right folder is the same
                                    // folder.
                                    if (job.SyncSourceConnection.RightSyncSource.Location.Equals(syncJob.SyncSourceConnection.LeftSyncSource.Location,
                                        StringComparison.OrdinalIgnoreCase))
                                    {
                                        returnValue.Add(job);
                                    }
                                }

                            break;

                            case SyncDirection.Bidirectional:
                                // This case ignores this job's direction, so even a job set to
                                // None is refused when either folder of a Bidirectional job equals
                                // its left folder.
                                if (job.SyncSourceConnection.RightSyncSource.Location.Equals(syncJob.SyncSourceConnection.LeftSyncSource.Location,
                                    StringComparison.OrdinalIgnoreCase) ||
                                    job.SyncSourceConnection.LeftSyncSource.Location.Equals(syncJob.SyncSourceConnection.LeftSyncSource.Location,
                                        StringComparison.OrdinalIgnoreCase))
                                {
                                    returnValue.Add(job);
                                }

                            break;
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Mirror of GetConflictsLeftSource for this job's right folder. Only other jobs running
        /// RightToLeft or LeftToRight are checked, and a null or empty list gives an empty result.
        /// </summary>
        private static List<SyncJob> GetConflictsRightSource(SyncJob syncJob, List<SyncJob> jobList)
        {
            var returnValue = new List<SyncJob>();

            if (jobList != null && jobList.Count > 0)
            {
                foreach (var job in jobList)
                {
                    if (job.Id != syncJob.Id)
                    {
                        switch (job.SyncSourceConnection.SyncDirection)
                        {
                            case SyncDirection.RightToLeft:
                                // Both RightToLeft: only the other job's left folder is compared
                                // with this right folder, so two such jobs sharing a right folder
                                // are not listed here; GetForbiddenRightSource refuses that pair
                                // instead.
                                if (syncJob.SyncSourceConnection.SyncDirection == SyncDirection.RightToLeft)
                                {
                                    // Example: this job's right 'F:\Data' and the other
                                    // RightToLeft job's left 'f:\data' match, so the other job is
                                    // listed as a soft conflict.
                                    if (job.SyncSourceConnection.LeftSyncSource.Location.Equals(syncJob.SyncSourceConnection.RightSyncSource.Location, StringComparison.OrdinalIgnoreCase))
                                    {
                                        returnValue.Add(job);
                                    }
                                }
                                else if (syncJob.SyncSourceConnection.SyncDirection == SyncDirection.LeftToRight)
                                {
                                    // This job writes into its right folder, so a match with
                                    // either side of the RightToLeft job is flagged.
                                    if (job.SyncSourceConnection.LeftSyncSource.Location.Equals(syncJob.SyncSourceConnection.RightSyncSource.Location, StringComparison.OrdinalIgnoreCase) ||
                                        job.SyncSourceConnection.RightSyncSource.Location.Equals(syncJob.SyncSourceConnection.RightSyncSource.Location, StringComparison.OrdinalIgnoreCase))
                                    {
                                        returnValue.Add(job);
                                    }
                                }

                            break;

                            case SyncDirection.LeftToRight:
                                // This job reads its right folder, and the other LeftToRight job
                                // writes into its right folder.
                                if (syncJob.SyncSourceConnection.SyncDirection == SyncDirection.RightToLeft)
                                {
                                    if (job.SyncSourceConnection.RightSyncSource.Location.Equals(syncJob.SyncSourceConnection.RightSyncSource.Location, StringComparison.OrdinalIgnoreCase))
                                    {
                                        returnValue.Add(job);
                                    }
                                }
                                else if (syncJob.SyncSourceConnection.SyncDirection == SyncDirection.LeftToRight)
                                {
                                    // Both LeftToRight write into their right folders;
                                    // GetForbiddenRightSource adds nothing for this pair, so a
                                    // shared right folder is asked about, not refused.
                                    if (job.SyncSourceConnection.LeftSyncSource.Location.Equals(syncJob.SyncSourceConnection.RightSyncSource.Location, StringComparison.OrdinalIgnoreCase) ||
                                        job.SyncSourceConnection.RightSyncSource.Location.Equals(syncJob.SyncSourceConnection.RightSyncSource.Location, StringComparison.OrdinalIgnoreCase))
                                    {
                                        returnValue.Add(job);
                                    }
                                }

                            break;
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Lists jobs whose clash with this job's right folder is serious enough to refuse the
        /// change; a null or empty list gives nothing, and a LeftToRight job is refused only
        /// because of Bidirectional jobs, since its two inner branches add nothing.
        /// </summary>
        private static List<SyncJob> GetForbiddenRightSource(SyncJob syncJob, List<SyncJob> jobList)
        {
            var returnValue = new List<SyncJob>();

            if (jobList != null && jobList.Count > 0)
            {
                foreach (var job in jobList)
                {
                    if (job.Id != syncJob.Id)
                    {
                        switch (job.SyncSourceConnection.SyncDirection)
                        {
                            case SyncDirection.RightToLeft:
                                // Two RightToLeft jobs reading the same right folder are refused here,
                                // although the left-side mirror only asks for confirmation.
                                if (syncJob.SyncSourceConnection.SyncDirection == SyncDirection.RightToLeft)
                                {
                                    if (job.SyncSourceConnection.RightSyncSource.Location.Equals(syncJob.SyncSourceConnection.RightSyncSource.Location, StringComparison.OrdinalIgnoreCase))
                                    {
                                        returnValue.Add(job);
                                    }
                                }
                                else if (syncJob.SyncSourceConnection.SyncDirection == SyncDirection.LeftToRight)
                                {
                                    // nix rein; ist kein hindernis
                                }
                                // This job being bidirectional writes into its right folder, so the
                                // other job writing into the same folder is refused.
                                else if (syncJob.SyncSourceConnection.SyncDirection == SyncDirection.Bidirectional)
                                {
                                    // Example: this job Bidirectional with right 'G:\Out' and a
                                    // RightToLeft job with left 'g:\out' both write there, so the
                                    // other job is refused.
                                    if (job.SyncSourceConnection.LeftSyncSource.Location.Equals(syncJob.SyncSourceConnection.RightSyncSource.Location, StringComparison.OrdinalIgnoreCase))
                                    {
                                        returnValue.Add(job);
                                    }
                                }

                            break;

                            case SyncDirection.LeftToRight:
                                if (syncJob.SyncSourceConnection.SyncDirection == SyncDirection.RightToLeft)
                                {
                                    // This RightToLeft job against a LeftToRight job compares the
                                    // other job's left folder here, while GetConflictsRightSource
                                    // compares that job's right folder for the same pair, so each
                                    // field leads to a different outcome.
                                    if (job.SyncSourceConnection.LeftSyncSource.Location.Equals(syncJob.SyncSourceConnection.RightSyncSource.Location, StringComparison.OrdinalIgnoreCase))
                                    {
                                        returnValue.Add(job);
                                    }
                                }
                                else if (syncJob.SyncSourceConnection.SyncDirection == SyncDirection.LeftToRight)
                                {
                                    // nix rein; ist kein hindernis
                                }
                                else if (syncJob.SyncSourceConnection.SyncDirection == SyncDirection.Bidirectional)
                                {
                                    // A Bidirectional job and a LeftToRight job both writing into
                                    // the same right folder are refused.
                                    if (job.SyncSourceConnection.RightSyncSource.Location.Equals(syncJob.SyncSourceConnection.RightSyncSource.Location, StringComparison.OrdinalIgnoreCase))
                                    {
                                        returnValue.Add(job);
                                    }
                                }

                            break;

                            // A bidirectional job writes on both sides, so sharing this right
                            // folder with either of its folders is refused.
                            case SyncDirection.Bidirectional:
                                if (job.SyncSourceConnection.RightSyncSource.Location.Equals(syncJob.SyncSourceConnection.RightSyncSource.Location, StringComparison.OrdinalIgnoreCase) ||
                                    job.SyncSourceConnection.LeftSyncSource.Location.Equals(syncJob.SyncSourceConnection.RightSyncSource.Location, StringComparison.OrdinalIgnoreCase))
                                {
                                    returnValue.Add(job);
                                }

                            break;
                        }
                    }
                }
            }

            return returnValue;
        }

        #endregion private

        #region public

        /// <summary>
        /// Checks a new left folder: soft conflicts are only asked about when there is no serious
        /// clash, so a serious clash is always refused. Returns true when the change may stay.
        /// </summary>
        public static async Task<bool> IsLeftSourceChangeValidAsync(IMessageHub messageHub, ICytaLin log, SyncJob syncJob, List<SyncJob> syncJobList)
        {
            // Both scanners read the job's current left folder and direction, so the caller stores
            // the new folder on syncJob first; a null list yields two empty lists and the method
            // logs and returns true.
            var conflicts = GetConflictsLeftSource(syncJob, syncJobList);
            var forbidden = GetForbiddenLeftSource(syncJob, syncJobList);

            if (conflicts.Count > 0 && forbidden.Count == 0)
            {
                // The dialog's confirm and decline actions complete this source; the method stays
                // suspended until one of them runs, and the dialog must run exactly one, since a
                // second SetResult throws.
                var tcs = new TaskCompletionSource<bool>();

                messageHub.Publish<IShowDialogMessage>(new ShowDialogMessage(
                    DialogType.Request,
                    Application.Current.FindResource("SyncManager.Dialog.Request.SyncJob.Validation.Conflict.Title") as string,
                    string.Format(Application.Current.FindResource("SyncManager.Dialog.Request.SyncJob.Validation.Conflict.Message") as string,
                        syncJob.SyncSourceConnection.LeftSyncSource.Location, conflicts.Count),
                    new DialogConfirmAction(() => { tcs.SetResult(true); }),
                    new DialogDeclineAction(() => { tcs.SetResult(false); }),
                    null,
                    null,
                    null,
                    "CheckUserInputDialog"));

                await tcs.Task;

                // Result is read only after the await, so it no longer blocks the calling thread.
                if (tcs.Task.Result)
                {
                    log.Warn("User added SyncJob with leftsource already existing in another Synjob as targetfolder!");

                    return true;
                }

                log.Info("User canceled source selection because of a conflict with another syncjob.");

                return false;
            }

            // Reached only with at least one forbidden match; the error dialog's answer is awaited
            // so the method returns after the dialog closes, and either button refuses the change.
            if (forbidden.Count > 0)
            {
                var tcs = new TaskCompletionSource<bool>();

                messageHub.Publish<IShowDialogMessage>(new ShowDialogMessage(
                    DialogType.Error,
                    Application.Current.FindResource("SyncManager.Dialog.Error.TargetfolderAssigned.Title") as string,
                    string.Format(Application.Current.FindResource("SyncManager.Dialog.Error.TargetfolderAssigned.Description") as string),
                    new DialogConfirmAction(() => { tcs.SetResult(true); }),
                    new DialogDeclineAction(() => { tcs.SetResult(false); }),
                    null,
                    null,
                    null,
                    "CheckUserInputDialog"));

                await tcs.Task;

                log.Info("Because of a serious conflict, the source cannot be set. User has to select another source as target.");

                return false;
            }

            //
            // at this point: no conflicts.
            //
            log.Info($"No conflict found for {syncJob.SyncSourceConnection.LeftSyncSource.Location}.");

            return true;
        }

        /// <summary>
        /// Same flow as IsLeftSourceChangeValidAsync, applied to the right folder; here syncJobList
        /// must not be null, because ToList throws ArgumentNullException before the scanners' own
        /// null test, and the copies hold the same job objects.
        /// </summary>
        public static async Task<bool> IsRightSourceChangeValidAsync(IMessageHub messageHub, ICytaLin log, SyncJob syncJob, List<SyncJob> syncJobList)
        {
            var conflicts = GetConflictsRightSource(syncJob, syncJobList.ToList());
            var forbidden = GetForbiddenRightSource(syncJob, syncJobList.ToList());

            if (conflicts.Count > 0 && forbidden.Count == 0)
            {
                var tcs = new TaskCompletionSource<bool>();

                messageHub.Publish<IShowDialogMessage>(new ShowDialogMessage(
                    DialogType.Request,
                    Application.Current.FindResource("SyncManager.Dialog.Request.SyncJob.Validation.Conflict.Title") as string,
                    string.Format(Application.Current.FindResource("SyncManager.Dialog.Request.SyncJob.Validation.Conflict.Message") as string,
                        syncJob.SyncSourceConnection.RightSyncSource.Location, conflicts.Count),
                    new DialogConfirmAction(() => { tcs.SetResult(true); }),
                    new DialogDeclineAction(() => { tcs.SetResult(false); }),
                    null,
                    null,
                    null,
                    "CheckUserInputDialog"));

                await tcs.Task;

                // Confirming keeps the new right folder with a warning in the log; declining
                // returns false and leaves resetting the folder to the caller.
                if (tcs.Task.Result)
                {
                    log.Warn("User added SyncJob with rightsource already existing in another Synjob as targetfolder!");

                    return true;
                }

                log.Info("User canceled source selection because of a conflict with another syncjob.");

                return false;
            }

            if (forbidden.Count > 0)
            {
                var tcs = new TaskCompletionSource<bool>();

                messageHub.Publish<IShowDialogMessage>(new ShowDialogMessage(
                    DialogType.Error,
                    Application.Current.FindResource("SyncManager.Dialog.Error.TargetfolderAssigned.Title") as string,
                    string.Format(Application.Current.FindResource("SyncManager.Dialog.Error.TargetfolderAssigned.Description") as string),
                    new DialogConfirmAction(() => { tcs.SetResult(true); }),
                    new DialogDeclineAction(() => { tcs.SetResult(false); }),
                    null,
                    null,
                    null,
                    "CheckUserInputDialog"));

                await tcs.Task;

                log.Info("Because of a serious conflict, the source cannot be set. User has to select another source as target.");

                return false;
            }

            //
            // at this point: no conflicts.
            //
            log.Info($"No conflict found for {syncJob.SyncSourceConnection.RightSyncSource.Location}.");

            return true;
        }

        /// <summary>
        /// Dispatches by the target direction. RightToLeft and LeftToRight share one check. Any other value,
        /// such as None, is accepted without a check or dialog.
        /// </summary>
        public static async Task<bool> IsSyncDirectionChangeValidAsync(IMessageHub messageHub, ICytaLin log, SyncJob syncJob, List<SyncJob> syncJobList, SyncDirection direction)
        {
            // The target direction only chooses the check; the scanners read the direction stored
            // on syncJob, so choosing Bidirectional while the job still says LeftToRight would run
            // the bidirectional dialogs against LeftToRight matches.
            switch (direction)
            {
                case SyncDirection.RightToLeft:
                    {
                        return await IsChangeToUnidirectionalValidAsync(messageHub, log, syncJob, syncJobList);
                    }

                case SyncDirection.LeftToRight:
                    {
                        return await IsChangeToUnidirectionalValidAsync(messageHub, log, syncJob, syncJobList);
                    }

                case SyncDirection.Bidirectional:
                    {
                        return await IsChangeToBiDirectionalValidAsync(messageHub, log, syncJob, syncJobList);
                    }
            }

            return true;
        }

        /// <summary>
        /// Serious conflicts are tested before soft ones, so a refusal always wins. The job's
        /// current direction is what the conflict checks read, so it must already hold the new
        /// value.
        /// </summary>
        private static async Task<bool> IsChangeToBiDirectionalValidAsync(IMessageHub messageHub, ICytaLin log, SyncJob syncJob, List<SyncJob> syncJobList)
        {
            // Both lists start empty, so a null or empty job list skips the scans and goes
            // straight to the activity prompt.
            var conflicts = new List<SyncJob>();
            var forbiddens = new List<SyncJob>();

            if (syncJobList != null && syncJobList.Count > 0)
            {
                var lConflicts = GetConflictsLeftSource(syncJob, syncJobList);
                var rConflicts = GetConflictsRightSource(syncJob, syncJobList);
                // Both scanners pull references from the same list, so Union drops a job matched
                // on the left and on the right folder and it counts once.
                conflicts = lConflicts.Union(rConflicts).ToList();

                var lForbidden = GetForbiddenLeftSource(syncJob, syncJobList);
                var rForbidden = GetForbiddenRightSource(syncJob, syncJobList);
                forbiddens = lForbidden.Union(rForbidden).ToList();
            }

            if (forbiddens.Count > 0)
            {
                var tcs = new TaskCompletionSource<bool>();

                messageHub.Publish<IShowDialogMessage>(new ShowDialogMessage(
                    DialogType.Error,
                    Application.Current.FindResource("SyncManager.Dialog.Error.SyncJob.Validation.Direction.Bidirectional.Title") as string,
                    Application.Current.FindResource("SyncManager.Dialog.Error.SyncJob.Validation.Direction.Bidirectional.Message") as string,
                    new DialogConfirmAction(() => { tcs.SetResult(true); }),
                    new DialogDeclineAction(() => { tcs.SetResult(false); }),
                    null,
                    null,
                    null,
                    "CheckUserInputDialog"));

                // The answer is awaited only so the method returns after the dialog closes; either
                // button refuses the change.
                await tcs.Task;

                log.Info("User canceled job creation, because of duplicate sources with a bidirectional sync direction!");

                // On refusal the direction is reset to None instead of the former value,
                // leaving the job without a usable direction.
                syncJob.SyncSourceConnection.SyncDirection = SyncDirection.None;

                return false;
            }

            // Both conflict scanners match only when this job is LeftToRight or RightToLeft, so
            // with the job already Bidirectional this list stays empty and only forbidden matches
            // and the activity prompt decide.
            if (conflicts.Count > 0)
            {
                var tcs = new TaskCompletionSource<bool>();

                messageHub.Publish<IShowDialogMessage>(new ShowDialogMessage(
                    DialogType.Request,
                    Application.Current.FindResource("SyncManager.Dialog.Request.SyncJob.Validation.Direction.Bidirectional.Title") as string,
                    Application.Current.FindResource("SyncManager.Dialog.Request.SyncJob.Validation.Direction.Bidirectional.Message") as string,
                    new DialogConfirmAction(() => { tcs.SetResult(true); }),
                    new DialogDeclineAction(() => { tcs.SetResult(false); }),
                    null,
                    null,
                    null,
                    "CheckUserInputDialog"));

                await tcs.Task;

                if (tcs.Task.Result)
                {
                    log.Info("User continued job creation, although there might be conflicts because of duplicate sources and a unidirectional sync direction!");

                    // After acceptance the result comes from the activity prompt, so an Enabled or
                    // Ongoing job can still yield false there while keeping the new direction.
                    return await RequestDirectionChangeWhenActive(messageHub, log, syncJob);
                }
                else
                {
                    log.Info("User canceled job creation, because of duplicate sources with an unidirectional sync direction!");

                    syncJob.SyncSourceConnection.SyncDirection = SyncDirection.None;

                    return false;
                }
            }

            //
            // at this point: no conflicts.
            //
            return await RequestDirectionChangeWhenActive(messageHub, log, syncJob);
        }

        /// <summary>
        /// Asks before changing the direction of a job that is Enabled or Ongoing, and stops it on
        /// confirmation by publishing StopSyncJobMessage. The stop is only published, not awaited.
        /// A job in any other state returns true without a dialog. A declined change keeps the new
        /// direction on the job; only the return value says false.
        /// </summary>
        private static async Task<bool> RequestDirectionChangeWhenActive(IMessageHub messageHub, ICytaLin log, SyncJob syncJob)
        {
            //
            // only possible when syncjobs are in use at the moment
            //
            if (syncJob.SyncStatus == SyncStatus.Enabled || syncJob.SyncStatus == SyncStatus.Ongoing)
            {
                var tcs = new TaskCompletionSource<bool>();

                messageHub.Publish<IShowDialogMessage>(new ShowDialogMessage(
                    DialogType.Request,
                    Application.Current.FindResource("SyncManager.Dialog.Request.SyncJob.DirectionChange.Title") as string,
                    Application.Current.FindResource("SyncManager.Dialog.Request.SyncJob.DirectionChange.Description") as string,
                    new DialogConfirmAction(() => { tcs.SetResult(true); }),
                    new DialogDeclineAction(() => { tcs.SetResult(false); }),
                    null,
                    null,
                    null,
                    "CheckUserInputDialog"));

                await tcs.Task;

                if (tcs.Task.Result)
                {
                    // True is returned right after publishing, so whether the job has stopped by
                    // the time the caller continues depends on the hub's subscribers.
                    messageHub.Publish(new StopSyncJobMessage(syncJob));

                    return true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Follows the same order as the bidirectional check with the unidirectional resource keys:
        /// serious matches refuse and reset the direction to None, soft matches ask, and a clean or
        /// accepted result falls through to the activity prompt; the stored direction must already
        /// be LeftToRight or RightToLeft.
        /// </summary>
        private static async Task<bool> IsChangeToUnidirectionalValidAsync(IMessageHub messageHub, ICytaLin log, SyncJob syncJob, List<SyncJob> syncJobList)
        {
            var conflicts = new List<SyncJob>();
            var forbiddens = new List<SyncJob>();

            if (syncJobList != null && syncJobList.Count > 0)
            {
                var lConflicts = GetConflictsLeftSource(syncJob, syncJobList);
                var rConflicts = GetConflictsRightSource(syncJob, syncJobList);
                // Example: this job LeftToRight from 'C:\In' to 'D:\Out' and another LeftToRight
                // job from 'X:\Src' to 'd:\out' is found only by GetConflictsRightSource, so the
                // user is asked rather than refused.
                conflicts = lConflicts.Union(rConflicts).ToList();

                var lForbidden = GetForbiddenLeftSource(syncJob, syncJobList);
                var rForbidden = GetForbiddenRightSource(syncJob, syncJobList);
                // For the same job, another Bidirectional job using 'c:\in' on either side would
                // be returned by GetForbiddenLeftSource and refuse the change.
                forbiddens = lForbidden.Union(rForbidden).ToList();
            }

            if (forbiddens.Count > 0)
            {
                var tcs = new TaskCompletionSource<bool>();

                messageHub.Publish<IShowDialogMessage>(new ShowDialogMessage(
                    DialogType.Error,
                    Application.Current.FindResource("SyncManager.Dialog.Error.SyncJob.Validation.Direction.UniDirectional.Title") as string,
                    Application.Current.FindResource("SyncManager.Dialog.Error.SyncJob.Validation.Direction.UniDirectional.Message") as string,
                    new DialogConfirmAction(() => { tcs.SetResult(true); }),
                    new DialogDeclineAction(() => { tcs.SetResult(false); }),
                    null,
                    null,
                    null,
                    "CheckUserInputDialog"));

                await tcs.Task;

                log.Info("User canceled job creation, because of serious conflicts of sources with an unidirectional sync direction change!");

                syncJob.SyncSourceConnection.SyncDirection = SyncDirection.None;

                return false;
            }

            if (conflicts.Count > 0)
            {
                var tcs = new TaskCompletionSource<bool>();

                messageHub.Publish<IShowDialogMessage>(new ShowDialogMessage(
                    DialogType.Request,
                    Application.Current.FindResource("SyncManager.Dialog.Request.SyncJob.Validation.Direction.UniDirectional.Title") as string,
                    Application.Current.FindResource("SyncManager.Dialog.Request.SyncJob.Validation.Direction.UniDirectional.Message") as string,
                    new DialogConfirmAction(() => { tcs.SetResult(true); }),
                    new DialogDeclineAction(() => { tcs.SetResult(false); }),
                    null,
                    null,
                    null,
                    "CheckUserInputDialog"));

                await tcs.Task;

                // Accepting hands the final answer to RequestDirectionChangeWhenActive, which may
                // still ask again for a running job.
                if (tcs.Task.Result)
                {
                    log.Info("User continued job creation, although there might be conflicts because of duplicate sources and a unidirectional sync direction!");

                    return await RequestDirectionChangeWhenActive(messageHub, log, syncJob);
                }
                else
                {
                    log.Info("User canceled job creation, because of duplicate sources with an unidirectional sync direction!");

                    syncJob.SyncSourceConnection.SyncDirection = SyncDirection.None;

                    return false;
                }
            }

            //
            // at this point: no conflicts.
            //
            return await RequestDirectionChangeWhenActive(messageHub, log, syncJob);
        }

        /// <summary>
        /// Returns true when the two paths name the same folder or one lies inside the other,
        /// ignoring case; a null source or a blank path on either side gives false, and only path
        /// strings are examined, not the disk.
        /// </summary>
        public static bool IsSubDirectory(SyncSource otherSource, string folderCandidate)
        {
            //
            // c:\a\b\c\d
            // c:\a\b\c
            // c:\a\b\c\d:\
            // c:\a\b\c\e
            //

            if (otherSource == null) return false;
            if (string.IsNullOrWhiteSpace(otherSource.Location) || string.IsNullOrWhiteSpace(folderCandidate)) return false;

            // The prefix test is only a quick filter: 'c:\a\b\cd' starts with 'c:\a\b\c' yet is
            // not inside it, which the parent walk below rules out.
            if (otherSource.Location.StartsWith(folderCandidate, StringComparison.OrdinalIgnoreCase) ||
                folderCandidate.StartsWith(otherSource.Location, StringComparison.OrdinalIgnoreCase))
            {
                if (otherSource.Location.Equals(folderCandidate, StringComparison.OrdinalIgnoreCase))
                    return true;

                //
                // the longer path is walked upward, so either one may be the parent
                //
                var deeper = otherSource.Location.Length > folderCandidate.Length;
                // With 'c:\a\b\c\d' against 'c:\a\b\c', check1 takes the longer path and parent
                // the shorter; one step up gives 'c:\a\b\c', which matches and returns true.
                var check1 = deeper ? otherSource.Location : folderCandidate;
                var parent = deeper ? folderCandidate : otherSource.Location;
                // For 'c:\a\b\cd' the walk visits 'c:\a\b', 'c:\a' and 'c:\' without a match;
                // GetParent of the root returns null, FullName then throws, and the catch ends the
                // loop so the method returns false.
                while (!string.IsNullOrWhiteSpace(check1))
                {
                    if (parent.Equals(check1, StringComparison.OrdinalIgnoreCase))
                        return true;

                    try
                    {
                        // A path with invalid characters also makes GetParent throw, and the same
                        // catch turns that into false.
                        check1 = Directory.GetParent(check1).FullName;
                    }
                    catch (Exception)
                    {
                        break;
                    }
                }

                return false;
            }

            // Paths sharing no prefix in either direction, such as 'c:\a' and 'd:\a', are
            // unrelated.
            return false;
        }

        #endregion public
    }
}
