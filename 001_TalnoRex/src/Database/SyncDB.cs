/*
 * Keeps a SQLite catalogue of a directory tree in three tables: Directories and Files, keyed by
 * string ids, and GeneralInfo, which holds key/value pairs. Each public operation opens its own
 * connection through Connect, which creates the schema when the database file does not exist yet.
 * Writes and most reads run inside one transaction, and a finally block closes and disposes the
 * connection, logging any error from that instead of rethrowing it. The *Intern methods take an
 * open connection and transaction, so the public wrappers and the recursive scan can batch many
 * statements into one commit. Dates are stored as text by GetDateTimeISO8601 and read back by
 * GetDateTimeFromTimeISO8601, so the two formats must stay in step.
 */
using TalnoRex.Enums;
using TalnoRex.Events;
using TalnoRex.Helpers;
using TalnoRex.Helpers.HardLink;
using CytaLin.Commons.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Threading;

namespace TalnoRex.Database
{
    /// <summary>
    /// An instance holds only the database path, the reparse-point setting and the logger; no
    /// connection stays open between calls, so each public method pays for its own open and close.
    /// </summary>
    public class SyncDB
    {
        /// <summary>
        /// Set once in the constructor and used twice: as a file path to test for existence in
        /// Connect, and as the Data Source of every connection string.
        /// </summary>
        private string _dbPath;
        /// <summary>
        /// When true, the scan skips files that HardlinkWrapper reports as hard links and does not
        /// descend into directories that JunctionPoint reports as junctions; when false, everything
        /// is walked.
        /// </summary>
        private bool _ignoreReparsePoints;
        /// <summary>
        /// May be null; every use goes through the null-conditional operator, so logging is
        /// optional and a missing logger never throws.
        /// </summary>
        private ICytaLin _log;
        /// <summary>
        /// Keys into the GeneralInfo table; they are static, so every instance shares the same
        /// names.
        /// </summary>
        internal static string GENERAL_INFO_VERSION_KEY = "DbVersion";
        static string GENERAL_INFO_LAST_CHANGED_KEY = "LastChanged";
        internal static string GENERAL_INFO_REVISION_KEY = "DbRevision";

        /// <summary>
        /// Static and internal, so every instance shares these values and the rest of the assembly
        /// can read them.
        /// </summary>
        internal static int CURRENT_DATABASE_VERSION = 1;
        internal static int CURRENT_DATABASE_REVISION = 1;

        /// <summary>
        /// The handler receives a scan status and the running count of processed files.
        /// </summary>
        public delegate void ScanStatusEvent(TalnoRexScanOperationEvent talnoRexScanEvent);
        /// <summary>
        /// Raised synchronously from internalRecurAndStore on the scanning thread, so a slow
        /// handler slows the scan down by the same amount.
        /// </summary>
        public event ScanStatusEvent ScanStatusOperation;

        /// <summary>
        /// Static, so it is shared by every instance: RecurAndStore resets it to zero and the scan
        /// adds one for each file row it writes, and two scans running at once on different
        /// instances would both change the same counter.
        /// </summary>
        private static long filesscanned = 0;
        /// <summary>
        /// Only checks the path; the database file is neither opened nor created here, but on the
        /// first call that goes through Connect.
        /// </summary>
        public SyncDB(string dBFilePath, bool ignoreReparsePoints, ICytaLin log)
        {
            _ignoreReparsePoints = ignoreReparsePoints;
            _log = log;
            // IsNullOrWhiteSpace alone already covers null and "", so any of null, "" or "   "
            // throws a plain Exception before any field that depends on the path is set.
            if (string.IsNullOrEmpty(dBFilePath) || string.IsNullOrWhiteSpace(dBFilePath))
            {
                throw new Exception("Db Path is set to a wrong value!");
            }
            _dbPath = dBFilePath;
        }

        /// <summary>
        /// Counts the rows in Files and Directories and decides from the two counts: no directories
        /// and no files gives true, no directories but some files throws, and any directory gives
        /// false whatever the file count. Example: 0 directories and 3 files throws; 2 directories
        /// and 0 files returns false.
        /// </summary>
        public bool IsEmpty()
        {
            SQLiteConnection conn = null;
            try
            {
                // Connect builds the schema when the file does not exist, so calling IsEmpty on a
                // fresh path leaves an empty database on disk and returns true.
                conn = Connect();
                SQLiteCommand command = conn.CreateCommand();
                command.CommandText = "SELECT count(id) from Files";
                // ExecuteScalar returns the count as a 64-bit value; it is parsed back through its
                // text into an int, so a count above int.MaxValue would make int.Parse throw an
                // OverflowException.
                string filescount = command.ExecuteScalar().ToString();
                int fc = int.Parse(filescount);
                command.CommandText = "SELECT count(id) from Directories";
                string directoryscount = command.ExecuteScalar().ToString();
                int dc = int.Parse(directoryscount);

                command.Dispose();
                // Files without any directory rows cannot be told apart from damage, so that case
                // throws; the caller gets an exception instead of true or false.
                if (dc <= 0)
                {
                    if (fc > 0)
                    {
                        throw new Exception("There are files in the database, but no directories, the db seems to be corrupted!");
                    }
                    else
                    {
                        return true;
                    }
                }
                else if(dc > 0 && fc > 0)
                {
                    return false;
                }
                else if(dc > 0 && fc <= 0)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Rethrows the same exception object, but throw ex sets the stack trace to this
                // point; the finally block still runs and closes the connection.
                throw ex;
            }
            finally
            {
                // If Connect threw, conn is still null, so Close and Dispose raise
                // NullReferenceException; each is caught and logged here, and the exception that
                // is already on its way out is the one the caller sees.
                try
                {
                    conn.Close();
                }
                catch (Exception exCloseConn)
                {
                    _log?.Error(exCloseConn);
                }
                try
                {
                    conn.Dispose();
                }
                catch (Exception exDisposeCommand)
                {
                    _log?.Error(exDisposeCommand);
                }
            }

            return true;
        }

        /// <summary>
        /// The file is tested before Open because opening a SQLite connection creates a missing
        /// file, after which a new database could no longer be told from an existing one. Any
        /// failure, schema creation included, comes back as "Could not connect to Database" with
        /// the cause as the inner exception.
        /// </summary>
        private SQLiteConnection Connect()
        {
            SQLiteConnection conn = null;
            try
            {
                bool needscreate = false;
                FileInfo fi = new FileInfo(_dbPath);
                // Must stay before conn.Open(); after Open the file always exists and needscreate
                // would never become true.
                if (fi.Exists == false)
                {
                    needscreate = true;
                }
                // In a System.Data.SQLite connection string, Version=3 selects the SQLite 3 file
                // format; the path is pasted in as is, so a path containing a semicolon would
                // split the string.
                conn = new SQLiteConnection("Data Source=" + _dbPath + ";Version=3;");
                conn.Open();
                if (needscreate)
                {
                    // CreateDBTables closes and disposes the connection it is given, so a second
                    // connection is opened below and that one is returned to the caller.
                    CreateDBTables(conn);
                    conn = new SQLiteConnection("Data Source=" + _dbPath + ";Version=3;");
                    conn.Open();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not connect to Database", ex);
            }

            return conn;
        }

        /// <summary>
        /// Runs the whole schema as one script inside its own BEGIN TRANSACTION and COMMIT. Because
        /// of IF NOT EXISTS, running it again on an existing database changes nothing. It always
        /// closes and disposes the connection it gets and silently swallows any error from that, so
        /// the caller must not use the connection afterwards.
        /// </summary>
        private void CreateDBTables(SQLiteConnection conn)
        {
            try
            {
                // Directories is keyed by id alone, and Files by the pair (id, pathid), where
                // pathid holds the id of the file's directory row. Dates are TEXT in the form
                // GetDateTimeISO8601 writes, and readonly and hidden are stored as 0 or 1
                // integers. GeneralInfo is a plain two-column table of key and value text.
                string createtables = @"
            BEGIN TRANSACTION;
            CREATE TABLE IF NOT EXISTS 'GeneralInfo' (
	            'key'	TEXT,
	            'value'	TEXT
            );
            CREATE TABLE IF NOT EXISTS 'Directories' (
	            'id'	TEXT NOT NULL,
	            'objectid'	TEXT,
	            'path'	TEXT,
	            'name'	TEXT,
	            'created'	TEXT,
	            'sha1hash'	TEXT,
	            PRIMARY KEY('id')
            );
            CREATE TABLE IF NOT EXISTS 'Files' (
	            'id'	TEXT NOT NULL,
	            'pathid'	TEXT NOT NULL,
	            'name'	TEXT,
	            'size'	INTEGER,
	            'readonly'	INTEGER,
	            'hidden'	INTEGER,
	            'created'	TEXT,
	            'changed'	TEXT,
	            'sha1hash'	TEXT,
	            PRIMARY KEY('id','pathid')
            );
            CREATE INDEX IF NOT EXISTS 'DirIndex' ON 'Directories' (
	            'id'	ASC
            );
            CREATE INDEX IF NOT EXISTS 'FileIndex' ON 'Files' (
	            'id'	ASC,
                'pathid' ASC
            );
            COMMIT;
            ";

                SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = createtables;
                // ExecuteNonQuery runs every statement of the script in order, from BEGIN to
                // COMMIT, in a single call.
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception)
                {
                }
                try
                {
                    conn.Dispose();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Removes every row from Directories and from Files but keeps GeneralInfo and the schema.
        /// No transaction is opened, so each DELETE commits on its own, and a failure in the second
        /// one leaves the directories already deleted.
        /// </summary>
        public void ClearDatabase()
        {
            SQLiteConnection conn = null;
            try
            {
                conn = Connect();
                // Connect either returns an open connection or throws, so this test only guards
                // against a null return.
                if (conn != null)
                {
                    SQLiteCommand cmd = conn.CreateCommand();
                    cmd.CommandText = @"DELETE FROM Directories";
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();

                    cmd = conn.CreateCommand();
                    cmd.CommandText = @"DELETE FROM Files";
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception er)
            {
                throw er;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception exCloseConn)
                {
                    _log?.Error(exCloseConn);
                }
                try
                {
                    conn.Dispose();
                }
                catch (Exception exDisposeCommand)
                {
                    _log?.Error(exDisposeCommand);
                }
            }
        }


        /// <summary>
        /// Walks the tree depth first in memory only and never touches the database. It adds each
        /// directory before its files and prints every directory it visits to the console. The two
        /// sets are filled in place; ref only lets the method replace them, which it never does. It
        /// uses the two-argument DBDirectoryInfo constructor, whereas the scan in
        /// internalRecurAndStore passes the object-id and hash options.
        /// </summary>
        public static void Recur(ZetaLongPaths.ZlpDirectoryInfo dinfo, ref HashSet<DBFileInfo> fileInfos, ref HashSet<DBDirectoryInfo> dirInfos, bool ignoreReparsePoints)
        {
            Console.WriteLine("Scanning directory:" + dinfo.FullName);
            ZetaLongPaths.ZlpFileInfo[] fis = dinfo.GetFiles();
            DBDirectoryInfo parentD = new DBDirectoryInfo(dinfo);
            dirInfos.Add(parentD);
            foreach (ZetaLongPaths.ZlpFileInfo fi in fis)
            {
                // The condition reduces to "not ignoring, or not a hard link"; when ignoring is
                // off, the || short-circuits and IsHardlink is never called at all.
                if ((ignoreReparsePoints == true && HardlinkWrapper.IsHardlink(fi) == false) || ignoreReparsePoints == false)
                {
                    ZetaLongPaths.ZlpFileInfo hashableFileInfo = new ZetaLongPaths.ZlpFileInfo(fi.FullName);

                    DBFileInfo fi2 = new DBFileInfo(fi, parentD);
                    fileInfos.Add(fi2);
                }
            }

            // Lists the subdirectories once to test the count, and the foreach lists them a second
            // time.
            if (dinfo.GetDirectories().Length > 0)
            {
                foreach (ZetaLongPaths.ZlpDirectoryInfo di in dinfo.GetDirectories())
                {
                    // The same filter as for files, applied to junction points: a skipped junction
                    // is neither added nor walked into.
                    if ((ignoreReparsePoints == true && JunctionPoint.IsJunctionPoint(di) == false) || ignoreReparsePoints == false)
                    {
                        Recur(di, ref fileInfos, ref dirInfos, ignoreReparsePoints);
                    }
                }
            }
        }

        /// <summary>
        /// Resets the shared file counter, opens one connection and one transaction, and passes
        /// both by ref to internalRecurAndStore, which may commit and replace the transaction
        /// partway through. Returns true after the last commit; any error other than cancellation
        /// is printed to the console and gives false, while cancellation is rethrown. In both
        /// failure cases the open transaction is not committed and is rolled back when the
        /// connection closes, but batches committed earlier in the scan stay in the database.
        /// </summary>
        public bool RecurAndStore(ZetaLongPaths.ZlpDirectoryInfo dinfo, CancellationToken cancellationToken, bool calculate_DirectoryHashes = true, bool calculate_Objectids = true)
        {
            filesscanned = 0;
            SQLiteConnection conn = null;
            try
            {
                // A single counter for the whole recursion, passed by ref so that every level adds
                // to the same value.
                long recurCount = 0;
                conn = Connect();
                SQLiteTransaction transaction = conn.BeginTransaction();

                internalRecurAndStore(dinfo, ref conn, ref transaction, ref recurCount, cancellationToken,
                    calculate_DirectoryHashes, calculate_Objectids);

                transaction.Commit();
                transaction.Dispose();
            }
            catch (OperationCanceledException)
            {
                // A bare throw keeps the original stack trace, so a caller sees where the token
                // fired; this catch sits before the general one so that cancellation is not turned
                // into false.
                throw;
            }
            catch (Exception ex)
            {
                // The error goes to the console, not to _log, so a failed scan leaves no entry in
                // the logger.
                Console.WriteLine(ex.ToString());
                return false;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception exCloseConn)
                {
                    _log?.Error(exCloseConn);
                }
                try
                {
                    conn.Dispose();
                }
                catch (Exception exDisposeCommand)
                {
                    _log?.Error(exDisposeCommand);
                }
            }

            return true;
        }
        /// <summary>
        /// Handles one directory and then recurses into its subdirectories. It writes the directory
        /// row, then one row for each file that passes the reparse filter and can be opened for
        /// reading. Every file that passes the filter raises a progress event, whether or not it
        /// was readable. After the files, it may commit the batch, and then it descends into each
        /// subdirectory that passes the junction filter.
        /// </summary>
        private void internalRecurAndStore(ZetaLongPaths.ZlpDirectoryInfo dinfo, ref SQLiteConnection conn, ref SQLiteTransaction transaction, ref long recurCount, CancellationToken cancellationToken,
            bool calculate_DirectoryHashes = true, bool calculate_Objectids = true)
        {
            // Checked at the start of each directory, before each file and before each
            // subdirectory, so cancellation takes effect within one file's work.
            cancellationToken.ThrowIfCancellationRequested();

            ZetaLongPaths.ZlpFileInfo[] fis = dinfo.GetFiles();
            // The directory row is written before its files because each file row takes
            // parentD.DbId as its pathid.
            DBDirectoryInfo parentD = new DBDirectoryInfo(dinfo, calculate_Objectids, calculate_DirectoryHashes);

            AddDirectoryInfoIntern(parentD, ref conn, ref transaction);

            foreach (ZetaLongPaths.ZlpFileInfo fi in fis)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Same filter as in Recur, but driven by the instance setting instead of a
                // parameter.
                if ((_ignoreReparsePoints == true && HardlinkWrapper.IsHardlink(fi) == false) || _ignoreReparsePoints == false)
                {
                    // Files that cannot be opened for reading get no row and no log entry; they
                    // still count toward recurCount below.
                    if (ZetaStreamHelper.HasFileAccess(new ZetaLongPaths.ZlpFileInfo(fi), FileAccess.Read) == FileAccessCodes.ACCESSABLE)
                    {
                        DBFileInfo fi2 = new DBFileInfo(fi, parentD);
                        AddFileInfoIntern(fi2, ref conn, ref transaction);
                        filesscanned++;
                    }
                    // recurCount counts processed files, while filesscanned counts stored rows, so
                    // the two differ by the number of unreadable files.
                    recurCount++;

                    // The handler runs synchronously inside the scan, inside the open transaction.
                    ScanStatusOperation?.Invoke(new TalnoRexScanOperationEvent(SyncStatus.DBSCANONGOING, recurCount));
                }
            }
            // Checked once per directory, after its files. When the count is a multiple of 10000,
            // the batch is committed and a new transaction begins, which reaches the caller
            // through ref. Otherwise the count is raised by one, so directories also move it
            // along. Example: starting at 0, a directory with 3 files leaves 3, which is not a
            // multiple, so the count becomes 4. A first directory with no files leaves 0, which is
            // a multiple, so it commits at once.
            if (recurCount % 10000 == 0)
            {
                transaction.Commit();
                transaction.Dispose();
                transaction = conn.BeginTransaction();
            }
            else
            {
                recurCount++;
            }


            // Subdirectories are listed only after the current directory and its files are stored;
            // the recursion goes as deep as the tree.
            ZetaLongPaths.ZlpDirectoryInfo[] dirs = dinfo.GetDirectories();
            if (dirs.Length > 0)
            {
                foreach (ZetaLongPaths.ZlpDirectoryInfo di in dirs)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if ((_ignoreReparsePoints == true && JunctionPoint.IsJunctionPoint(di) == false) || _ignoreReparsePoints == false)
                    {
                        // The same connection, transaction, counter and token go down every level,
                        // so the whole walk shares one connection.
                        internalRecurAndStore(di, ref conn, ref transaction, ref recurCount, cancellationToken,
                            calculate_DirectoryHashes, calculate_Objectids);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes one directory, its subtree and their files in one transaction; any error is
        /// logged and gives false, and the uncommitted work is rolled back when the connection
        /// closes.
        /// </summary>
        public bool DeleteDirectory(DBDirectoryInfo directoryInfo)
        {
            SQLiteConnection conn = null;

            try
            {
                conn = Connect();
                SQLiteTransaction transaction = conn.BeginTransaction();

                DeleteDirectoryIntern(directoryInfo, conn, transaction);

                transaction.Commit();
                transaction.Dispose();
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                return false;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception exCloseConn)
                {
                    _log?.Error(exCloseConn);
                }
                try
                {
                    conn.Dispose();
                }
                catch (Exception exDisposeCommand)
                {
                    _log?.Error(exDisposeCommand);
                }
            }

            return true;
        }
        /// <summary>
        /// Wraps the id in a placeholder DBDirectoryInfo whose path, name and hash are empty; the
        /// id itself is always deleted, but which subtree the LIKE prefix in DeleteDirectoryIntern
        /// also matches depends on what GetFullName returns for that placeholder.
        /// </summary>
        public bool DeleteDirectory(string directoryId)
        {
            SQLiteConnection conn = null;

            try
            {
                conn = Connect();
                SQLiteTransaction transaction = conn.BeginTransaction();

                DeleteDirectoryIntern(new DBDirectoryInfo(directoryId, "", "", "", DateTime.Now, ""), conn, transaction);

                transaction.Commit();
                transaction.Dispose();
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                return false;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception exCloseConn)
                {
                    _log?.Error(exCloseConn);
                }
                try
                {
                    conn.Dispose();
                }
                catch (Exception exDisposeCommand)
                {
                    _log?.Error(exDisposeCommand);
                }
            }

            return true;
        }
        /// <summary>
        /// Collects the ids to delete first, then deletes them. The set holds the directory's own
        /// DbId plus the id of every Directories row whose path starts with its full name. For each
        /// id it deletes that id's file rows and then its directory row, all inside the caller's
        /// transaction. The reader is closed before any delete runs.
        /// </summary>
        public void DeleteDirectoryIntern(DBDirectoryInfo directoryInfo, SQLiteConnection conn, SQLiteTransaction transaction)
        {
            SQLiteCommand readcmd = conn.CreateCommand();
            SQLiteCommand subdeletecmd = conn.CreateCommand();
            SQLiteCommand mainDeletecmd = conn.CreateCommand();
            readcmd.Transaction = transaction;
            readcmd.CommandText = "select id from Directories where path LIKE ?";
            // The ? placeholders are filled in the order the parameters are added; the @ names are
            // labels only. In SQLite, LIKE ignores ASCII case, and any % or _ inside the
            // directory's full name also acts as a wildcard.
            readcmd.Parameters.AddWithValue("@path", directoryInfo.GetFullName() + "%");

            SQLiteDataReader sqlite_datareader = readcmd.ExecuteReader();
            HashSet<string> subDirectoryIds = new HashSet<string>();
            // The own id is added directly so the directory and its files are removed even when
            // the LIKE matches no row; if the query returns it too, the HashSet keeps just one
            // copy.
            subDirectoryIds.Add(directoryInfo.DbId);

            while (sqlite_datareader.Read())
            {
                subDirectoryIds.Add(sqlite_datareader.GetString(0));
            }
            sqlite_datareader.Close();
            readcmd.Dispose();

            subdeletecmd.Transaction = transaction;
            subdeletecmd.CommandText = "delete from Files where pathid=?";

            mainDeletecmd.Transaction = transaction;
            mainDeletecmd.CommandText = "delete from Directories where id=?";

            // File rows for an id go before that id's directory row, in the same transaction, so a
            // failure on any id rolls back every delete.
            foreach (string subDId in subDirectoryIds)
            {
                // Each command is reused, so its parameters are cleared on every pass to bind
                // exactly one value per execution.
                subdeletecmd.Parameters.Clear();
                subdeletecmd.Parameters.AddWithValue("@pathid", subDId);
                subdeletecmd.ExecuteNonQuery();

                mainDeletecmd.Parameters.Clear();
                mainDeletecmd.Parameters.AddWithValue("@id", subDId);
                mainDeletecmd.ExecuteNonQuery();
            }
            subdeletecmd.Dispose();
            mainDeletecmd.Dispose();
        }

        /// <summary>
        /// Every directory goes into one shared transaction, so an error on any of them rolls back
        /// all the deletes and returns false.
        /// </summary>
        public bool DeleteDirectories(HashSet<DBDirectoryInfo> directoryInfos)
        {
            SQLiteConnection conn = null;
            try
            {
                conn = Connect();
                SQLiteTransaction transaction = conn.BeginTransaction();
                foreach (DBDirectoryInfo fi in directoryInfos)
                {
                    DeleteDirectoryIntern(fi, conn, transaction);
                }
                transaction.Commit();
                transaction.Dispose();
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                return false;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception exCloseConn)
                {
                    _log?.Error(exCloseConn);
                }
                try
                {
                    conn.Dispose();
                }
                catch (Exception exDisposeCommand)
                {
                    _log?.Error(exDisposeCommand);
                }
            }

            return true;
        }



        /// <summary>
        /// Deletes by DbId only; since Files is keyed by (id, pathid), this removes every row with
        /// that id, under any directory.
        /// </summary>
        public void DeleteFileIntern(DBFileInfo fileInfo, SQLiteConnection conn, SQLiteTransaction transaction)
        {
            DeleteFileIntern(fileInfo.DbId, conn, transaction);
        }
        /// <summary>
        /// Deletes the file with this name under this directory id; names are compared exactly.
        /// </summary>
        public void DeleteFileIntern(string pathid, string name, SQLiteConnection conn, SQLiteTransaction transaction)
        {
            SQLiteCommand command = conn.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = @"DELETE FROM Files where pathid=? and name=?";
            command.Parameters.AddWithValue("@pathid", pathid);
            command.Parameters.AddWithValue("@name", name);
            command.ExecuteNonQuery();
            command.Dispose();
        }
        /// <summary>
        /// Removes every file row with this id; no row matching is not an error.
        /// </summary>
        public void DeleteFileIntern(string databaseFileId, SQLiteConnection conn, SQLiteTransaction transaction)
        {
            SQLiteCommand command = conn.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = @"DELETE FROM Files where id=?";
            command.Parameters.AddWithValue("@id", databaseFileId);
            command.ExecuteNonQuery();
            command.Dispose();
        }

        /// <summary>
        /// Each DeleteFile overload opens its own connection and transaction around one
        /// DeleteFileIntern call, logs any error and returns false, or returns true after the
        /// commit.
        /// </summary>
        public bool DeleteFile(string databaseFileId)
        {
            SQLiteConnection conn = null;

            try
            {
                conn = Connect();
                SQLiteTransaction transaction = conn.BeginTransaction();

                DeleteFileIntern(databaseFileId, conn, transaction);

                transaction.Commit();
                transaction.Dispose();
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                return false;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception exCloseConn)
                {
                    _log?.Error(exCloseConn);
                }
                try
                {
                    conn.Dispose();
                }
                catch (Exception exDisposeCommand)
                {
                    _log?.Error(exDisposeCommand);
                }
            }

            return true;
        }
        /// <summary>
        /// Delegates to the DBFileInfo overload of DeleteFileIntern, which deletes by DbId alone.
        /// </summary>
        public bool DeleteFile(DBFileInfo fileInfo)
        {
            SQLiteConnection conn = null;

            try
            {
                conn = Connect();
                SQLiteTransaction transaction = conn.BeginTransaction();

                DeleteFileIntern(fileInfo, conn, transaction);

                transaction.Commit();
                transaction.Dispose();
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                return false;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception exCloseConn)
                {
                    _log?.Error(exCloseConn);
                }
                try
                {
                    conn.Dispose();
                }
                catch (Exception exDisposeCommand)
                {
                    _log?.Error(exDisposeCommand);
                }
            }

            return true;
        }
        /// <summary>
        /// Matches on directory id and file name instead of file id.
        /// </summary>
        public bool DeleteFile(string pathid, string name)
        {
            SQLiteConnection conn = null;

            try
            {
                conn = Connect();
                SQLiteTransaction transaction = conn.BeginTransaction();

                DeleteFileIntern(pathid, name, conn, transaction);

                transaction.Commit();
                transaction.Dispose();
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                return false;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception exCloseConn)
                {
                    _log?.Error(exCloseConn);
                }
                try
                {
                    conn.Dispose();
                }
                catch (Exception exDisposeCommand)
                {
                    _log?.Error(exDisposeCommand);
                }
            }

            return true;
        }
        /// <summary>
        /// All deletes share one transaction; one failure rolls back the whole batch and returns
        /// false.
        /// </summary>
        public bool DeleteFiles(HashSet<DBFileInfo> fileInfos)
        {
            SQLiteConnection conn = null;

            try
            {
                conn = Connect();
                SQLiteTransaction transaction = conn.BeginTransaction();
                foreach (DBFileInfo fi in fileInfos)
                {
                    DeleteFileIntern(fi, conn, transaction);
                }
                transaction.Commit();
                transaction.Dispose();
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                return false;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception exCloseConn)
                {
                    _log?.Error(exCloseConn);
                }
                try
                {
                    conn.Dispose();
                }
                catch (Exception exDisposeCommand)
                {
                    _log?.Error(exDisposeCommand);
                }
            }

            return true;
        }

        /// <summary>
        /// Two updates in one transaction. The first renames the row whose path is the old parent
        /// and whose name is the old name. The second runs SQL replace over the path of every
        /// Directories row, so each occurrence of the old path becomes the new one. Example: old
        /// "D:\x" and new "D:\y" turn path "D:\x\sub" into "D:\y\sub". Files keep their pathid and
        /// so stay attached; errors are logged and rethrown.
        /// </summary>
        public void RenameDirectory(ZetaLongPaths.ZlpDirectoryInfo baseDirectory, ZetaLongPaths.ZlpDirectoryInfo targetDirectory)
        {
            SQLiteConnection conn = null;

            try
            {
                conn = Connect();
                SQLiteTransaction transaction = conn.BeginTransaction();

                SQLiteCommand cmd = conn.CreateCommand();
                cmd.Transaction = transaction;
                cmd.CommandText = "UPDATE Directories SET name=? where path=? and name=?";
                // Three values bind to the three ? placeholders in order: the new name, the parent
                // path and the old name; the labels @name and @name2 only need to differ.
                cmd.Parameters.AddWithValue("@name", targetDirectory.Name);
                cmd.Parameters.AddWithValue("@path", baseDirectory.Parent.ToString());
                cmd.Parameters.AddWithValue("@name2", baseDirectory.Name);

                cmd.ExecuteNonQuery();

                // The command is reused, so the old parameters are cleared before the two replace
                // arguments are bound.
                cmd.Parameters.Clear();
                cmd.CommandText = "UPDATE Directories set path = replace(path, ?, ?)";
                cmd.Parameters.AddWithValue("@oldpath", baseDirectory.OriginalPath);
                cmd.Parameters.AddWithValue("@newpath", targetDirectory.OriginalPath);

                cmd.ExecuteNonQuery();

                transaction.Commit();
                transaction.Dispose();

                cmd.Dispose();
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                throw;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception exCloseConn)
                {
                    _log?.Error(exCloseConn);
                }
                try
                {
                    conn.Dispose();
                }
                catch (Exception exDisposeCommand)
                {
                    _log?.Error(exDisposeCommand);
                }
            }
        }

        /// <summary>
        /// Returns null when neither hash nor objectid is given. When both are given, only the hash
        /// is used. Rows must also have exactly this path, meaning the same parent, and the result
        /// is an empty set when nothing matches. The read runs in a transaction that is committed
        /// before the reader is closed.
        /// </summary>
        public HashSet<DBDirectoryInfo> GetDirectoriesWithSameHashOrObjectId(string path, string hash = null, string objectid = null)
        {
            if (hash == null && objectid == null)
            {
                return null;
            }
            SQLiteConnection conn = null;

            HashSet<DBDirectoryInfo> foundDirs = new HashSet<DBDirectoryInfo>();

            try
            {
                conn = Connect();
                SQLiteTransaction transaction = conn.BeginTransaction();

                SQLiteCommand cmd = conn.CreateCommand();
                cmd.Transaction = transaction;
                // The hash branch wins when both values are set; the objectid is then ignored
                // entirely.
                if (hash != null)
                {
                    cmd.CommandText = "SELECT id,objectid,path,name,created,sha1hash FROM Directories where sha1hash=? and path=?";
                    cmd.Parameters.AddWithValue("@sha1hash", hash);
                    cmd.Parameters.AddWithValue("@path", path);
                }
                else if (objectid != null)
                {
                    cmd.CommandText = "SELECT id,objectid,path,name,created,sha1hash FROM Directories where objectid=? and path=?";
                    cmd.Parameters.AddWithValue("@objectid", objectid);
                    cmd.Parameters.AddWithValue("@path", path);
                }

                SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();

                while (sqlite_datareader.Read())
                {
                    foundDirs.Add(ParseDirectoryInfo(sqlite_datareader));
                }

                transaction.Commit();
                sqlite_datareader.Close();

                transaction.Dispose();

                cmd.Dispose();
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                throw;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception exCloseConn)
                {
                    _log?.Error(exCloseConn);
                }
                try
                {
                    conn.Dispose();
                }
                catch (Exception exDisposeCommand)
                {
                    _log?.Error(exDisposeCommand);
                }
            }

            return foundDirs;
        }

        /// <summary>
        /// Reads every matching row and only counts them, so the result is true when at least one
        /// file with this name sits under this directory id.
        /// </summary>
        public bool ContainsFile(string pathid, string name)
        {
            SQLiteConnection conn = null;

            HashSet<DBDirectoryInfo> foundDirs = new HashSet<DBDirectoryInfo>();

            int founditems = 0;
            try
            {
                conn = Connect();
                SQLiteTransaction transaction = conn.BeginTransaction();

                SQLiteCommand cmd = conn.CreateCommand();
                cmd.Transaction = transaction;
                cmd.CommandText = "SELECT id FROM Files where pathid =? and name=?";
                cmd.Parameters.Add(cmd.Parameters.AddWithValue("@pathid", pathid));
                cmd.Parameters.Add(cmd.Parameters.AddWithValue("@name", name));
                SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();
                while (sqlite_datareader.Read())
                {
                    founditems++;
                }

                transaction.Commit();
                sqlite_datareader.Close();

                transaction.Dispose();

                cmd.Dispose();
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                throw;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception exCloseConn)
                {
                    _log?.Error(exCloseConn);
                }
                try
                {
                    conn.Dispose();
                }
                catch (Exception exDisposeCommand)
                {
                    _log?.Error(exDisposeCommand);
                }
            }

            return founditems > 0;
        }

        /// <summary>
        /// Splits the path the way directory rows are stored: the parent's OriginalPath goes into
        /// path and the last segment into name. Returns true when at least one such row exists.
        /// </summary>
        public bool ContainsDirectory(string path)
        {
            ZetaLongPaths.ZlpDirectoryInfo searchDirInfo = new ZetaLongPaths.ZlpDirectoryInfo(path);

            SQLiteConnection conn = null;

            HashSet<DBDirectoryInfo> foundDirs = new HashSet<DBDirectoryInfo>();

            int founditems = 0;
            try
            {
                conn = Connect();
                SQLiteTransaction transaction = conn.BeginTransaction();

                SQLiteCommand cmd = conn.CreateCommand();
                cmd.Transaction = transaction;
                cmd.CommandText = "SELECT id FROM Directories where path =? and name=?";
                cmd.Parameters.Add(cmd.Parameters.AddWithValue("@path", searchDirInfo.Parent.OriginalPath));
                cmd.Parameters.Add(cmd.Parameters.AddWithValue("@name", searchDirInfo.Name));
                SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();
                while (sqlite_datareader.Read())
                {
                    founditems++;
                }

                transaction.Commit();
                sqlite_datareader.Close();

                transaction.Dispose();

                cmd.Dispose();
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                throw;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception exCloseConn)
                {
                    _log?.Error(exCloseConn);
                }
                try
                {
                    conn.Dispose();
                }
                catch (Exception exDisposeCommand)
                {
                    _log?.Error(exDisposeCommand);
                }
            }

            return founditems > 0;
        }


        /// <summary>
        /// Loads every directory and then, for each one, its files through GetFilesIntern, all in
        /// one transaction. Each file also looks up its directory by id, so the number of queries
        /// grows with the number of directories plus the number of files.
        /// </summary>
        public HashSet<DBDirectoryInfo> GetDirectories()
        {
            SQLiteConnection conn = null;

            HashSet<DBDirectoryInfo> foundinfos = new HashSet<DBDirectoryInfo>();

            try
            {
                conn = Connect();
                SQLiteTransaction transaction = conn.BeginTransaction();

                SQLiteCommand cmd = conn.CreateCommand();
                cmd.Transaction = transaction;
                cmd.CommandText = "SELECT id,objectid,path,name,created,sha1hash FROM Directories";

                SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();

                while (sqlite_datareader.Read())
                {
                    foundinfos.Add(ParseDirectoryInfo(sqlite_datareader));
                }

                foreach (DBDirectoryInfo di in foundinfos)
                {
                    di.Files = GetFilesIntern(di.DbId, conn, transaction);
                }

                transaction.Commit();
                sqlite_datareader.Close();

                transaction.Dispose();

                cmd.Dispose();
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                throw;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception exCloseConn)
                {
                    _log?.Error(exCloseConn);
                }
                try
                {
                    conn.Dispose();
                }
                catch (Exception exDisposeCommand)
                {
                    _log?.Error(exDisposeCommand);
                }
            }

            return foundinfos;
        }

        /// <summary>
        /// Reads all file rows first and closes the reader, then resolves each file's Path with a
        /// lookup by id in the same transaction; Path stays null when no directory row has that id.
        /// </summary>
        public HashSet<DBFileInfo> GetAllFiles()
        {
            HashSet<DBFileInfo> foundinfos = new HashSet<DBFileInfo>();
            SQLiteConnection conn = null;

            try
            {
                conn = Connect();
                SQLiteTransaction transaction = conn.BeginTransaction();

                SQLiteCommand cmd = conn.CreateCommand();
                cmd.Transaction = transaction;
                cmd.CommandText = "select id,pathid,name,size,readonly,hidden,created,changed,sha1hash from Files;";

                SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();

                while (sqlite_datareader.Read())
                {
                    DBFileInfo fi = ParseFileInfo(sqlite_datareader);
                    foundinfos.Add(fi);
                }
                sqlite_datareader.Close();

                foreach (DBFileInfo di in foundinfos)
                {
                    // GetDirectoryIntern takes ref parameters, so the locals are passed by ref; it
                    // never replaces them.
                    di.Path = GetDirectoryIntern(di.PathId, ref conn, ref transaction);
                }

                transaction.Commit();

                transaction.Dispose();

                cmd.Dispose();
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                throw;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception exCloseConn)
                {
                    _log?.Error(exCloseConn);
                }
                try
                {
                    conn.Dispose();
                }
                catch (Exception exDisposeCommand)
                {
                    _log?.Error(exDisposeCommand);
                }
            }

            return foundinfos;
        }

        /// <summary>
        /// Returns the files stored under one directory id, each with its Path filled in; an
        /// unknown id gives an empty set, and errors are logged and rethrown.
        /// </summary>
        public HashSet<DBFileInfo> GetFiles(string directoryId)
        {
            HashSet<DBFileInfo> fileInfos = new HashSet<DBFileInfo>();
            SQLiteConnection conn = null;
            try
            {
                conn = Connect();
                SQLiteTransaction transaction = conn.BeginTransaction();

                fileInfos = GetFilesIntern(directoryId, conn, transaction);

                transaction.Commit();
                transaction.Dispose();
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                throw;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception exCloseConn)
                {
                    _log?.Error(exCloseConn);
                }
                try
                {
                    conn.Dispose();
                }
                catch (Exception exDisposeCommand)
                {
                    _log?.Error(exDisposeCommand);
                }
            }
            return fileInfos;
        }
        /// <summary>
        /// Uses the caller's connection and transaction and neither commits nor closes them. The
        /// reader is closed before the per-file directory lookups run on the same connection.
        /// </summary>
        private HashSet<DBFileInfo> GetFilesIntern(string directoryId, SQLiteConnection conn, SQLiteTransaction transaction)
        {
            HashSet<DBFileInfo> foundinfos = new HashSet<DBFileInfo>();

            SQLiteCommand cmd = conn.CreateCommand();
            cmd.Transaction = transaction;
            cmd.CommandText = "select id,pathid,name,size,readonly,hidden,created,changed,sha1hash from Files WHERE pathid=?;";
            cmd.Parameters.AddWithValue("@pathid", directoryId);
            SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();

            while (sqlite_datareader.Read())
            {
                DBFileInfo fi = ParseFileInfo(sqlite_datareader);
                foundinfos.Add(fi);
            }
            sqlite_datareader.Close();
            foreach (DBFileInfo di in foundinfos)
            {
                di.Path = GetDirectoryIntern(di.PathId, ref conn, ref transaction);
            }
            cmd.Dispose();
            return foundinfos;
        }
        /// <summary>
        /// Finds the file's directory row first, on a separate connection, through
        /// GetDirectoryForFile. It then joins Files to Directories on name, parent path and
        /// directory name. Returns null when no directory or no file matches; when several rows
        /// match, the first one read is used. The found directory is passed into ParseFileInfo, so
        /// the result has Path set.
        /// </summary>
        public DBFileInfo GetFile(DBFileInfo fileInfo)
        {
            DBFileInfo foundinfo = null;
            DBDirectoryInfo directoryForFile = GetDirectoryForFile(fileInfo);

            if (directoryForFile != null)
            {
                SQLiteConnection conn = null;

                try
                {
                    conn = Connect();

                    SQLiteCommand cmd = conn.CreateCommand();
                    cmd.CommandText = "select Files.id,Files.pathid,Files.name,Files.size,Files.readonly,Files.hidden,Files.created,Files.changed,Files.sha1hash from Files join Directories on Files.pathid=Directories.id where Files.name=? and path=? and Directories.name=?;";
                    cmd.Parameters.AddWithValue("@Files.name", fileInfo.Name);
                    cmd.Parameters.AddWithValue("@path", directoryForFile.Path);
                    cmd.Parameters.AddWithValue("@Directories.name", directoryForFile.Name);

                    SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();
                    if (sqlite_datareader.Read())
                    {
                        string datapathId = sqlite_datareader.GetString(1);

                        foundinfo = ParseFileInfo(sqlite_datareader, directoryForFile);
                    }

                    sqlite_datareader.Close();

                    cmd.Dispose();
                }
                catch (Exception ex)
                {
                    _log?.Error(ex);
                    throw;
                }
                finally
                {
                    try
                    {
                        conn.Close();
                    }
                    catch (Exception exCloseConn)
                    {
                        _log?.Error(exCloseConn);
                    }
                    try
                    {
                        conn.Dispose();
                    }
                    catch (Exception exDisposeCommand)
                    {
                        _log?.Error(exDisposeCommand);
                    }
                }
            }

            return foundinfo;
        }

        /// <summary>
        /// AddFileAndDirInfoIntern logs and swallows its own insert errors and always returns true.
        /// So this wrapper returns false only when opening, beginning or committing fails.
        /// </summary>
        public bool AddFileAndDirInfo(DBFileInfo fileInfo)
        {
            SQLiteConnection conn = null;

            try
            {
                conn = Connect();
                SQLiteTransaction transaction = conn.BeginTransaction();

                AddFileAndDirInfoIntern(fileInfo, ref conn, ref transaction);

                transaction.Commit();
                transaction.Dispose();
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                return false;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception exCloseConn)
                {
                    _log?.Error(exCloseConn);
                }
                try
                {
                    conn.Dispose();
                }
                catch (Exception exDisposeCommand)
                {
                    _log?.Error(exDisposeCommand);
                }
            }

            return true;
        }
        /// <summary>
        /// All directories are written before any file, so each file's own lookup for its directory
        /// inside AddFileAndDirInfoIntern finds rows from this same transaction.
        /// </summary>
        public bool AddFileAndDirInfos(HashSet<DBFileInfo> fileInfos, HashSet<DBDirectoryInfo> directoryInfos)
        {
            SQLiteConnection conn = null;

            try
            {
                conn = Connect();
                SQLiteTransaction transaction = conn.BeginTransaction();

                foreach (DBDirectoryInfo dirInfo in directoryInfos)
                {
                    AddDirectoryInfoIntern(dirInfo, ref conn, ref transaction);
                }
                foreach (DBFileInfo fi in fileInfos)
                {
                    AddFileAndDirInfoIntern(fi, ref conn, ref transaction);
                }
                transaction.Commit();
                transaction.Dispose();
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                return false;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception exCloseConn)
                {
                    _log?.Error(exCloseConn);
                }
                try
                {
                    conn.Dispose();
                }
                catch (Exception exDisposeCommand)
                {
                    _log?.Error(exDisposeCommand);
                }
            }

            return true;
        }

        /// <summary>
        /// One directory row in its own transaction; an existing row with the same id is replaced.
        /// </summary>
        public bool AddDirectoryInfo(DBDirectoryInfo directoryInfo)
        {
            SQLiteConnection conn = null;

            try
            {
                conn = Connect();
                SQLiteTransaction transaction = conn.BeginTransaction();

                AddDirectoryInfoIntern(directoryInfo, ref conn, ref transaction);

                transaction.Commit();
                transaction.Dispose();
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                return false;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception exCloseConn)
                {
                    _log?.Error(exCloseConn);
                }
                try
                {
                    conn.Dispose();
                }
                catch (Exception exDisposeCommand)
                {
                    _log?.Error(exDisposeCommand);
                }
            }

            return true;
        }
        /// <summary>
        /// All rows share one transaction, so an error on any of them leaves none stored and
        /// returns false.
        /// </summary>
        public bool AddDirectoryInfos(HashSet<DBDirectoryInfo> directoryInfos)
        {
            SQLiteConnection conn = null;

            try
            {
                conn = Connect();
                SQLiteTransaction transaction = conn.BeginTransaction();

                foreach (DBDirectoryInfo dirInfo in directoryInfos)
                {
                    AddDirectoryInfoIntern(dirInfo, ref conn, ref transaction);
                }
                transaction.Commit();
                transaction.Dispose();
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                return false;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception exCloseConn)
                {
                    _log?.Error(exCloseConn);
                }
                try
                {
                    conn.Dispose();
                }
                catch (Exception exDisposeCommand)
                {
                    _log?.Error(exDisposeCommand);
                }
            }

            return true;
        }

        /// <summary>
        /// Looks up the file's directory by path and name and inserts it only if absent, so an
        /// existing row keeps its id and other fields. The file row always takes its pathid from
        /// fileInfo.Path.DbId, not from the row found. Any error, including a null Path, is logged
        /// and swallowed, and the result is always true.
        /// </summary>
        private bool AddFileAndDirInfoIntern(DBFileInfo fileInfo, ref SQLiteConnection conn, ref SQLiteTransaction transaction)
        {
            try
            {
                DBDirectoryInfo dirInfo = fileInfo.Path;
                if (GetDirectoryIntern(dirInfo.Path, dirInfo.Name, ref conn, ref transaction) == null)
                {
                    SQLiteCommand cmdIns = conn.CreateCommand();
                    cmdIns.Transaction = transaction;
                    cmdIns.CommandText = "INSERT OR REPLACE INTO Directories(id,objectId,path,name,created,sha1hash) VALUES(?,?,?,?,?,?)";
                    cmdIns.Parameters.AddWithValue("@id", dirInfo.DbId);
                    cmdIns.Parameters.AddWithValue("@objectId", dirInfo.ObjectID);
                    cmdIns.Parameters.AddWithValue("@path", dirInfo.Path);
                    cmdIns.Parameters.AddWithValue("@name", dirInfo.Name);
                    cmdIns.Parameters.AddWithValue("@created", GetDateTimeISO8601(dirInfo.Created));
                    cmdIns.Parameters.AddWithValue("@sha1hash", dirInfo.Hash);

                    cmdIns.ExecuteNonQuery();

                    cmdIns.Dispose();
                }

                SQLiteCommand cmd = conn.CreateCommand();

                // INSERT OR REPLACE overwrites a row with the same (id, pathid) entirely, so
                // storing the same file again refreshes its size, flags, dates and hash instead of
                // failing.
                cmd.CommandText = "INSERT OR REPLACE INTO Files(id,pathid,name,size,readonly,hidden,created,changed,sha1hash) VALUES(?,?,?,?,?,?,?,?,?)";

                cmd.Parameters.AddWithValue("@id", fileInfo.DbId);
                cmd.Parameters.AddWithValue("@pathid", dirInfo.DbId);
                cmd.Parameters.AddWithValue("@name", fileInfo.Name);
                cmd.Parameters.AddWithValue("@size", fileInfo.Size);
                cmd.Parameters.AddWithValue("@readonly", fileInfo.IsReadOnly);
                cmd.Parameters.AddWithValue("@hidden", fileInfo.IsHidden);
                cmd.Parameters.AddWithValue("@created", GetDateTimeISO8601(fileInfo.Created));
                cmd.Parameters.AddWithValue("@changed", GetDateTimeISO8601(fileInfo.Changed));
                cmd.Parameters.AddWithValue("@sha1hash", fileInfo.Hash);

                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
            }
            return true;
        }

        /// <summary>
        /// Writes one file row inside the caller's transaction, with pathid taken from
        /// fileInfo.Path.DbId. A null Path or a failed insert is logged and skipped, and the method
        /// still returns true, so the scan goes on.
        /// </summary>
        private bool AddFileInfoIntern(DBFileInfo fileInfo, ref SQLiteConnection conn, ref SQLiteTransaction transaction)
        {
            try
            {
                SQLiteCommand cmd = conn.CreateCommand();

                cmd.CommandText = "INSERT OR REPLACE INTO Files(id,pathid,name,size,readonly,hidden,created,changed,sha1hash) VALUES(?,?,?,?,?,?,?,?,?)";
                cmd.Transaction = transaction;
                cmd.Parameters.AddWithValue("@id", fileInfo.DbId);
                cmd.Parameters.AddWithValue("@pathid", fileInfo.Path.DbId);
                cmd.Parameters.AddWithValue("@name", fileInfo.Name);
                cmd.Parameters.AddWithValue("@size", fileInfo.Size);
                cmd.Parameters.AddWithValue("@readonly", fileInfo.IsReadOnly);
                cmd.Parameters.AddWithValue("@hidden", fileInfo.IsHidden);
                cmd.Parameters.AddWithValue("@created", GetDateTimeISO8601(fileInfo.Created));
                cmd.Parameters.AddWithValue("@changed", GetDateTimeISO8601(fileInfo.Changed));
                cmd.Parameters.AddWithValue("@sha1hash", fileInfo.Hash);

                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
            }
            return true;
        }

        /// <summary>
        /// Queries by path and name on its own connection without a transaction and returns true
        /// when StepCount is above zero; on both paths the finally block closes the connection.
        /// </summary>
        private bool DirectoryExists(string path, string name)
        {
            SQLiteConnection conn = null;

            try
            {
                conn = Connect();

                SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT * FROM Directories where path=? and name = ?";
                cmd.Parameters.AddWithValue("@path", path);
                cmd.Parameters.AddWithValue("@name", name);


                SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();
                if (sqlite_datareader.StepCount > 0)
                {
                    return true;
                }
                sqlite_datareader.Close();

                cmd.Dispose();
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                throw;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception exCloseConn)
                {
                    _log?.Error(exCloseConn);
                }
                try
                {
                    conn.Dispose();
                }
                catch (Exception exDisposeCommand)
                {
                    _log?.Error(exDisposeCommand);
                }
            }
            return false;
        }

        /// <summary>
        /// Column positions must match the order id, objectid, path, name, created, sha1hash in
        /// every SELECT that feeds this method. A NULL objectid or hash becomes null, while path,
        /// name and created are read with GetString and would throw on NULL.
        /// </summary>
        private DBDirectoryInfo ParseDirectoryInfo(SQLiteDataReader sqlite_datareader)
        {
            string dirDbdId = sqlite_datareader.GetString(0);
            string dirObjectId = sqlite_datareader.IsDBNull(1) == true ? null : sqlite_datareader.GetString(1);
            string dirPath = sqlite_datareader.GetString(2);
            string dirName = sqlite_datareader.GetString(3);
            DateTime dirCreated = GetDateTimeFromTimeISO8601(sqlite_datareader.GetString(4));
            string dirHash = sqlite_datareader.IsDBNull(5) == true ? null : sqlite_datareader.GetString(5);
            return new DBDirectoryInfo(dirDbdId, dirObjectId, dirPath, dirName, dirCreated, dirHash);
        }

        /// <summary>
        /// Expects the column order id, pathid, name, size, readonly, hidden, created, changed,
        /// sha1hash. The 0 or 1 flags come back through GetBoolean, and the hash is read with no
        /// NULL check. The optional directory becomes the result's Path.
        /// </summary>
        private DBFileInfo ParseFileInfo(SQLiteDataReader sqlite_datareader, DBDirectoryInfo di = null)
        {
            string id = sqlite_datareader.GetString(0);
            string datapathId = sqlite_datareader.GetString(1);

            string name = sqlite_datareader.GetString(2);
            long size = sqlite_datareader.GetInt64(3);
            bool readonlyf = sqlite_datareader.GetBoolean(4);
            bool hiddenf = sqlite_datareader.GetBoolean(5);
            DateTime created = GetDateTimeFromTimeISO8601(sqlite_datareader.GetString(6));
            DateTime changed = GetDateTimeFromTimeISO8601(sqlite_datareader.GetString(7));
            string hash = sqlite_datareader.GetString(8);

            return new DBFileInfo(id, datapathId, name, size, readonlyf, hiddenf, created, changed, hash, di);
        }

        /// <summary>
        /// Derives the directory's row from the file's full name. Example: "C:\data\docs\a.txt" has
        /// parent "docs" and grandparent "C:\data", so the query looks for path "C:\data" and name
        /// "docs". When PathId is set, the id must match as well. The first matching row is
        /// returned, or null when there is none.
        /// </summary>
        private DBDirectoryInfo GetDirectoryForFile(DBFileInfo fileInfo)
        {
            DBDirectoryInfo foundinfo = null;

            // These lines run outside the try block: a file with no grandparent makes
            // Parent.Parent null and throws here, without a log entry, before any connection is
            // opened.
            DirectoryInfo fi = new DirectoryInfo(fileInfo.GetFullName());
            // The local path holds the parent folder's name and name holds the grandparent's full
            // path; they are bound crosswise below so that each lands in the right column.
            string path = fi.Parent.Name;
            string name = fi.Parent.Parent.FullName;
            SQLiteConnection conn = null;

            try
            {
                conn = Connect();

                SQLiteCommand cmd = conn.CreateCommand();
                if (!string.IsNullOrWhiteSpace(fileInfo.PathId))
                {
                    cmd.CommandText = "SELECT id,objectid,path,name,created,sha1hash FROM Directories where path=? and name=? and id=?";
                    cmd.Parameters.AddWithValue("@path", name);
                    cmd.Parameters.AddWithValue("@name", path);
                    cmd.Parameters.AddWithValue("@id", fileInfo.PathId);
                }
                else
                {
                    cmd.CommandText = "SELECT id,objectid,path,name,created,sha1hash FROM Directories where path=? and name=?";
                    cmd.Parameters.AddWithValue("@path", name);
                    cmd.Parameters.AddWithValue("@name", path);
                }


                SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();
                if (sqlite_datareader.Read())
                {
                    foundinfo = ParseDirectoryInfo(sqlite_datareader);
                }

                sqlite_datareader.Close();

                cmd.Dispose();
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                throw;
            }
            finally
            {
                try
                {
                    conn.Close();
                }
                catch (Exception exCloseConn)
                {
                    _log?.Error(exCloseConn);
                }
                try
                {
                    conn.Dispose();
                }
                catch (Exception exDisposeCommand)
                {
                    _log?.Error(exDisposeCommand);
                }
            }

            return foundinfo;
        }
        /// <summary>
        /// Runs inside the caller's transaction, so it also sees rows that transaction has written
        /// but not yet committed; returns the first match or null.
        /// </summary>
        private DBDirectoryInfo GetDirectoryIntern(string path, string name, ref SQLiteConnection conn, ref SQLiteTransaction transaction)
        {
            DBDirectoryInfo foundinfo = null;
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.Transaction = transaction;
            cmd.CommandText = "SELECT id,objectid,path,name,created,sha1hash FROM Directories where path=? and name = ?";
            cmd.Parameters.AddWithValue("@path", path);
            cmd.Parameters.AddWithValue("@name", name);


            SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();
            if (sqlite_datareader.Read())
            {
                foundinfo = ParseDirectoryInfo(sqlite_datareader);
            }
            sqlite_datareader.Close();
            cmd.Dispose();
            return foundinfo;
        }
        /// <summary>
        /// Lookup by primary key, so at most one row matches; errors are logged and rethrown to the
        /// caller.
        /// </summary>
        private DBDirectoryInfo GetDirectoryIntern(string id, ref SQLiteConnection conn, ref SQLiteTransaction transaction)
        {
            DBDirectoryInfo foundinfo = null;
            try
            {
                SQLiteCommand cmd = conn.CreateCommand();
                cmd.Transaction = transaction;
                cmd.CommandText = "SELECT id,objectid,path,name,created,sha1hash FROM Directories where id=?";
                cmd.Parameters.AddWithValue("@id", id);


                SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();
                if (sqlite_datareader.Read())
                {
                    foundinfo = ParseDirectoryInfo(sqlite_datareader);
                }
                sqlite_datareader.Close();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                throw;
            }
            return foundinfo;
        }

        /// <summary>
        /// Builds the command from transaction.Connection, not from the conn parameter. INSERT OR
        /// REPLACE keyed on id means scanning the same directory again overwrites its row. No
        /// exception is caught here, so in RecurAndStore a failed directory insert ends the scan
        /// with false.
        /// </summary>
        private bool AddDirectoryInfoIntern(DBDirectoryInfo directoryInfo, ref SQLiteConnection conn, ref SQLiteTransaction transaction)
        {
            SQLiteCommand cmd = transaction.Connection.CreateCommand();
            cmd.CommandText = "INSERT OR REPLACE INTO Directories(id,objectId,path,name,created,sha1hash) VALUES(?,?,?,?,?,?)";
            cmd.Transaction = transaction;
            cmd.Parameters.AddWithValue("@id", directoryInfo.DbId);
            cmd.Parameters.AddWithValue("@objectId", directoryInfo.ObjectID);
            cmd.Parameters.AddWithValue("@path", directoryInfo.Path);
            cmd.Parameters.AddWithValue("@name", directoryInfo.Name);
            cmd.Parameters.AddWithValue("@created", GetDateTimeISO8601(directoryInfo.Created));
            cmd.Parameters.AddWithValue("@sha1hash", directoryInfo.Hash);

            cmd.ExecuteNonQuery();
            cmd.Dispose();
            return true;
        }

        /// <summary>
        /// Reads last_insert_rowid() for this connection and parses it through its text into an
        /// int.
        /// </summary>
        private int GetLastRowId(SQLiteConnection conn)
        {
            SQLiteCommand command = new SQLiteCommand("SELECT last_insert_rowid()", conn);
            string filescount = command.ExecuteScalar().ToString();
            int fc = int.Parse(filescount);
            command.Dispose();
            return fc;
        }

        /// <summary>
        /// The pattern gives seconds precision, so any fraction of a second is lost when stored. K
        /// adds the offset for a Local time, Z for a Utc time, and nothing for an Unspecified one.
        /// The invariant culture keeps the dashes and colons the same whatever the current culture
        /// is.
        /// </summary>
        private string GetDateTimeISO8601(DateTime date)
        {
            return date.ToString("yyyy-MM-ddTHH:mm:ssK", CultureInfo.InvariantCulture);
        }

        private DateTime GetDateTimeFromTimeISO8601(string SqlDateString)
        {
            // ParseExact rejects any text that does not match the write pattern exactly. Rows
            // written before the invariant format carry the time separator of the culture they
            // were written under, such as "13.45.10" under fi-FI.
            if (DateTime.TryParseExact(SqlDateString, "yyyy-MM-ddTHH:mm:ssK", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                return date;
            // If the text matches neither the invariant form nor the current culture's form,
            // ParseExact throws a FormatException, which ends the read in ParseDirectoryInfo or
            // ParseFileInfo.
            return DateTime.ParseExact(SqlDateString, "yyyy-MM-ddTHH:mm:ssK", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Uses the caller's connection without a transaction. If several rows share the key, the
        /// last one read wins; if there is none, string.Empty is returned.
        /// </summary>
        internal string GetGeneralInfo(string key, SQLiteConnection conn)
        {
            string foundinfo = string.Empty;

            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = @"SELECT key,value FROM GeneralInfo where key = ?";
            cmd.Parameters.AddWithValue("@key", key);

            SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();

            while (sqlite_datareader.Read())
            {
                foundinfo = sqlite_datareader.GetString(1);
            }
            sqlite_datareader.Close();

            cmd.Dispose();
            return foundinfo;
        }

        /// <summary>
        /// Stores the current local time under LastChanged, in the same text form as every other
        /// stored date.
        /// </summary>
        private void UpdateDBLastChange(SQLiteConnection conn)
        {
            SetGeneralInfo(GENERAL_INFO_LAST_CHANGED_KEY, GetDateTimeISO8601(DateTime.Now), conn);
        }

        /// <summary>
        /// An upsert: it inserts the pair, or on a conflict on key keeps the row and overwrites its
        /// value with the one being inserted, which SQLite names excluded.value. A null, empty or
        /// whitespace key is rejected before any SQL runs.
        /// </summary>
        private static void SetGeneralInfo(string key, string value, SQLiteConnection conn)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentOutOfRangeException("key", "\"key\" may not be empty or null, as it must be unique.");
            }
            SQLiteCommand cmd = conn.CreateCommand();

            cmd.CommandText = "INSERT INTO GeneralInfo(key,value) VALUES (?, ?) ON CONFLICT(key) DO UPDATE SET value=excluded.value";
            cmd.Parameters.AddWithValue("@key", key);
            cmd.Parameters.AddWithValue("@value", value);

            cmd.ExecuteNonQuery();

            cmd.Dispose();
        }


        /// <summary>
        /// Turns a full path into an id by hashing it with Blake2, so the same text always gives
        /// the same id, and the id's length does not depend on the path's length.
        /// </summary>
        public static string GetDatabaseFileOrPathId(string fullFilePathAndName)
        {
            return HashHelper.GetBlake2Hash(fullFilePathAndName);
        }
    }
}
