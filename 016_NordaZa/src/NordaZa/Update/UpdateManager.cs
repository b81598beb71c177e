/*
 * Decides and performs the launcher's update step. A download counts as ready when its folder
 * exists, has files and has no *.part file; the first plugin that accepts then applies it. When
 * the backup folder exists but the program folder does not, Revert restores the program folder by
 * moving the backup into its place.
 */
#region Using directives

using System.IO;
using System.Linq;
using NordaZa.UpdateRoutines.Plugin.Base.Configuration;
using NordaZa.Update.ApplyUpdate;

#endregion

namespace NordaZa.Update
{
  public class UpdateManager
  {
    private UpdateConfiguration _config;

    #region Constructor

    public UpdateManager(UpdateConfiguration config)
    {
      _config = config;
    }

    #endregion

    #region Public methods

    public bool UpdateReady()
    {
      var directory = new DirectoryInfo(_config.DownloadFolder);

      return directory.Exists && 
             !directory.GetFiles("*.part").Any() && 
             directory.GetFiles().Count() != 0;
    }

    internal void Revert()
    {
      // Directory.Move renames the backup folder, so no backup remains afterwards. It throws if
      // ProgramFolder exists, which ShouldBeReverted checks first.
      Directory.Move(_config.BackupFolder, _config.ProgramFolder);
    }

    internal bool ShouldBeReverted()
    {
      var rollbackDirectory = new DirectoryInfo(_config.BackupFolder);
      var programDirectory = new DirectoryInfo(_config.ProgramFolder);
      return rollbackDirectory.Exists && !programDirectory.Exists;
    }

    public void ApplyUpdate()
    {
      var factory = new ApplyUpdateFactory();
      var classes = factory.Create(_config);

      foreach (var applyUpdate in classes)
      {
        // Only the first plugin whose CanApplyUpdate is true runs; the rest are ignored.
        if (applyUpdate.CanApplyUpdate())
        {
          applyUpdate.ApplyUpdate();
          return;
        }
      }
    }

    #endregion
  }
}
