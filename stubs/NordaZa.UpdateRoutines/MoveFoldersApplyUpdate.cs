// Stand-in for the plug-in NordaZa.UpdateRoutines.dll, which is not in the repo: the update routine
// the launcher loads from the download or program folder. Written from the launcher's calls.

#region Using directives

using System;
using System.IO;
using NordaZa.Update;
using NordaZa.UpdateRoutines.Plugin.Base.ApplyUpdate;
using NordaZa.UpdateRoutines.Plugin.Base.Configuration;

#endregion

namespace NordaZa.UpdateRoutines
{
  /// <summary>
  /// Moves the program folder to the backup folder and the download folder to the program
  /// folder; the backup is removed on success and moved back when the update fails.
  /// </summary>
  public class MoveFoldersApplyUpdate : IApplyUpdate
  {
    private UpdateConfiguration _config;

    #region Public methods

    public void Init(UpdateConfiguration configuration)
    {
      _config = configuration;
    }

    public bool CanApplyUpdate()
    {
      return new UpdateManager(_config).UpdateReady();
    }

    public void ApplyUpdate()
    {
      if (Directory.Exists(_config.BackupFolder))
        Directory.Delete(_config.BackupFolder, true);

      if (Directory.Exists(_config.ProgramFolder))
        Directory.Move(_config.ProgramFolder, _config.BackupFolder);

      try
      {
        Directory.Move(_config.DownloadFolder, _config.ProgramFolder);
      }
      catch (Exception)
      {
        // revert: the old program goes back in place
        if (Directory.Exists(_config.BackupFolder) && !Directory.Exists(_config.ProgramFolder))
          Directory.Move(_config.BackupFolder, _config.ProgramFolder);
        return;
      }

      if (Directory.Exists(_config.BackupFolder))
        Directory.Delete(_config.BackupFolder, true);
    }

    #endregion
  }
}
