namespace NordaZa.UpdateRoutines.Plugin.Base.Configuration
{
  /// <summary>
  /// The launcher settings, read from Launcher.cfg (XML) next to NordaZa.exe. Empty folders are
  /// filled by the launcher below CommonApplicationData\SubFolder; "{NordaZaPath}" stands for the
  /// launcher's own folder.
  /// </summary>
  public class UpdateConfiguration
  {
    #region Public properties

    public string SubFolder { get; set; } = "NordaZa";

    public string DownloadFolder { get; set; }

    public string BackupFolder { get; set; }

    public string ProgramFolder { get; set; }

    public string ExecutablePath { get; set; }

    public string LaunchingExecutable { get; set; } = "";

    public string LauncherFolder { get; set; }

    #endregion
  }
}
