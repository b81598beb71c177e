/*
 * Writes an object as XML into a zip archive file, optionally with a password, and reads an object
 * back out of such an archive by entry name. Writing builds the whole archive in a memory buffer
 * first and only then overwrites the file on disk. Reading walks the entries in order until one
 * matches the requested name, then deserializes it with the given type. Both methods catch every
 * exception and report failure as false or null. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using ICSharpCode.SharpZipLib.Zip;

namespace ZalneTix.Serialization
{
    public static class ZipedXmlSerializationHelper
    {
        /// <summary>
        /// Returns true only if every step finished; a null obj throws at GetType inside the try
        /// and so yields false.
        /// </summary>
        public static bool SerializeToFileInZip(object obj, string name, string zip, string password = null) 
        {
            try
            {
                using (var buffer = new MemoryStream())
                {
                    using (var outstream = new ZipOutputStream(buffer))
                    {
                        // An existing archive is truncated just before the copy, so any other
                        // entries in it are lost.
                        using (var fstream = new FileStream(
                            zip, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
                        {
                            if (password != null)
                            {
                                // The password is set before the entry is added, so that entry is
                                // written with it.
                                outstream.Password = password;
                            }

                            var entry = new ZipEntry(name) { DateTime = DateTime.Now };
                            outstream.PutNextEntry(entry);
                            
                            var szer = new XmlSerializer(obj.GetType());
                            szer.Serialize(outstream, obj);
                            outstream.CloseEntry();
                            // Finish writes the archive's closing records into the buffer,
                            // completing it before the copy.
                            outstream.Finish();

                            // Writing left the buffer's position at its end, so without this
                            // rewind CopyTo would copy nothing.
                            buffer.Seek(0, SeekOrigin.Begin);
                            fstream.SetLength(0);
                            buffer.CopyTo(fstream);
                            
                            fstream.Close();
                            outstream.Close();
                            buffer.Close();
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static object DeserializeFromFileInZip(Type type, string name, string zip, string password = null) 
        {
            // A missing archive or a blank name returns null without opening anything.
            if (!File.Exists(zip))
            {
                return null;
            }
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            object obj = null;
            try
            {
                using (var fstream = new FileStream(
                    zip, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var instream = new ZipInputStream(fstream))
                    {
                        if (password != null)
                        {
                            instream.Password = password;
                        }

                        ZipEntry entry;
                        while((entry = instream.GetNextEntry()) != null)
                        {
                            // Only the file-name part is compared, so an entry "data/Item.xml"
                            // matches "item.xml"; the first match wins.
                            if(string.Equals(
                                Path.GetFileName(entry.Name), name, 
                                StringComparison.InvariantCultureIgnoreCase))
                            {
                                var deszer = new XmlSerializer(type);
                                // The zip stream is positioned at this entry's data, so the
                                // serializer reads just that entry.
                                obj = deszer.Deserialize(instream);
                                break;
                            }
                        }

                        instream.Close();
                        fstream.Close();
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, such as XML that does not fit the type, gives null, the same
                // result as no matching entry.
                return null;
            }
            return obj;
        }


    }
}
