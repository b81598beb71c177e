/*
 * Writes one object as UTF-8 JSON into a single named entry of a new zip archive, with an optional
 * password, and reads it back by entry name. Serializing replaces any file already at the path,
 * because the stream opens with FileMode.Create. Deserializing walks the entries in order and
 * parses the first one whose name matches. Both methods catch every exception and report it only
 * as false or default.
 */
using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;

namespace AlbeLix.Helper
{
    /// <summary>
    /// Stores one object as one JSON entry in a zip archive, optionally encrypted with a password,
    /// and reads it back; failures come back as false or default.
    /// </summary>
    public static class ZippedJsonSerializationHelper
    {
        public static bool SerializeToFileInZip(object obj, string name, string zip, string password = null)
        {
            try
            {
                using (var fstream = new FileStream(zip, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                using (var outstream = new ZipOutputStream(fstream))
                {
                    // Only a non-null password is set, so a null password writes an archive that
                    // is not password-protected.
                    if (password != null)
                    {
                        outstream.Password = password;
                    }

                    outstream.PutNextEntry(new ZipEntry(name) { DateTime = DateTime.Now });
                    var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj));
                    outstream.Write(bytes, 0, bytes.Length);
                    outstream.CloseEntry();
                    // Finish writes the zip's central directory while the file stream is still
                    // open.
                    outstream.Finish();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Default when the archive or the entry is missing, the password is wrong or the JSON is
        /// not a <typeparamref name="T"/>.
        /// </summary>
        public static T DeserializeFromFileInZip<T>(string name, string zip, string password = null)
        {
            if (!File.Exists(zip) || string.IsNullOrWhiteSpace(name))
            {
                return default(T);
            }

            try
            {
                using (var fstream = new FileStream(zip, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var instream = new ZipInputStream(fstream))
                {
                    if (password != null)
                    {
                        instream.Password = password;
                    }

                    ZipEntry entry;
                    while ((entry = instream.GetNextEntry()) != null)
                    {
                        // Path.GetFileName drops any folders from the entry name, so an entry
                        // "data/settings.json" matches the name "SETTINGS.json", since case is
                        // ignored too.
                        if (string.Equals(Path.GetFileName(entry.Name), name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            using (var reader = new StreamReader(instream, Encoding.UTF8))
                            {
                                // The reader reads only the current entry's data, and the method
                                // returns on the first matching entry.
                                return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return default(T);
            }
            // Reached when the archive has no entry with that name.
            return default(T);
        }
    }
}
