/*
 * Exceptions for duplicate FTP connection and task names; each message quotes the offending name.
 */
using SyncManager.Core.Models;

namespace SyncManager.Core.Abstractions;

public sealed class DuplicateFtpConnectionNameException : Exception
{
    public DuplicateFtpConnectionNameException(string name) : base($"Já existe uma conexão FTP chamada \"{name}\".")
    {
    }
}

public sealed class DuplicateFtpTaskNameException : Exception
{
    public DuplicateFtpTaskNameException(string name) : base($"Já existe uma tarefa FTP chamada \"{name}\".")
    {
    }
}
