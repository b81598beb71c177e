/*
 * Launcher entry point. It loads the update settings, or uses defaults, and resolves every folder
 * path. It then either applies a complete pending download or restores the backup folder, and
 * finally starts the target executable with its own arguments re-quoted. FillDefaults has to run
 * before UpdateManager is built, since every check that manager makes reads the resolved paths.
 */
#region Using directives

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using NordaZa.UpdateRoutines.Plugin.Base.Configuration;
using NordaZa.Update;
using Alnetor.Launcher.Update.Configuration;

#endregion

namespace NordaZa
{
	public class Program
	{
    #region Private methods

    private static void Main(string[] args)
    {
      // Load yields null when Launcher.cfg is missing or unreadable, so a default object is used
      // instead.
      var configuration = new ConfigurationManager<UpdateConfiguration>().Load() ?? new UpdateConfiguration();
      FillDefaults(ref configuration);

      var manager = new UpdateManager(configuration);
      // A ready update takes precedence; restoring the backup is only considered when no complete
      // download is waiting.
      if (manager.UpdateReady())
      {
        manager.ApplyUpdate();
      }
      else if (manager.ShouldBeReverted())
      {
        manager.Revert();
      }

      // If nothing is at the executable path after the update steps, the launcher exits without
      // starting anything.
      if (!File.Exists(configuration.ExecutablePath))
        return;

      // Each argument is quoted as needed and joined with single spaces, so the child parses the
      // same argument list. For example, the arguments a and b c become: a "b c".
      System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
      {
        FileName = configuration.ExecutablePath,

        Arguments = args.Length > 0 ? args.Select(QuoteArgument).Aggregate((current, s) => current + " " + s) : ""
      });
    }

    /// <summary>
    /// Five paths follow one rule. A blank value gets a default under CommonApplicationData plus
    /// SubFolder. Otherwise every {NordaZaPath} token is replaced by the launcher's folder, so
    /// "{NordaZaPath}\App" with the launcher in C:\L becomes C:\L\App.
    /// </summary>
    private static void FillDefaults(ref UpdateConfiguration configuration)
    {
      if (string.IsNullOrWhiteSpace(configuration.DownloadFolder))
      {
        configuration.DownloadFolder = Path.Combine(
          Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
          configuration.SubFolder, "Download");
      }
      else
      {
        configuration.DownloadFolder = configuration.DownloadFolder.Replace("{NordaZaPath}", GetNordaZaPath());
      }

      if (string.IsNullOrWhiteSpace(configuration.BackupFolder))
      {
        configuration.BackupFolder = Path.Combine(
          Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
          configuration.SubFolder, "Backup");
      }
      else
      {
        configuration.BackupFolder = configuration.BackupFolder.Replace("{NordaZaPath}", GetNordaZaPath());
      }

      if (string.IsNullOrWhiteSpace(configuration.ProgramFolder))
      {
        configuration.ProgramFolder = Path.Combine(
          Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
          configuration.SubFolder, "Program");
      }
      else
      {
        configuration.ProgramFolder = configuration.ProgramFolder.Replace("{NordaZaPath}", GetNordaZaPath());
      }

      // The default executable path uses the literal Program subfolder, not ProgramFolder, so a
      // customised ProgramFolder does not move it.
      if (string.IsNullOrWhiteSpace(configuration.ExecutablePath))
      {
        configuration.ExecutablePath = Path.Combine(
         Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
         configuration.SubFolder, "Program", configuration.LaunchingExecutable);
      }
      else
      {
        configuration.ExecutablePath = configuration.ExecutablePath.Replace("{NordaZaPath}", GetNordaZaPath());
      }

      if (string.IsNullOrWhiteSpace(configuration.LauncherFolder))
      {
        configuration.LauncherFolder = Path.Combine(
         Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
         configuration.SubFolder);
      }
      else
      {
        configuration.LauncherFolder = configuration.LauncherFolder.Replace("{NordaZaPath}", GetNordaZaPath());
      }
    }

    /// <summary>
    /// Quotes one argument so that the standard Windows command-line parsing reads it back
    /// unchanged; an empty argument becomes "".
    /// </summary>
    private static string QuoteArgument(string arg)
    {
      if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
        return arg;

      var result = new StringBuilder("\"");
      var backslashes = 0;
      foreach (var c in arg)
      {
        // Backslashes are only counted here; how many to emit depends on the character that
        // follows them.
        if (c == '\\')
        {
          backslashes++;
          continue;
        }

        // Before a quote, each pending backslash is doubled and one more escapes the quote, so
        // a\"b becomes "a\\\"b". Before any other character they are copied literally.
        result.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
        backslashes = 0;
        result.Append(c);
      }

      // Trailing backslashes are doubled so the closing quote is not escaped: C:\x y\ becomes
      // "C:\x y\\".
      result.Append('\\', backslashes * 2);
      result.Append('"');
      return result.ToString();
    }

    /// <summary>
    /// Without an entry assembly, which happens when the process was started from unmanaged code,
    /// the AppDomain base directory is used instead.
    /// </summary>
    private static string GetNordaZaPath()
    {
      var appAssembly = Assembly.GetEntryAssembly();
      if (appAssembly == null)
      {
        return AppDomain.CurrentDomain.BaseDirectory;
      }

      return Path.GetDirectoryName(appAssembly.Location);
    }
    #endregion
  }
}
