using DorvoTia.ShadowCopy;

namespace TalnoRex.VSSCopy
{
    /// <summary>
    /// A shadow copy of one volume: Setup(driveRoot), then GetSnapshotPath(path).
    /// </summary>
    public class VSSCopyObject : AlphaVssBackup
    {
    }
}
