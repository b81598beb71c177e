// Stand-in for AlphaVSS (Alphaleonis.Win32.Vss, the .NET wrapper of the Volume Shadow Copy
// Service), which is not served here. Only the members this product calls. There is no shadow copy
// service on this machine: loading the implementation fails as AlphaVSS does where VSS is missing,
// so callers go on without a snapshot.
using System;

namespace Alphaleonis.Win32.Vss
{
    public enum VssSnapshotContext
    {
        Backup = 0
    }

    public enum VssBackupType
    {
        Full = 1
    }

    public class VssSnapshotProperties
    {
        public string SnapshotDeviceObject { get; set; }
    }

    public interface IVssImplementation
    {
        IVssBackupComponents CreateVssBackupComponents();
    }

    public interface IVssBackupComponents : IDisposable
    {
        void InitializeForBackup(string bcDocumentXml);
        void SetContext(VssSnapshotContext context);
        void SetBackupState(bool selectComponents, bool backupBootableSystemState, VssBackupType backupType, bool partialFileSupport);
        void GatherWriterMetadata();
        Guid StartSnapshotSet();
        Guid AddToSnapshotSet(string volumeName, Guid providerId);
        void PrepareForBackup();
        void DoSnapshotSet();
        VssSnapshotProperties GetSnapshotProperties(Guid snapshotId);
        void BackupComplete();
        void DeleteSnapshotSet(Guid snapshotSetId, bool forceDelete);
    }

    public static class VssUtils
    {
        public static IVssImplementation LoadImplementation()
        {
            throw new NotSupportedException("The Volume Shadow Copy Service is not available on this machine.");
        }
    }
}
