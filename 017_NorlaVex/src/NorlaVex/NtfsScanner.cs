/*
 * Reads NTFS volumes directly rather than through the file API. It finds the MFT from the boot
 * sector, parses the data runs of the MFT's own record, and reads every 1024-byte record in those
 * runs in parallel, with one DiskReader per run. Each record that passes the FILE signature and
 * the in-use or deleted filter becomes a FileEntry, filled from its standard information, file
 * name and data attributes. Once all records are collected, paths are built by following ParentId
 * links through a dictionary keyed by Id, either eagerly (Scan) or lazily (ScanEnumerable). A
 * drive that is not NTFS, or a process without backup and restore privileges, yields an empty
 * result.
 */
namespace NorlaVex
{
    using NorlaVex.Converter;
    using NorlaVex.FileSystemScanner;
    using NorlaVex.Helper;
    using NorlaVex.Interface;
    using NorlaVex.Reader;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading.Tasks;
    using ZetaLongPaths;
    using NorlaVex.FileSystemScanner.NtfsOffsets;

    public class NtfsScanner : IDisposable, IDriveScanner
    {
        private long _off;

        /// <summary>
        /// Multiplies the MFT starting cluster by the value at the sectors-per-cluster field, which
        /// gives a sector position that GetMftFileDataruns hands to DiskReader.Read. For example,
        /// cluster 786432 with 8 sectors per cluster gives sector 6291456.
        /// </summary>
        private long GetMftSectorFromBootSector(byte[] bootSector)
        {
            var mftStartingCluster = ByteOrderConverter.LittleEndianToLong(bootSector, (int)BootSector.MftOffset);
            var bytesPerSector = ByteOrderConverter.LittleEndianToLong(bootSector, (int)BootSector.SectorsPerCluster);

            return mftStartingCluster * bytesPerSector;
        }

        /// <summary>
        /// The comparison against "NTFS" is exact and case-sensitive. ScanInternal calls this with
        /// a bare normalised letter such as "c".
        /// </summary>
        public bool IsNtfs(string drive)
        {
            var info = new DriveInfo(drive);
            return info.DriveFormat == "NTFS";
        }

        /// <summary>
        /// Fills name, sizes, parent reference, flags and fallback timestamps from one FileName
        /// attribute. offset points at the attribute header, and the content start is read from the
        /// resident header.
        /// </summary>
        private void AddFileAttributeInformationsToEntry(int offset, byte[] mftEntry, FileEntry entry)
        {
            // The header stores the content position relative to the attribute itself, so it is
            // added to offset to get an index into the whole record.
            var ntfsFileAttributesOffset = offset + (int)ByteOrderConverter.LittleEndianToLong(mftEntry, (int)MftResidentAttributeHeaderOffsets.OffsetToAttribute, offset);
            // 66 is the size of the fixed part of the FileName content before the name characters.
            // A record too short to hold it is left unchanged.
            if (ntfsFileAttributesOffset < 0 || ntfsFileAttributesOffset + 66 > mftEntry.Length)
                return;

            // The name length is counted in UTF-16 characters, so it occupies twice as many bytes.
            // A length of 20 means 40 bytes read from offset+66.
            var filenameLength = mftEntry[ntfsFileAttributesOffset + (int)MftAttributeFile.FileNameLength];
            if (ntfsFileAttributesOffset + 66 + (filenameLength * 2) > mftEntry.Length)
                return;
            // The name is interned because the same names repeat across many records.
            var filename = String.Intern(Encoding.Unicode.GetString(mftEntry, ntfsFileAttributesOffset + 66, (filenameLength * 2)));

            // A record can hold several FileName attributes, and this picks one. A longer name
            // replaces a shorter one, except when the current name is not 8 characters long, the
            // new one is at most 12, and the current one contains a space. For example, "AB CD" is
            // kept over "ABCDEF~1.TXT".
            if (entry.Name == null)
            {
                entry.Name = filename;
            }
            else if (entry.Name.Length < filename.Length)
            {
                if (entry.Name.Length != 8 && filename.Length <= 12)
                {
                    if (!entry.Name.Contains(' '))
                    {
                        entry.Name = filename;
                    }
                }
                else
                {
                    entry.Name = filename;
                }
            }

            // Sizes, parent reference and flags are overwritten by every FileName attribute, so
            // the last one processed wins. A later Data attribute replaces RealSize again.
            entry.RealSize = ByteOrderConverter.LittleEndianToLong(mftEntry, (int)MftAttributeFile.RealSize, ntfsFileAttributesOffset);
            entry.ParentId = (ulong)ByteOrderConverter.LittleEndianToLong(mftEntry, (int)MftAttributeFile.FileReferenceToParent, ntfsFileAttributesOffset);
            entry.AllocatedSize = ByteOrderConverter.LittleEndianToLong(mftEntry, (int)MftAttributeFile.AllocatedSize, ntfsFileAttributesOffset);
            entry.Attributes = TransformAttributes((MftAttributeFileFlags)(int)ByteOrderConverter.LittleEndianToLong(mftEntry, (int)MftAttributeFile.FileFlags, ntfsFileAttributesOffset));

            // Timestamps are taken from here only while still unset. AddStandardInformationToEntry
            // writes its timestamps unconditionally, so its values win whichever attribute comes
            // first.
            if (entry.LastAccessTime == DateTime.MinValue)
                entry.LastAccessTime = ByteOrderConverter.NtfsFileTimeToDateTime((ulong)ByteOrderConverter.LittleEndianToLong(mftEntry, (int)MftAttributeFile.FileAccessTime, ntfsFileAttributesOffset));

            if (entry.CreationTime == DateTime.MinValue)
                entry.CreationTime = ByteOrderConverter.NtfsFileTimeToDateTime((ulong)ByteOrderConverter.LittleEndianToLong(mftEntry, (int)MftAttributeFile.FileCreationTime, ntfsFileAttributesOffset));

            if (entry.ModificationTime == DateTime.MinValue)
                entry.ModificationTime = ByteOrderConverter.NtfsFileTimeToDateTime((ulong)ByteOrderConverter.LittleEndianToLong(mftEntry, (int)MftAttributeFile.FileModificationTime, ntfsFileAttributesOffset));
        }

        /// <summary>
        /// Copies each recognised NTFS flag to the matching FileAttributes bit. Bits with no
        /// mapping are dropped. Flags of 0 give 0, not FileAttributes.Normal.
        /// </summary>
        private static FileAttributes TransformAttributes(MftAttributeFileFlags flags)
        {
            FileAttributes attributes = 0;

            if ((flags & MftAttributeFileFlags.System) == MftAttributeFileFlags.System)
                attributes |= FileAttributes.System;
            if ((flags & MftAttributeFileFlags.Hidden) == MftAttributeFileFlags.Hidden)
                attributes |= FileAttributes.Hidden;
            if ((flags & MftAttributeFileFlags.ReadOnly) == MftAttributeFileFlags.ReadOnly)
                attributes |= FileAttributes.ReadOnly;
            if ((flags & MftAttributeFileFlags.Archive) == MftAttributeFileFlags.Archive)
                attributes |= FileAttributes.Archive;
            if ((flags & MftAttributeFileFlags.Device) == MftAttributeFileFlags.Device)
                attributes |= FileAttributes.Device;
            if ((flags & MftAttributeFileFlags.Normal) == MftAttributeFileFlags.Normal)
                attributes |= FileAttributes.Normal;
            if ((flags & MftAttributeFileFlags.Temporary) == MftAttributeFileFlags.Temporary)
                attributes |= FileAttributes.Temporary;
            if ((flags & MftAttributeFileFlags.SparseFile) == MftAttributeFileFlags.SparseFile)
                attributes |= FileAttributes.SparseFile;
            if ((flags & MftAttributeFileFlags.ReparsePoint) == MftAttributeFileFlags.ReparsePoint)
                attributes |= FileAttributes.ReparsePoint;
            if ((flags & MftAttributeFileFlags.Compressed) == MftAttributeFileFlags.Compressed)
                attributes |= FileAttributes.Compressed;
            if ((flags & MftAttributeFileFlags.Offline) == MftAttributeFileFlags.Offline)
                attributes |= FileAttributes.Offline;
            if ((flags & MftAttributeFileFlags.NotContentIndexed) == MftAttributeFileFlags.NotContentIndexed)
                attributes |= FileAttributes.NotContentIndexed;
            if ((flags & MftAttributeFileFlags.Encrypted) == MftAttributeFileFlags.Encrypted)
                attributes |= FileAttributes.Encrypted;
            if ((flags & MftAttributeFileFlags.Directory) == MftAttributeFileFlags.Directory)
                attributes |= FileAttributes.Directory;

            return attributes;
        }

        /// <summary>
        /// For a non-resident Data attribute, both sizes come from the non-resident header. For a
        /// resident one, RealSize is the content length and AllocatedSize keeps whatever FileName
        /// set. Each Data attribute seen overwrites RealSize.
        /// </summary>
        private void AddDataAttributeInformationsToEntry(int offset, byte[] mftEntry, int BytesPerCluster, FileEntry entry)
        {
            var nonResidentFlag = ByteOrderConverter.LittleEndianToLong(mftEntry, (int)MftAttributeHeaderOffsets.NonResidentFlag, offset);
            if (nonResidentFlag == 1)
            {
                //file is too big to store in one MFT-Entry
                entry.RealSize = ByteOrderConverter.LittleEndianToLong(mftEntry, (int)MftNonResidentAttributeHeaderOffsets.RealSizeOfAttribute, offset);
                entry.AllocatedSize = ByteOrderConverter.LittleEndianToLong(mftEntry, (int)
                MftNonResidentAttributeHeaderOffsets.AllocatedSizeOfAttribute, offset);
            }
            else
            {
                entry.RealSize = ByteOrderConverter.LittleEndianToLong(mftEntry, (int)MftResidentAttributeHeaderOffsets.LengthOfAttribute, offset);
            }
        }

        /// <summary>
        /// Resolves the content start the same way as the FileName case, then overwrites all three
        /// timestamps, the USN and the quota charge with no "already set" check.
        /// </summary>
        private void AddStandardInformationToEntry(int offset, byte[] mftEntry, FileEntry entry)
        {
            var id = entry.Id;
            var ntfsStandardInformationOffset = offset + (int)ByteOrderConverter.LittleEndianToLong(mftEntry, (int)MftResidentAttributeHeaderOffsets.OffsetToAttribute, offset);

            entry.LastAccessTime = ByteOrderConverter.NtfsFileTimeToDateTime((ulong)ByteOrderConverter.LittleEndianToLong(mftEntry, (int)MftAttributeStandardInformation.FileAccessTime, ntfsStandardInformationOffset));
            entry.CreationTime = ByteOrderConverter.NtfsFileTimeToDateTime((ulong)ByteOrderConverter.LittleEndianToLong(mftEntry, (int)MftAttributeStandardInformation.FileCreationTime, ntfsStandardInformationOffset));
            entry.ModificationTime = ByteOrderConverter.NtfsFileTimeToDateTime((ulong)ByteOrderConverter.LittleEndianToLong(mftEntry, (int)
            MftAttributeStandardInformation.FileModificationTime, ntfsStandardInformationOffset));
            entry.Usn = (ulong)ByteOrderConverter.LittleEndianToLong(mftEntry, (int)MftAttributeStandardInformation.UpdateSequenceNumber, ntfsStandardInformationOffset);
            entry.Quota = (ulong)ByteOrderConverter.LittleEndianToLong(mftEntry, (int)MftAttributeStandardInformation.QuotaCharged, ntfsStandardInformationOffset);
        }

        private void AddIndexAllocationToEntry(int offset, byte[] mftEntry, FileEntry entry)
        {
        }

        /// <summary>
        /// false accepts only records whose type field is 1 or 3. true accepts only 0. A value of 2
        /// is accepted by neither mode.
        /// </summary>
        public bool OnlyDeletedFiles { get; set; } = false;

        /// <summary>
        /// Returns null for anything that is not a usable named record: a missing FILE signature, a
        /// rejected type, or no FileName attribute all leave Name empty. Note that the buffer
        /// passed in is modified by the sequence fixup.
        /// </summary>
        private FileEntry GetFileEntryFromMftEntry(byte[] mftEntry, int bytesPerCluster)
        {
            var entry = new FileEntry();

            //check for FILE
            if (mftEntry[0] == 0x46 &&
                mftEntry[1] == 0x49 &&
                mftEntry[2] == 0x4c &&
                mftEntry[3] == 0x45)
            {

                var fileType = ByteOrderConverter.LittleEndianToLong(mftEntry, (int)Mft.FileType);

                if ((!OnlyDeletedFiles && (fileType == 1 || fileType == 3)) ||
                      (OnlyDeletedFiles && fileType == 0)
                    )
                {
                    ulong id = (ulong)ByteOrderConverter.LittleEndianToLong(mftEntry, (int)Mft.MftRecordNumber);
                    ulong seqNr = (ulong)ByteOrderConverter.LittleEndianToLong(mftEntry, (int)Mft.SequenceValue);
                    ushort updateSequenceNr = (ushort)ByteOrderConverter.LittleEndianToLong(mftEntry, (int)Mft.UpdateSequenceNumber);
                    char updateSequenceArr = (char)ByteOrderConverter.LittleEndianToLong(mftEntry, (int)Mft.UpdateSequenceArray);

                    // If the last two bytes of the first 512-byte sector equal the update sequence
                    // number, they are replaced by the value read from the update sequence array,
                    // restoring the original sector data in place. BitConverter uses machine byte
                    // order here.
                    byte[] bUpdateSequenceNr = System.BitConverter.GetBytes((char)updateSequenceNr);
                    if (mftEntry[510] == bUpdateSequenceNr[0] &&
                    mftEntry[511] == bUpdateSequenceNr[1]
                    )
                    {
                        byte[] uSN = System.BitConverter.GetBytes(updateSequenceArr);
                        mftEntry[510] = uSN[0];
                        mftEntry[511] = uSN[1];
                    }

                    // The sequence number is placed in the top 16 bits, above the record number,
                    // matching the layout of the parent reference read into ParentId. This lets
                    // the path builders find a parent by comparing ParentId with Id.
                    seqNr <<= 48;
                    entry.Id = id + seqNr;

                    entry.FileType = (int)ByteOrderConverter.LittleEndianToLong(mftEntry, (int)Mft.FileType);

                    // offset follows the current attribute header through the record. It starts at
                    // the first attribute and advances by each attribute's length from
                    // GetAttributesEx.
                    var offset = (int)ByteOrderConverter.LittleEndianToLong(mftEntry, (int)Mft.FirstAttribute);

                    var attributeList = GetAttributesEx(mftEntry);

                    foreach (var attr in GetAttributesEx(mftEntry))
                    {
                        if (attr.AttributeType == (int)AttributeType.FileName)
                        {
                            AddFileAttributeInformationsToEntry(offset, mftEntry, entry);
                        }
                        else if (attr.AttributeType == (int)AttributeType.StandardInformation)
                        {
                            AddStandardInformationToEntry(offset, mftEntry, entry);
                        }
                        else if (attr.AttributeType == (int)AttributeType.IndexAllocation)
                        {
                        }
                        else if (attr.AttributeType == (int)AttributeType.Data)
                        {
                            AddDataAttributeInformationsToEntry(offset, mftEntry, bytesPerCluster, entry);
                            continue;
                        }

                        offset += attr.Length;
                    }
                }
            }


            // Entries without a name are dropped by AddMftEntryToList, so null stands for a
            // skipped record.
            if (string.IsNullOrEmpty(entry.Name))
                return null;

            return entry;
        }

        /// <summary>
        /// Reads the boot sector, then the first MFT record, which describes the MFT itself. It
        /// locates that record's Data attribute and decodes its runs into absolute cluster
        /// positions that ScanInternal walks.
        /// </summary>
        private List<DataRun> GetMftFileDataruns(DiskReader reader)
        {
            var bootSector = reader.Read(0, 512);
            var mftSector = GetMftSectorFromBootSector(bootSector);

            var mftEntry = reader.Read(mftSector, 1024);

            var nonResidentAttributes = GetAttributesEx(mftEntry);
            // The lengths of all attributes before the first Data attribute add up to that
            // attribute's distance from the first attribute. Example: attributes of 96, 104 and 80
            // bytes put Data 280 bytes past FirstAttribute.
            int sizeOfResidentAttributes = nonResidentAttributes.TakeWhile(p => p.AttributeType != (int)AttributeType.Data).Sum(p => p.Length);

            int mftOffset = sizeOfResidentAttributes + (int)ByteOrderConverter.LittleEndianToLong(mftEntry, (int)Mft.FirstAttribute);

            return MFTDataRuns(mftEntry, mftOffset);
        }

        /// <summary>
        /// Both checks must pass, or ScanInternal returns an empty result instead of opening the
        /// disk.
        /// </summary>
        private bool IsScanable(string drive)
        {
            return IsNtfs(drive) && Privileges.HasBackupAndRestorePrivileges;
        }

        /// <summary>
        /// Scans each ready NTFS drive in turn and concatenates the results. It passes only the
        /// drive letter, so paths start with the upper-case letter from DriveInfo.Name.
        /// </summary>
        public List<FileEntry> ScanAll(bool includeRemovable = false)
        {
            var testData = new List<FileEntry>();
            var drives = DriveInfo.GetDrives();

            foreach (var drive in drives)
            {
                List<FileEntry> scanData = null;
                if (includeRemovable)
                {
                    // IsReady is tested before DriveFormat, because DriveInfo.DriveFormat throws
                    // for a drive that is not ready. Removable drives are included only when
                    // includeRemovable is set.
                    if ((drive.DriveType == DriveType.Fixed || drive.DriveType == DriveType.Removable) && drive.IsReady && drive.DriveFormat == "NTFS")
                    {
                        scanData = Scan(drive.Name[0].ToString());
                        testData.AddRange(scanData);
                    }
                }
                else
                {
                    if (drive.DriveType == DriveType.Fixed && drive.IsReady && drive.DriveFormat == "NTFS")
                    {
                        scanData = Scan(drive.Name[0].ToString());
                        testData.AddRange(scanData);
                    }
                }
            }

            return testData;
        }

        private TaskFactory _taskFactory = new TaskFactory();
        /// <summary>
        /// A 24-byte unmanaged buffer shared by every GetAttributes call on this instance. It is
        /// freed by Dispose, and GetAttributes must not run after that.
        /// </summary>
        private IntPtr _attributePtr = Marshal.AllocHGlobal(24);

        private static char[] _invalidChars = Path.GetInvalidPathChars();
        /// <summary>
        /// Returns false when the name contains any character from Path.GetInvalidPathChars.
        /// </summary>
        private static bool IsValidFilename(string testName)
        {
            if (testName.IndexOfAny(_invalidChars) >= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lower-cases the drive and strips one trailing volume separator, so "C:" becomes "c".
        /// "C:\" is only lower-cased to "c:\", because it does not end with ':'.
        /// </summary>
        private string NormaliseDrive(string drive)
        {
            drive = drive.ToLower();
            if (drive.EndsWith(Path.VolumeSeparatorChar.ToString()))
            {
                drive = drive.Remove(drive.Length - 1, 1);
            }
            return drive;
        }

        public List<FileEntry> Scan(string drive, string pathFilter)
        {
            drive = NormaliseDrive(drive);
            // A filter without the drive prefix is made absolute, so "Users" or "\Users" becomes
            // "c:\Users". A drive prefix in either case is given the normalised letter. The
            // comparison is case-sensitive against FullPath.
            pathFilter = !pathFilter.StartsWith(drive + Path.VolumeSeparatorChar, StringComparison.OrdinalIgnoreCase) ? drive + Path.VolumeSeparatorChar + Path.DirectorySeparatorChar + pathFilter.TrimStart(Path.DirectorySeparatorChar) : drive + pathFilter.Substring(drive.Length);
            // The whole drive is scanned and paths are built first, then filtered. Scan receives
            // the normalised lower-case letter, so FullPath starts with "c:\", the same prefix the
            // filter was given.
            return Scan(drive).FindAll(entry => entry.FullPath.StartsWith(pathFilter));
        }

        /// <summary>
        /// Returns the unfinished collection of parsed entries with no paths set. The queue lets
        /// the parallel run workers enqueue at the same time, and its order varies between runs.
        /// </summary>
        private IEnumerable<FileEntry> ScanInternal(string drive)
        {
            drive = NormaliseDrive(drive);
            var fileEntries = new ConcurrentQueue<FileEntry>();
            if (IsScanable(drive))
            {
                using (DiskReader reader = new DiskReader(drive))
                {
                    List<DataRun> dataRuns = GetMftFileDataruns(reader);

                    // Each run gets its own DiskReader, so the threads never share a seek
                    // position.
                    Parallel.ForEach(dataRuns, (DataRun dr) =>
                    {
                        using (DiskReader runReader = new DiskReader(drive))
                        {
                            // The seek is in sectors: a run at cluster 786432 with 8 sectors per
                            // cluster starts at sector 6291456.
                            runReader.Seek(dr.Place * runReader.SectorsPerCluster);

                            int pos = 0;
                            // Reads 1024-byte records until the bytes consumed cover the run's
                            // length in clusters. With 512-byte sectors and 8 sectors per cluster,
                            // a 2-cluster run stops after 8 records, when 8192/512/8 = 2. The
                            // do-while reads at least one record even for a zero-length run.
                            do
                            {
                                byte[] buffer = new byte[1024];
                                runReader.Read(buffer, 1024);
                                _off = dr.Place * runReader.SectorsPerCluster * runReader.BytesPerSector + pos; // actual offset (just for reference)
                                AddMftEntryToList(runReader, fileEntries, buffer);
                                pos += 1024;
                            } while (((pos / runReader.BytesPerSector) / runReader.SectorsPerCluster) < dr.Length);
                        }
                    });
                }
            }

            return fileEntries;
        }

        /// <summary>
        /// Builds every path before returning, using the first character of drive as written by the
        /// caller. Entries whose path could not be built stay in the list with Path unset.
        /// </summary>
        public List<FileEntry> Scan(string drive)
        {
            var fileEntries = ScanInternal(drive).ToList();
            CreatePaths(fileEntries, drive[0].ToString());

            return fileEntries;
        }

        /// <summary>
        /// The entries are parsed up front, but paths are built only as the result is enumerated.
        /// Entries whose path cannot be built are left out instead of being returned without a
        /// path.
        /// </summary>
        public IEnumerable<FileEntry> ScanEnumerable(string drive)
        {
            var fileEntries = ScanInternal(drive).ToList();
            return CreatePathsEnumerable(fileEntries, drive[0].ToString());
        }

        /// <summary>
        /// When true, duplicate Ids keep their first entry. When false, a duplicate makes path
        /// building throw.
        /// </summary>
        public bool IgnoreDuplicatedFileIds { get; set; } = false;

        /// <summary>
        /// Builds each entry's directory path by walking ParentId links upward. It reuses a
        /// parent's FullPath once that parent was already yielded, which saves walking the rest of
        /// the chain.
        /// </summary>
        private IEnumerable<FileEntry> CreatePathsEnumerable(List<FileEntry> entries, string drive)
        {
            Dictionary<ulong, FileEntry> lookUpTable;
            try
            {
                lookUpTable = entries.ToDictionary(p => p.Id, o => o);
            }
            catch (ArgumentException) when (IgnoreDuplicatedFileIds)
            {
                // Reached only when ToDictionary hit a duplicate key and duplicates are allowed.
                // The first entry with each Id is kept and later ones are ignored.
                lookUpTable = new Dictionary<ulong, FileEntry>();
                for (var i = 0; i < entries.Count; i++)
                {
                    if (!lookUpTable.ContainsKey(entries[i].Id))
                    {
                        lookUpTable.Add(entries[i].Id, entries[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                // The wrapper's Data["Entries"] carries the groups of entries that share an Id, so
                // the caller can see which records collided.
                var exception = new Exception("Problem generating the dictionary, probably same file id's", ex);
                var errorMessage = entries.GroupBy(x => x.Id).Where(g => g.Count() > 1).ToList();

                // The list is trimmed to 4 groups only when it holds more than 5, so 5 groups stay
                // 5 while 7 become 4.
                if (errorMessage.Count > 5)
                {
                    errorMessage = errorMessage.Take(4).ToList();
                }

                exception.Data.Add("Entries", errorMessage);

                throw exception;
            }


            foreach (var currentEntry in entries)
            {
                var entry = currentEntry;

                var pathBuilder = string.Empty;
                pathBuilder = entry.Name;

                // entry now refers to the parent. The walk stops when the parent is missing, or
                // when a record names itself as parent, so the root's own name is never prepended.
                while (lookUpTable.TryGetValue(entry.ParentId, out entry))
                {
                    if (entry.Id == entry.ParentId) break;

                    // The parent's full path already starts with the 3-character drive prefix,
                    // such as "c:\". That prefix is cut off here so it is not doubled when it is
                    // added again below. Example: "c:\Users\bob" plus "a.txt" gives
                    // "Users\bob\a.txt".
                    if (entry.Path != null)
                    {
                        pathBuilder = entry.FullPath + Path.DirectorySeparatorChar + pathBuilder;
                        // strip off drive letter
                        pathBuilder = pathBuilder.Substring(3);
                        break;
                    }
                    else
                    {
                        pathBuilder = entry.Name + Path.DirectorySeparatorChar + pathBuilder;
                    }
                }

                // A file at "c:\Users\a.txt" gets Path "c:\Users" plus a separator. A file in the
                // root gets "c:\", which already ends in a separator, hence the length-3 check.
                pathBuilder = drive + ":\\" + pathBuilder;

                try
                {
                    currentEntry.Path = ZlpPathHelper.GetDirectoryPathNameFromFilePath(pathBuilder);

                    if (currentEntry.Path.Count() != 3)
                        currentEntry.Path = string.Intern(currentEntry.Path + Path.DirectorySeparatorChar);
                }
                catch (Exception)
                {
                    // An entry whose path the helper rejects is not yielded at all.
                    continue;
                }

                yield return currentEntry;
            }

            // Runs only after the caller has enumerated the sequence to the end.
            GC.Collect();
        }

        /// <summary>
        /// Same lookup and duplicate handling as CreatePathsEnumerable, but each chain is walked
        /// all the way to the root, and every entry stays in the list.
        /// </summary>
        private void CreatePaths(List<FileEntry> entries, string drive)
        {
            Dictionary<ulong, FileEntry> lookUpTable;
            try
            {
                lookUpTable = entries.ToDictionary(p => p.Id, o => o);
            }
            catch (ArgumentException) when (IgnoreDuplicatedFileIds)
            {
                lookUpTable = new Dictionary<ulong, FileEntry>();
                for (var i = 0; i < entries.Count; i++)
                {
                    if (!lookUpTable.ContainsKey(entries[i].Id))
                    {
                        lookUpTable.Add(entries[i].Id, entries[i]);
                    }
                }

            }
            catch (Exception ex)
            {
                var exception = new Exception("Problem generating the dictionary, probably same file id's", ex);
                var errorMessage = entries.GroupBy(x => x.Id).Where(g => g.Count() > 1).ToList();

                if (errorMessage.Count > 5)
                {
                    errorMessage = errorMessage.Take(4).ToList();
                }

                exception.Data.Add("Entries", errorMessage);
                throw exception;
            }

            foreach (var currentEntry in entries)
            {
                var entry = currentEntry;

                var pathBuilder = string.Empty;
                pathBuilder = entry.Name;

                // Prepends each ancestor's name until the parent is missing or is its own parent.
                // For example, "a.txt" under "bob" under "Users" becomes "Users\bob\a.txt".
                while (lookUpTable.TryGetValue(entry.ParentId, out entry))
                {
                    if (entry.Id == entry.ParentId) break;

                    pathBuilder = entry.Name + Path.DirectorySeparatorChar + pathBuilder;
                }

                pathBuilder = drive + ":\\" + pathBuilder;

                try
                {
                    // If the helper throws, Path is left as it was and the entry remains in the
                    // list.
                    currentEntry.Path = ZlpPathHelper.GetDirectoryPathNameFromFilePath(pathBuilder) + Path.DirectorySeparatorChar;
                }
                catch (Exception)
                {

                }
            }

            GC.Collect();
        }

        /// <summary>
        /// The bytes-per-cluster argument is derived from the reader's geometry, for example 8 ×
        /// 512 = 4096. Records that parse to null are not queued.
        /// </summary>
        private void AddMftEntryToList(DiskReader reader, ConcurrentQueue<FileEntry> fileEntries, byte[] mftEntry)
        {
            var entry = GetFileEntryFromMftEntry(mftEntry, reader.SectorsPerCluster * reader.BytesPerSector);
            if (entry != null) fileEntries.Enqueue(entry);
        }

        /// <summary>
        /// One decoded NTFS data run: a length in clusters and a start cluster. The start is
        /// relative to the previous run until MFTDataRuns makes it absolute.
        /// </summary>
        public class DataRun
        {
            private Int64 _place;
            public Int64 Place
            {
                get
                {
                    return (_place);
                }
                set
                {
                    _place = value;
                }
            }

            private Int64 _length;
            public Int64 Length
            {
                get
                {
                    return (_length);
                }
            }

            private bool _isNegative;
            public bool IsNegative
            {
                get
                {
                    return (_isNegative);
                }
            }

            /// <summary>
            /// The low nibble of the header byte is the byte count of the length field, and the
            /// high nibble is the byte count of the start field. Header 0x31 followed by 40 00 00
            /// 0C gives a length of 64 clusters starting at cluster 0x0C0000 = 786432. If either
            /// nibble is above 8, the run is left at length 0 and start 0.
            /// </summary>
            public DataRun(byte[] buffer)
            {
                int lengthLength = buffer[0] % 16;
                int placeLength = buffer[0] / 16;
                if (lengthLength > 8 || placeLength > 8)
                    return;

                byte[] length = new byte[8];
                byte[] place = new byte[8];

                Array.Copy(buffer, 1, length, 0, lengthLength);
                Array.Copy(buffer, lengthLength + 1, place, 0, placeLength);

                _length = BitConverter.ToInt64(length, 0);
                // An 8-byte length with its top bit set would read as negative, and is clamped to
                // 0.
                if (_length < 0)
                    _length = 0;

                // Place holds the magnitude, with IsNegative marking the sign. A one-byte start of
                // 0xF0 gives 0xF0 ^ 0xFF = 0x0F, plus 1 = 16, negative. With no start bytes, Place
                // stays 0.
                if (placeLength > 0 && place[placeLength - 1] >= 0x80) // if most significant byte larger than 0x80, this is a negative number
                {
                    _place = BitConverter.ToInt64(place, 0);             // ..convert..
                    _place = (_place ^ ((Int64)Math.Pow(256, placeLength) - 1)) + 1; //..from 2's complement..
                    _isNegative = true;
                }
                else
                    _place = BitConverter.ToInt64(place, 0);
            }
        }

        private enum NtfsAttribute : uint
        {
            StandardInformation = 0x10000000,
            AttributeList = 0x20000000,
            FileName = 0x30000000,
            ObjectId = 0x40000000,
            SecurityDescripter = 0x50000000,
            VolumeName = 0x60000000,
            VolumeInformation = 0x70000000,
            Data = 0x80000000,
            IndexRoot = 0x90000000,
            IndexAllocation = 0xA0000000,
            Bitmap = 0xB0000000,
            ReparsePoint = 0xC0000000,
            EaInformation = 0xD0000000,
            Ea = 0xE0000000,

            //for all windows nt and win2k file systems
            LoggedUtilityStream = 0x00010000
        }

        /// <summary>
        /// Decodes the run list of the non-resident attribute at attributeOffset. It stops at the
        /// 0x00 terminator, at the end of the attribute, or at the end of the buffer, then turns
        /// relative starts into absolute ones.
        /// </summary>
        public List<DataRun> MFTDataRuns(byte[] buffer, int attributeOffset)
        {
            var dataRuns = new List<DataRun>();

            var dataRunOffset = (int)ByteOrderConverter.LittleEndianToLong(buffer, (int)MftNonResidentAttributeHeaderOffsets.OffsetToDataruns
                    , attributeOffset
                    );

            var length = ByteOrderConverter.LittleEndianToLong(buffer, (int)MftAttributeHeaderOffsets.Length, attributeOffset);

            while (attributeOffset + dataRunOffset >= 0 &&
                   attributeOffset + dataRunOffset < buffer.Length &&
                   buffer[attributeOffset + dataRunOffset] != 0x00)
            {
                byte breakdown = buffer[attributeOffset + dataRunOffset];
                // One header byte plus the two field sizes: header 0x31 means 1 + 1 + 3 = 5 bytes.
                int count = (breakdown % 0x10) + (breakdown / 0x10) + 1; // ..count number of bytes the data run is..

                // A run that would reach the attribute's declared length, or run past the buffer,
                // ends decoding. Runs already collected are still returned.
                if (dataRunOffset + count >= length || attributeOffset + dataRunOffset + count > buffer.Length)
                    break;  // should not occur..

                byte[] runBuffer = new byte[count];
                Array.Copy(buffer, attributeOffset + dataRunOffset, runBuffer, 0, count);  // ..and copy it to a buffer

                dataRuns.Add(new DataRun(runBuffer));

                dataRunOffset += count;
            }

            // Each start is added to the running absolute position. Starts of 786432 and then -16
            // become 786432 and 786416.
            Int64 place = 0;
            foreach (DataRun dataRun in dataRuns)
            {
                if (place != 0)
                {
                    dataRun.Place = place + (dataRun.IsNegative ? (dataRun.Place * -1) : dataRun.Place); // ..place value is relative to last data run..
                    place = dataRun.Place;
                }
                else
                    place = dataRun.Place;
            }

            return dataRuns;
        }

        /// <summary>
        /// Walks the attribute headers from the first one, recording each type and length. The list
        /// includes the end marker when it is reached. Walking stops at a non-positive length, at
        /// type -1, or once the offset passes 1000, which keeps the next 8-byte header read inside
        /// the 1024-byte record.
        /// </summary>
        private List<AttributeTypeAndLength> GetAttributesEx(byte[] buffer)
        {
            var attributes = new List<AttributeTypeAndLength>();

            int offset = (int)ByteOrderConverter.LittleEndianToLong(buffer, (int)Mft.FirstAttribute);
            AttributeTypeAndLength attributeStruct;

            do
            {

                attributeStruct = new AttributeTypeAndLength();

                // The end marker 0xFFFFFFFF becomes -1 when narrowed to int, which is the value
                // the loop condition tests for.
                attributeStruct.AttributeType = (int)ByteOrderConverter.LittleEndianToLong(buffer, (int)MftAttributeHeaderOffsets.AttributeType, offset);
                attributeStruct.Length = (int)ByteOrderConverter.LittleEndianToLong(buffer, (int)MftAttributeHeaderOffsets.Length, offset);

                attributes.Add(attributeStruct);

                if (attributeStruct.Length <= 0)
                    break;

                offset += attributeStruct.Length;
            } while (attributeStruct.AttributeType != -1 && offset <= 1000);

            return attributes;
        }

        /// <summary>
        /// Like GetAttributesEx, but it marshals a full 24-byte header into a structure through the
        /// shared unmanaged buffer at each offset.
        /// </summary>
        private List<MftResidentUnnamedAttributeHeader> GetAttributes(byte[] buffer)
        {
            var attributes = new List<MftResidentUnnamedAttributeHeader>();

            int fileAttributeCount = 0;

            int offset = (int)ByteOrderConverter.LittleEndianToLong(buffer, (int)Mft.FirstAttribute);
            MftResidentUnnamedAttributeHeader attributeStruct;
            do
            {

                attributeStruct = new MftResidentUnnamedAttributeHeader();
                try
                {
                    // If fewer than 24 bytes remain, Marshal.Copy throws. The default structure is
                    // then added, and its zero length ends the loop.
                    Marshal.Copy(buffer, offset, _attributePtr, 24);
                    attributeStruct = (MftResidentUnnamedAttributeHeader)Marshal.PtrToStructure(_attributePtr, attributeStruct.GetType());
                }
                catch (Exception)
                {

                }

                attributes.Add(attributeStruct);

                if (attributeStruct.Length <= 0)
                    break;

                offset += attributeStruct.Length;
                if (attributeStruct.AttributeType == (int)AttributeType.FileName)
                {
                    fileAttributeCount++;
                }
            } while (attributeStruct.AttributeType != -1 && offset <= 1000);

            return attributes;
        }

        #region IDisposable Members

        /// <summary>
        /// Releases the unmanaged buffer allocated when the instance was created.
        /// </summary>
        public void Dispose()
        {
            Marshal.FreeHGlobal(_attributePtr);
        }

        #endregion
    }
}
