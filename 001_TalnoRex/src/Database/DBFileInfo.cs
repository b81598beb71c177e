/*
 * Describes one file for the sync database, either backed by a live ZlpFileInfo or rebuilt from
 * stored values, and tied to its folder through Path. With a live file, size, flags, times and
 * Hash are read from it on every access. Name prefers an explicitly set name, so a rename target
 * can be used before the file is renamed. Each public constructor sets fileInfo and Path before
 * computing DbId, because DbId hashes GetFullName.
 */
using TalnoRex.Helpers;
using System;
using ZetaLongPaths;
using ZetaLongPaths.Native;

namespace TalnoRex.Database;

public class DBFileInfo
{
    private ZlpFileInfo fileInfo;
    public DBDirectoryInfo Path;
    public string DbId { get; set; }
    public string PathId { get; set; }
    /// <summary>
    /// A set name wins over the live one, and only when none was given does the file's own name
    /// show through. This lets RenameTo change the full name and DbId while other values still come
    /// from the real file.
    /// </summary>
    public string Name { get => _Name == null && fileInfo is not null ? fileInfo.Name : _Name; private set => _Name = value; }
    public long Size { get => fileInfo is not null ? fileInfo.Length : _Size; private set => _Size = value; }
    public bool IsReadOnly { get => fileInfo is not null ? fileInfo.IsReadOnly : _IsReadOnly; private set => _IsReadOnly = value; }
    public bool IsHidden { get => fileInfo is not null ? fileInfo.Attributes.HasFlag(FileAttributes.Hidden) : _IsHidden; private set => _IsHidden = value; }
    public DateTime Created { get => fileInfo is not null ? fileInfo.CreationTime : _Created; private set => _Created = value; }
    public DateTime Changed { get => fileInfo is not null ? fileInfo.LastWriteTime : _Changed; private set => _Changed = value; }
    /// <summary>
    /// With a live file this calls HashHelper again on each read, passing the stored token, and
    /// nothing is cached. The stored value is used only without a live file.
    /// </summary>
    public string Hash { get => fileInfo is not null ? HashHelper.GetBlake2Hash(fileInfo, cancellationToken) : _Hash; private set => _Hash = value; }
    private System.Threading.CancellationToken? cancellationToken;
    private string _Name;
    private long _Size;
    private bool _IsReadOnly;
    private bool _IsHidden;
    private DateTime _Created;
    private DateTime _Changed;


    private string _Hash;


    /// <summary>
    /// Depricated Don't use it. Used only for sqlite convenience.
    /// </summary>
    /// <param name="dbId"></param>
    /// <param name="pathId"></param>
    /// <param name="name"></param>
    /// <param name="size"></param>
    /// <param name="isReadOnly"></param>
    /// <param name="isHidden"></param>
    /// <param name="created"></param>
    /// <param name="changed"></param>
    /// <param name="hash"></param>
    /// <param name="directoryInfo"></param>
    /// <param name="cancellationToken"></param>
    internal DBFileInfo(string dbId, string pathId, string name, long size, bool isReadOnly, bool isHidden, DateTime created, DateTime changed, string hash, DBDirectoryInfo directoryInfo = null, System.Threading.CancellationToken? cancellationToken = null)
    {
        // Path may be null here, and GetFullName, GetPath and ToString then fail because they call
        // Path.ToString.
        this.Path = directoryInfo;
        this.DbId = dbId;
        this.PathId = pathId;
        this.Name = name;
        this.Size = size;
        this.IsReadOnly = isReadOnly;
        this.IsHidden = isHidden;
        this.Created = created;
        this.Changed = changed;
        this.Hash = hash;
        this.cancellationToken = cancellationToken;
    }
    /// <summary>
    /// File info with the corresponding directory file. (we don't store directory infermation on files)
    /// </summary>
    /// <param name="baseDirectoryOfFile"></param>
    /// <param name="fileInfo"></param>
    public DBFileInfo(DBDirectoryInfo baseDirectoryOfFile, ZlpFileInfo fileInfo, string RenameTo = null, System.Threading.CancellationToken? cancellationToken = null)
    {
        this.fileInfo = fileInfo;
        this.Path = baseDirectoryOfFile;
        if (RenameTo != null)
        {
            this.Name = RenameTo;
        }
        else
        {
            this.Name = fileInfo.Name;

        }
        this.DbId = SyncDB.GetDatabaseFileOrPathId(this.GetFullName());
        // With a live file these backing values are shadowed by the getters above, and only Name
        // reads its backing field.
        this.Size = fileInfo.Length;
        this.IsReadOnly = fileInfo.IsReadOnly;
        this.IsHidden = fileInfo.Attributes.HasFlag(FileAttributes.Hidden);
        this.Created = fileInfo.CreationTime;
        this.Changed = fileInfo.LastWriteTime;
        this.cancellationToken = cancellationToken;
    }
    public DBFileInfo(string filepath, System.Threading.CancellationToken? cancellationToken = null)

    {
        this.fileInfo = new ZlpFileInfo(filepath);
        // The folder is built with both flags at their defaults, so this constructor also computes
        // the folder's object id and its full recursive tree hash, unlike the next constructor,
        // which takes an existing folder.
        this.Path = new DBDirectoryInfo(new ZlpDirectoryInfo(fileInfo.Directory));
        this.DbId = SyncDB.GetDatabaseFileOrPathId(this.GetFullName());
        this.cancellationToken = cancellationToken;
    }
    /// <summary>
    /// File info with the corresponding directory file. Works more efficiently than DBFileInfo(string filepath)
    /// (we don't store directory information on files)
    /// </summary>
    /// <param name="baseDirectoryOfFile"></param>
    /// <param name="fileInfo"></param>

    public DBFileInfo(ZlpFileInfo fileInfo, DBDirectoryInfo baseDirectoryOfFile, System.Threading.CancellationToken? cancellationToken = null)
    {
        this.fileInfo = fileInfo;
        this.Path = baseDirectoryOfFile;
        this.DbId = SyncDB.GetDatabaseFileOrPathId(this.GetFullName());
        this.cancellationToken = cancellationToken;
    }
    public string GetFullName()
    {
        // Path.ToString yields the folder's full path, so folder C:\data\docs and name a.txt give
        // C:\data\docs\a.txt, while a root C:\ gives C:\a.txt.
        if (!Path.ToString().EndsWith("\\"))
        {
            return Path.ToString() + "\\" + this.Name;
        }
        else
        {

            return Path.ToString() + this.Name;
        }
    }

    public string GetPath()
    {
        return Path.ToString();
    }

    public override string ToString()
    {
        return GetFullName();
    }
}
