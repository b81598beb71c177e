/*
 * Describes one folder for the sync database. It is either backed by a live long-path directory
 * object or rebuilt from stored values. Path, Name and Created read the live object when one is
 * present and backing fields otherwise. DbId is SyncDB.GetDatabaseFileOrPathId of the full path.
 * GetAllLocalFiles fills Files with DBFileInfo objects that point back here, and GetDirectoryHash
 * fingerprints the tree below a folder from file metadata and subfolder paths.
 */
using TalnoRex.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TalnoRex.Database;

public class DBDirectoryInfo
{
    /// <summary>
    /// For a live directory this is the parent's full name, so Path plus Name rebuilds the folder
    /// itself: for C:\data\docs, Path is C:\data and Name is docs.
    /// </summary>
    public string Path { get => directoryInfo is not null ? directoryInfo.Parent.FullName : _path; private set => _path = value; }
    private string _path;
    private ZetaLongPaths.ZlpDirectoryInfo directoryInfo;
    private string _Name;
    private DateTime _Created;
    public string DbId { get; set; }
    public string ObjectID { get; set; }
    public string Name { get => directoryInfo is not null ? directoryInfo.Name : _Name; private set => _Name = value; }
    public DateTime Created { get => directoryInfo is not null ? directoryInfo.CreationTime : _Created; private set => _Created = value; }
    public string Hash { get; set; }
    /// <summary>
    /// Null until GetAllLocalFiles runs, and then holds only the folder's direct files, not those
    /// of subfolders.
    /// </summary>
    public HashSet<DBFileInfo> Files;


    /// <summary>
    /// Depricated Don't use it. Used only for sqlite convenience.
    /// </summary>
    /// <param name="dbId"></param>
    /// <param name="objectID"></param>
    /// <param name="path"></param>
    /// <param name="name"></param>
    /// <param name="created"></param>
    /// <param name="hash"></param>
    internal DBDirectoryInfo(string dbId, string objectID, string path, string name, DateTime created, string hash)
    {
        this.DbId = dbId;
        if (string.IsNullOrWhiteSpace(dbId))
        {
            // With no stored id, one is derived from the full path of the folder (parent and name).
            this.DbId = SyncDB.GetDatabaseFileOrPathId(path.EndsWith("\\") ? path + name : path + "\\" + name);
        }
        this.ObjectID = objectID;
        this.Path = path;
        this.Name = name;
        this.Created = created;
        this.Hash = hash;
    }
    /// <summary>
    /// directory info contains hash and object id and its db id we need its in inside db for everything.
    /// </summary>
    /// <param name="directoryInfo"></param>
    /// <param name="calculateObjectId"></param>
    /// <param name="calculate_Hash"></param>
    public DBDirectoryInfo(ZetaLongPaths.ZlpDirectoryInfo directoryInfo, bool calculateObjectId = true, bool calculate_Hash = true)
    {
        // Setting directoryInfo first makes Path, Name and Created read live values. The id,
        // object id and hash are each computed once here, and object id and hash stay null when
        // their flag is false.
        this.directoryInfo = directoryInfo;
        this.DbId = SyncDB.GetDatabaseFileOrPathId(directoryInfo.FullName);
        if (calculateObjectId)
            this.ObjectID = ObjectIDHelper.GetFolderObjectID(directoryInfo.GetFullPath().ToString());
        if (calculate_Hash)
            this.Hash = GetDirectoryHash(directoryInfo);

    }
    public string GetFullName()
    {
        return ToString();
    }
    public override string ToString()
    {
        // A separator is added only when Path lacks one, so C:\data with docs gives C:\data\docs,
        // and a drive root C:\ gives C:\docs.
        if (!Path.EndsWith("\\"))
        {
            return Path.ToString() + "\\" + Name;
        }
        else
        {

            return Path.ToString() + Name;
        }
    }
    public void GetAllLocalFiles()
    {
        var FileFiles = new ZetaLongPaths.ZlpDirectoryInfo(GetFullName()).GetFiles();
        Hash = GetDirectoryHash(GetFullName());
        Files ??= new HashSet<DBFileInfo>();
        foreach (var fileInfo in FileFiles)
        {
            var dBFileInfo = new DBFileInfo(fileInfo, this);
            Files.Add(dBFileInfo);
        }

    }
    public static string GetDirectoryHash(ZetaLongPaths.ZlpDirectoryInfo directoryInfo)
    {
        string directoryPath = directoryInfo.FullName;
        if (!directoryPath.EndsWith(@"\"))
        {
            directoryPath = directoryPath + @"\";
        }
        return GetDirectoryHash(directoryPath);
    }
    public static string GetDirectoryHash(string directoryPath)
    {
        var directoryInfo = new ZetaLongPaths.ZlpDirectoryInfo(directoryPath);
        var sb = new System.Text.StringBuilder();
        // Recur walks depth first. At each level it appends one Blake2 hash per file from name,
        // times and size, then for each subfolder a SHA-256 of its full path before that
        // subfolder's contents. File contents are never read, and since subfolders enter by full
        // path, moving the tree changes the hash.
        Recur(ref sb, directoryInfo);
        // The concatenated string grows with every file and folder below and is reduced to one id
        // by the same function used for path ids.
        string hash = SyncDB.GetDatabaseFileOrPathId(sb.ToString());
        sb.Clear();

        static void Recur(ref StringBuilder sb, ZetaLongPaths.ZlpDirectoryInfo dir)
        {
            foreach (var fileInfo in dir.GetFiles())
            {
                // A file counts toward the hash through its name, its creation and last write
                // times and its size.
                string hash = HashHelper.GetBlake2Hash(fileInfo.Name + fileInfo.CreationTime.ToString() + fileInfo.LastWriteTime.ToString() + fileInfo.Length.ToString());
                sb.Append(hash);
            }
            foreach (var subDir in dir.GetDirectories())
            {
                var subDirInfo = new ZetaLongPaths.ZlpDirectoryInfo(subDir.FullName);
                string hash = HashHelper.SHA256ToHexStr(subDirInfo.FullName);
                sb.Append(hash);
                Recur(ref sb, subDirInfo);
            }
        }
        return hash;
    }
}
