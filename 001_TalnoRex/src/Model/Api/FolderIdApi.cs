/*
 * Stores a per-folder replica GUID in a hidden file named by ReplicaIdFile inside that folder,
 * with the GUID on the first line. Reading returns Guid.Empty when the file is missing or blank,
 * and creating writes a fresh GUID. The combined call picks one of the two and turns any exception
 * into Guid.Empty.
 */
using System;
using System.IO;

namespace TalnoRex.Model.Api
{
    internal static class FolderIdApi
    {
        internal static Guid CreateOrGetReplicaId(string guidPath)
        {
            try
            {
                return !File.Exists(Path.GetFullPath(guidPath + Path.DirectorySeparatorChar + ReplicaIdFile)) ? CreateReplicaId(guidPath) : GetReplicaId(guidPath);
            }
            catch (Exception)
            {
                return Guid.Empty;
            }
        }

        internal static Guid GetReplicaId(string guidPath)
        {
            var path = Path.GetFullPath(guidPath + Path.DirectorySeparatorChar + ReplicaIdFile);

            if (!File.Exists(path))
                return Guid.Empty;
            // Replaces every attribute of the file with Hidden alone, on each read.
            File.SetAttributes(path, FileAttributes.Hidden);
            using (Stream source = File.Open(path, FileMode.Open))
            {
                using (StreamReader sr = new StreamReader(Stream.Synchronized(source)))
                {
                    string line = sr.ReadLine();
                    sr.Close();
                    // Only the first line counts; a non-blank line that is not GUID text throws
                    // FormatException, which reaches the caller here but becomes Guid.Empty
                    // through CreateOrGetReplicaId.
                    return string.IsNullOrWhiteSpace(line) ? Guid.Empty : new Guid(line);
                }
            }
        }

        internal static Guid CreateReplicaId(string guidPath)
        {
            var path = Path.GetFullPath(guidPath + Path.DirectorySeparatorChar + ReplicaIdFile);
            var id = Guid.NewGuid();

            using (FileStream stream = File.Open(path, FileMode.OpenOrCreate))
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.WriteLine(id.ToString());
                    writer.Close();
                }
            }
            // Hidden is set after the writer is closed, leaving Hidden as the file's only
            // attribute.
            File.SetAttributes(path, FileAttributes.Hidden);

            return id;
        }

        internal static bool DeleteReplicaId(string guidPath)
        {
            var path = Path.GetFullPath(guidPath + Path.DirectorySeparatorChar + ReplicaIdFile);
            if (!File.Exists(path)) return false;
            try
            {
                File.Delete(path);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        internal const string ReplicaIdFile = "TalnoRexFolderId";

    }
}
