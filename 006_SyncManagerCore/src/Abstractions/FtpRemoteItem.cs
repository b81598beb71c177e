/*
 * Plain data for one entry in a remote FTP listing: name, full path, folder flag, size and
 * optional modification time.
 */
namespace SyncManager.Core.Abstractions;

public class FtpRemoteItem
{
    public string Name { get; set; } = string.Empty;
    public string FullPath { get; set; } = string.Empty;
    public bool IsDirectory { get; set; }
    public long Size { get; set; }
    public DateTime? ModifiedTime { get; set; }
}
