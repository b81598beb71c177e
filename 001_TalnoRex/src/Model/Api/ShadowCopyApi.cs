/*
 * Holds up to two volume snapshots, one for the source volume and one for the sink volume, and
 * maps live file paths to their snapshot copies. Setup runs on a background task and must finish
 * before GetBackupedFile can return anything. Stop disposes whatever snapshots exist.
 */
using System;
using System.Threading.Tasks;
using DorvoTia.ShadowCopy;
using DorvoTia.Util;
using CytaLin;
using ZetaLongPaths;

namespace TalnoRex.Model.Api
{
    public class ShadowCopyApi
    {
        private AlphaVssBackup SourceBackup { get; set; }
        private AlphaVssBackup SinkBackup { get; set; }

        public void Stop()
        {

            SourceBackup?.Dispose();
            SinkBackup?.Dispose();
        }

        public async Task SetupWithShadowCopyBackup(string sourcePath, string sinkPath = null)
        {
            await Task.Factory.StartNew(() =>
            {
                try
                {
                    SourceBackup = new AlphaVssBackup();
                    SourceBackup?.Setup(PathUtil.GetVolume(sourcePath));

                    // No sink snapshot is made when there is no sink or it shares the source's
                    // volume; only the source snapshot then exists.
                    if (string.IsNullOrWhiteSpace(sinkPath) || PathUtil.GetVolume(sourcePath) == PathUtil.GetVolume(sinkPath))
                        return;

                    SinkBackup = new AlphaVssBackup();
                    if (SourceBackup.GetSnapShotVolume() != PathUtil.GetVolume(sinkPath))
                    {
                        SinkBackup?.Setup(PathUtil.GetVolume(sinkPath));
                    }
                }
                catch (Exception)
                {
                    // On any failure both snapshots are disposed and cleared, so later lookups
                    // find no match and files are not redirected.
                    SourceBackup?.Dispose();
                    SinkBackup?.Dispose();
                    SourceBackup = null;
                    SinkBackup = null;
                }
            });
        }

        private AlphaVssBackup GetMatchingBackup(string path)
        {
            // The source snapshot is tried first; a path whose volume matches neither snapshot
            // gets null.
            if (SourceBackup?.GetSnapShotVolume() != null && SourceBackup.GetSnapShotVolume() == PathUtil.GetVolume(path))
                return SourceBackup;
            if (SinkBackup?.GetSnapShotVolume() != null && SinkBackup.GetSnapShotVolume() == PathUtil.GetVolume(path))
                return SinkBackup;

            return null;
        }

        public ZlpFileInfo GetBackupedFile(ZlpFileInfo file)
        {
            try
            {
                // With no matching snapshot the null result throws here; the catch logs it and
                // returns null.
                var snapshotPath = GetMatchingBackup(file.FullName).GetSnapshotPath(file.FullName);
                return new ZlpFileInfo(snapshotPath);
            }
            catch (Exception ex)
            {
                Log.Instance.Error("ShadowCopyApi: GetBackupedFile - ", ex);
                return null;
            }
        }
    }
}
