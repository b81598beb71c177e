/*
 * Builds the localized error texts that a sync job view shows, reading every title and description
 * from the running WPF application's resources. GetJobErrorMessage turns a SyncJobErrorTypes value
 * plus path arguments into a SyncJobError with a title, a description and a numeric string code.
 * The left- and right-source methods pick which of those types applies from the connection's sync
 * direction and that side's drive type. They pass that side's Location as the single path and
 * delegate to GetJobErrorMessage. GetItemErrorMessage separately maps per-item error types from
 * the TalnoRex enums to plain strings.
 */
using System.IO;
using System.Windows;
using SyncManager.Global.Enums;
using SyncManager.Global.Model;

namespace SyncManager.Helper
{
    /// <summary>
    /// Holds no state, so one instance can serve any number of calls. Every lookup goes through
    /// Application.Current, which is null outside a running WPF application, so any call there
    /// throws.
    /// </summary>
    public class ErrorHelper
    {
        /// <summary>
        /// Callers must pass at least one path for the folder, USB and network types and two paths
        /// for SOURCE_AND_TARGET, or indexing throws. stopJobOnError only matters in the default
        /// branch. A missing resource key gives null text.
        /// </summary>
        public SyncJobError GetJobErrorMessage(SyncJobErrorTypes type, string[] paths, bool stopJobOnError = true)
        {
            // The type is stored first, so the returned object carries the requested type even for
            // values that fall into the default branch, such as UNKNOWN_ERROR.
            var errorMsg = new SyncJobError { JobErrorType = type };

            // Codes are folder source 1, folder target 2, USB source 3, USB target 4, network
            // source 5, network target 6, and default 0. The code is a string, not a number.
            switch (type)
            {
                // The side methods choose the folder cases for DriveType.Fixed.
                case SyncJobErrorTypes.FOLDER_NOT_FOUND_SOURCE:
                    errorMsg.Title = (string)Application.Current.Resources["SyncManager.SyncJobView.Errors.Folder.Source.Title"];
                    // Each description resource is a format string whose {0} receives paths[0],
                    // and string.Format ignores extra array entries. If the key is missing, the
                    // indexer yields null and string.Format throws ArgumentNullException, while
                    // the title line above just becomes null. A resource that is not a string
                    // makes the cast throw InvalidCastException.
                    errorMsg.Description = string.Format((string)Application.Current.Resources["SyncManager.SyncJobView.Errors.Folder.Source.Description"], paths[0]);
                    errorMsg.ErrorCode = "1";
                    return errorMsg;

                case SyncJobErrorTypes.FOLDER_NOT_FOUND_TARGET:
                    errorMsg.Title = (string)Application.Current.Resources["SyncManager.SyncJobView.Errors.Folder.Target.Title"];
                    errorMsg.Description = string.Format((string)Application.Current.Resources["SyncManager.SyncJobView.Errors.Folder.Target.Description"], paths[0]);
                    errorMsg.ErrorCode = "2";
                    return errorMsg;

                // The side methods choose the USB cases for DriveType.Removable, so any removable
                // drive reports these texts.
                case SyncJobErrorTypes.USB_NOT_FOUND_SOURCE:
                    errorMsg.Title = (string)Application.Current.Resources["SyncManager.SyncJobView.Errors.USB.Source.Title"];
                    errorMsg.Description = string.Format((string)Application.Current.Resources["SyncManager.SyncJobView.Errors.USB.Source.Description"], paths[0]);
                    errorMsg.ErrorCode = "3";
                    return errorMsg;

                case SyncJobErrorTypes.USB_NOT_FOUND_TARGET:
                    errorMsg.Title = (string)Application.Current.Resources["SyncManager.SyncJobView.Errors.USB.Target.Title"];
                    errorMsg.Description = string.Format((string)Application.Current.Resources["SyncManager.SyncJobView.Errors.USB.Target.Description"], paths[0]);
                    errorMsg.ErrorCode = "4";
                    return errorMsg;

                // The side methods choose the network cases for DriveType.Network.
                case SyncJobErrorTypes.NETWORK_DRIVE_NOT_FOUND_SOURCE:
                    errorMsg.Title = (string)Application.Current.Resources["SyncManager.SyncJobView.Errors.Network.Source.Title"];
                    errorMsg.Description = string.Format((string)Application.Current.Resources["SyncManager.SyncJobView.Errors.Network.Source.Description"], paths[0]);
                    errorMsg.ErrorCode = "5";
                    return errorMsg;

                case SyncJobErrorTypes.NETWORK_DRIVE_NOT_FOUND_TARGET:
                    errorMsg.Title = (string)Application.Current.Resources["SyncManager.SyncJobView.Errors.Network.Target.Title"];
                    errorMsg.Description = string.Format((string)Application.Current.Resources["SyncManager.SyncJobView.Errors.Network.Target.Description"], paths[0]);
                    errorMsg.ErrorCode = "6";
                    return errorMsg;
                    
                case SyncJobErrorTypes.SOURCE_AND_TARGET:
                    errorMsg.Title = (string)Application.Current.Resources["SyncManager.SyncJobView.Errors.SourceAndTarget.Title"];
                    // This is the only case that reads two paths: paths[0] fills {0} and paths[1]
                    // fills {1}. Neither side method below requests this type.
                    errorMsg.Description = string.Format((string)Application.Current.Resources["SyncManager.SyncJobView.Errors.SourceAndTarget.Description"], paths[0], paths[1]);
                    // This is the same code "3" as USB_NOT_FOUND_SOURCE, so the code alone cannot tell
                    // the two apart.
                    errorMsg.ErrorCode = "3";
                    return errorMsg;

                // Reached for UNKNOWN_ERROR and for every other type without its own case. paths
                // is not read here, so the side methods pass an empty array.
                default:
                    errorMsg.Title = (string)Application.Current.Resources["SyncManager.SyncJobView.Errors.Default.Title"];
                    // true selects the Default.Description text and false the
                    // Default.StopJobOnError.Description text. Neither is formatted, so any
                    // placeholders in them appear literally.
                    errorMsg.Description = stopJobOnError ? (string)Application.Current.Resources["SyncManager.SyncJobView.Errors.Default.Description"] : (string)Application.Current.Resources["SyncManager.SyncJobView.Errors.Default.StopJobOnError.Description"];
                    errorMsg.ErrorCode = "0";
                    return errorMsg;
            }
        }

        /// <summary>
        /// Picks a left-side error by sync direction and drive type. The left side is the source
        /// only for LeftToRight; for RightToLeft and Bidirectional it is reported as the
        /// target. Any drive type other than Network, Removable or Fixed falls back to UNKNOWN_ERROR.
        /// sourceConnection and LeftSyncSource must not be null.
        /// </summary>
        public SyncJobError GetJobErrorMessageLeftSource(SyncSourceConnection sourceConnection, bool stopJobOnError = true)
        {
            // Example: LeftToRight with a left side on DriveType.Removable at Location E:\Photos
            // yields USB_NOT_FOUND_SOURCE with code "3", and the description is formatted with
            // that location.
            if (sourceConnection.SyncDirection == SyncDirection.LeftToRight)
            {
                switch (sourceConnection.LeftSyncSource.DriveType)
                {
                    case DriveType.Network:
                        // The Location is wrapped in a one-element array, which fills {0} of the
                        // description.
                        return GetJobErrorMessage(SyncJobErrorTypes.NETWORK_DRIVE_NOT_FOUND_SOURCE, new string[] { sourceConnection.LeftSyncSource.Location });
                    case DriveType.Removable:
                        return GetJobErrorMessage(SyncJobErrorTypes.USB_NOT_FOUND_SOURCE, new string[] { sourceConnection.LeftSyncSource.Location });
                    case DriveType.Fixed:
                        return GetJobErrorMessage(SyncJobErrorTypes.FOLDER_NOT_FOUND_SOURCE, new string[] { sourceConnection.LeftSyncSource.Location });
                    default:
                        return GetJobErrorMessage(SyncJobErrorTypes.UNKNOWN_ERROR, new string[] { }, stopJobOnError);
                }
            }

            // Example: RightToLeft with a left side on DriveType.Network yields
            // NETWORK_DRIVE_NOT_FOUND_TARGET with code "6".
            if (sourceConnection.SyncDirection == SyncDirection.RightToLeft)
            {
                switch (sourceConnection.LeftSyncSource.DriveType)
                {
                    case DriveType.Network:
                        return GetJobErrorMessage(SyncJobErrorTypes.NETWORK_DRIVE_NOT_FOUND_TARGET, new string[] { sourceConnection.LeftSyncSource.Location });
                    case DriveType.Removable:
                        return GetJobErrorMessage(SyncJobErrorTypes.USB_NOT_FOUND_TARGET, new string[] { sourceConnection.LeftSyncSource.Location });
                    case DriveType.Fixed:
                        return GetJobErrorMessage(SyncJobErrorTypes.FOLDER_NOT_FOUND_TARGET, new string[] { sourceConnection.LeftSyncSource.Location });
                    default:
                        return GetJobErrorMessage(SyncJobErrorTypes.UNKNOWN_ERROR, new string[] { }, stopJobOnError);
                }
            }

            // This block maps exactly like the RightToLeft block, so a bidirectional job reports a
            // missing left side with the target texts and codes 2, 4 or 6.
            if (sourceConnection.SyncDirection == SyncDirection.Bidirectional)
            {
                switch (sourceConnection.LeftSyncSource.DriveType)
                {
                    case DriveType.Network:
                        return GetJobErrorMessage(SyncJobErrorTypes.NETWORK_DRIVE_NOT_FOUND_TARGET, new string[] { sourceConnection.LeftSyncSource.Location });
                    case DriveType.Removable:
                        return GetJobErrorMessage(SyncJobErrorTypes.USB_NOT_FOUND_TARGET, new string[] { sourceConnection.LeftSyncSource.Location });
                    case DriveType.Fixed:
                        return GetJobErrorMessage(SyncJobErrorTypes.FOLDER_NOT_FOUND_TARGET, new string[] { sourceConnection.LeftSyncSource.Location });
                    default:
                        return GetJobErrorMessage(SyncJobErrorTypes.UNKNOWN_ERROR, new string[] { }, stopJobOnError);
                }
            }

            // Reached only when SyncDirection is none of the three values tested above. DriveType
            // is not read on this path, so a null LeftSyncSource does not fail here.
            return GetJobErrorMessage(SyncJobErrorTypes.UNKNOWN_ERROR, new string[] { }, stopJobOnError);
        }

        /// <summary>
        /// Mirrors the left-side method: the right side is the source only for RightToLeft and is
        /// treated as the target for LeftToRight and Bidirectional. RightSyncSource must not be
        /// null.
        /// </summary>
        public SyncJobError GetJobErrorMessageRightSource(SyncSourceConnection sourceConnection, bool stopJobOnError = true)
        {
            // Example: LeftToRight with a right side on DriveType.Fixed yields
            // FOLDER_NOT_FOUND_TARGET with code "2", formatted with the right side's Location.
            if (sourceConnection.SyncDirection == SyncDirection.LeftToRight)
            {
                switch (sourceConnection.RightSyncSource.DriveType)
                {
                    case DriveType.Network:
                        return GetJobErrorMessage(SyncJobErrorTypes.NETWORK_DRIVE_NOT_FOUND_TARGET, new string[] { sourceConnection.RightSyncSource.Location });
                    case DriveType.Removable:
                        return GetJobErrorMessage(SyncJobErrorTypes.USB_NOT_FOUND_TARGET, new string[] { sourceConnection.RightSyncSource.Location });
                    case DriveType.Fixed:
                        return GetJobErrorMessage(SyncJobErrorTypes.FOLDER_NOT_FOUND_TARGET, new string[] { sourceConnection.RightSyncSource.Location });
                    default:
                        return GetJobErrorMessage(SyncJobErrorTypes.UNKNOWN_ERROR, new string[] { }, stopJobOnError);
                }
            }

            // This is the only direction in which the right side is reported as the source. For
            // example, a Removable right side gives USB_NOT_FOUND_SOURCE with code "3".
            if (sourceConnection.SyncDirection == SyncDirection.RightToLeft)
            {
                switch (sourceConnection.RightSyncSource.DriveType)
                {
                    case DriveType.Network:
                        return GetJobErrorMessage(SyncJobErrorTypes.NETWORK_DRIVE_NOT_FOUND_SOURCE, new string[] { sourceConnection.RightSyncSource.Location });
                    case DriveType.Removable:
                        return GetJobErrorMessage(SyncJobErrorTypes.USB_NOT_FOUND_SOURCE, new string[] { sourceConnection.RightSyncSource.Location });
                    case DriveType.Fixed:
                        return GetJobErrorMessage(SyncJobErrorTypes.FOLDER_NOT_FOUND_SOURCE, new string[] { sourceConnection.RightSyncSource.Location });
                    default:
                        return GetJobErrorMessage(SyncJobErrorTypes.UNKNOWN_ERROR, new string[] { }, stopJobOnError);
                }
            }

            // Same mapping as the LeftToRight block above, so a bidirectional job reports both
            // sides with the target texts.
            if (sourceConnection.SyncDirection == SyncDirection.Bidirectional)
            {
                switch (sourceConnection.RightSyncSource.DriveType)
                {
                    case DriveType.Network:
                        return GetJobErrorMessage(SyncJobErrorTypes.NETWORK_DRIVE_NOT_FOUND_TARGET, new string[] { sourceConnection.RightSyncSource.Location });
                    case DriveType.Removable:
                        return GetJobErrorMessage(SyncJobErrorTypes.USB_NOT_FOUND_TARGET, new string[] { sourceConnection.RightSyncSource.Location });
                    case DriveType.Fixed:
                        return GetJobErrorMessage(SyncJobErrorTypes.FOLDER_NOT_FOUND_TARGET, new string[] { sourceConnection.RightSyncSource.Location });
                    default:
                        return GetJobErrorMessage(SyncJobErrorTypes.UNKNOWN_ERROR, new string[] { }, stopJobOnError);
                }
            }

            // Fallback for a SyncDirection outside the three tested values. RightSyncSource is not
            // touched on this path.
            return GetJobErrorMessage(SyncJobErrorTypes.UNKNOWN_ERROR, new string[] { }, stopJobOnError);
        }

        /// <summary>
        /// Maps an item-level error type straight to a resource string with no formatting. Unlike
        /// the job methods, it returns a bare string. UNSPECIFIED and any value without a case both
        /// give the Files.Unspecified text, and a missing key yields null.
        /// </summary>
        public string GetItemErrorMessage(TalnoRex.Enums.ErrorTypes type)
        {
            switch (type)
            {

                case TalnoRex.Enums.ErrorTypes.UNSPECIFIED:
                    return (string)Application.Current.Resources["SyncManager.SyncJobView.Errors.Files.Unspecified"];

                case TalnoRex.Enums.ErrorTypes.COPYING_FAILED:
                    return (string)Application.Current.Resources["SyncManager.SyncJobView.Errors.Files.CopyingFailed"];

                case TalnoRex.Enums.ErrorTypes.DIRECTORY_CREATION_FAILED:
                    return (string)Application.Current.Resources["SyncManager.SyncJobView.Errors.Files.DirectoryCreationFailed"];

                case TalnoRex.Enums.ErrorTypes.CANNOT_CREATE_FOLDER:
                    return (string)Application.Current.Resources["SyncManager.SyncJobView.Errors.Files.CannotCreateFolder"];

                case TalnoRex.Enums.ErrorTypes.RENAMING_ERROR:
                    return (string)Application.Current.Resources["SyncManager.SyncJobView.Errors.Files.RenamingError"];

                case TalnoRex.Enums.ErrorTypes.DELETION_FAILED:
                    return (string)Application.Current.Resources["SyncManager.SyncJobView.Errors.Files.DeletionFailed"];

                case TalnoRex.Enums.ErrorTypes.DIRECTORY_DELETION_FAILED:
                    return (string)Application.Current.Resources["SyncManager.SyncJobView.Errors.Files.DirectoryDeletionFailed"];

                case TalnoRex.Enums.ErrorTypes.ACCESS_DENIED:
                    return (string)Application.Current.Resources["SyncManager.SyncJobView.Errors.Files.AccessDenied"];

                case TalnoRex.Enums.ErrorTypes.BASEFOLDER_NOT_FOUND:
                    return (string)Application.Current.Resources["SyncManager.SyncJobView.Errors.Files.BasefolderNotFound"];

                case TalnoRex.Enums.ErrorTypes.TARGETFOLDER_NOT_FOUND:
                    return (string)Application.Current.Resources["SyncManager.SyncJobView.Errors.Files.TargetfolderNotFound"];

                default:
                    return (string)Application.Current.Resources["SyncManager.SyncJobView.Errors.Files.Unspecified"];
            }
        }

    }
}
