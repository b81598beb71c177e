/*
 * Decides whether and how to tell the user a profile run finished. ShouldNotify gates on the
 * user's NotifyMode, LevelFor picks a severity, and Describe builds the title and message text
 * shown.
 */
using SyncManager.Core.Enums;
using SyncManager.Core.Models;

namespace SyncManager.Application;

public static class NotificationPolicy
{
    /// <summary>
    /// Any mode other than Never or Always notifies only when the run was not a plain Success, so
    /// SuccessWithWarnings and Cancelled still notify.
    /// </summary>
    public static bool ShouldNotify(NotifyMode mode, ExecutionStatus status) => mode switch
    {
        NotifyMode.Never => false,
        NotifyMode.Always => true,
        _ => status != ExecutionStatus.Success
    };

    public static NotificationLevel LevelFor(ExecutionStatus status) => status switch
    {
        ExecutionStatus.Success => NotificationLevel.Info,
        ExecutionStatus.Failed => NotificationLevel.Error,
        _ => NotificationLevel.Warning
    };

    /// <summary>Builds the title/message pair shown to the user for a finished run.</summary>
    public static (string Title, string Message) Describe(string profileName, ExecutionResult r)
    {
        var title = r.Status switch
        {
            ExecutionStatus.Success => $"{profileName}: concluído",
            ExecutionStatus.SuccessWithWarnings => $"{profileName}: concluído com avisos",
            ExecutionStatus.ConflictsUnresolved => $"{profileName}: há conflitos",
            ExecutionStatus.Cancelled => $"{profileName}: cancelado",
            _ => $"{profileName}: FALHOU"
        };

        // An explicit result message takes precedence; otherwise a summary of the result's counts
        // is composed.
        var message = r.Message ??
            $"Copiados {r.FilesCopied}, atualizados {r.FilesUpdated}, excluídos {r.FilesDeleted}, " +
            $"erros {r.Errors}, avisos {r.Warnings}, conflitos {r.Conflicts}.";

        return (title, message);
    }
}
