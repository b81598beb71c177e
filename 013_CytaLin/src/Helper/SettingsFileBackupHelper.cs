using System;
using System.IO;
using CytaLin.Commons.Interfaces;

namespace AlbeLix.Helper
{
    /// <summary>
    /// Lives in CytaLin because it needs ICytaLin, which AlbeLix cannot reference.
    /// </summary>
    public static class SettingsFileBackupHelper
    {
        /// <summary>
        /// Moves a settings file that could not be loaded aside, to "Settings.json.yyyyMMddHHmmss.invalid",
        /// so the defaults can be saved in its place and the user's file is kept.
        /// </summary>
        public static string BackupInvalidSettingsFile(ICytaLin logger, string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return null;
                }
                var backupPath = path + "." + DateTime.Now.ToString("yyyyMMddHHmmss") + ".invalid";
                File.Move(path, backupPath);
                logger?.Info("Invalid settings file moved to " + backupPath);
                return backupPath;
            }
            catch (Exception ex)
            {
                logger?.Error("Backup of invalid settings file failed: " + path, ex);
                return null;
            }
        }
    }
}
