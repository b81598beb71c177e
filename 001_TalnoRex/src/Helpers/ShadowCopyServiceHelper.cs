using TalnoRex.VSSCopy;
using System;
using System.Collections.Generic;
using ZetaLongPaths;

namespace TalnoRex.Helpers
{
    public class ShadowCopyServiceHelper
    {
        /// <summary>
        /// Does create  a shadowcopy and copys the filepaths to the given destination via windows shadowcopy service(Vss)
        /// </summary>
        /// <param name="files">file paths that shall be copied to the destination</param>
        /// <param name="destination">path where to copy the given files </param>
        public void DoShadowCopy(List<ZlpFileInfo> files, string destination)
        {
            string driveName = files[0].FullName.Substring(0, 3);
            using (var vssCopy = new VSSCopyObject())
            {
                vssCopy.Setup(driveName);
                foreach (var sourceFile in files)
                {
                    // Each file is read from the snapshot, so files locked on the live volume can
                    // still be copied.
                    var path = vssCopy.GetSnapshotPath(sourceFile.FullName);
                    try
                    {
                        // A file that fails to copy is skipped silently. The remaining files are
                        // still copied.
                        Alphaleonis.Win32.Filesystem.File.Copy(path, destination + "\\" + sourceFile.Name);

                    }
                    catch (Exception)
                    {

                        
                    }
                }
            }

        }
    }
}
