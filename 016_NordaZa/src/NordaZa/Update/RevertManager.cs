/*
 * Holds the update settings. Ready reports whether the program folder exists, is non-empty and has
 * no *.backup files. Apply runs the first plugin from ApplyUpdateFactory whose CanApplyUpdate
 * returns true.
 */
#region Using directives

using System.IO;
using System.Linq;
using NordaZa.UpdateRoutines.Plugin.Base.Configuration;
using NordaZa.Update.ApplyUpdate;

#endregion

namespace NordaZa.Update
{
  public class RevertManager
  {
    private UpdateConfiguration _config;

    #region Constructor

    public RevertManager(UpdateConfiguration config)
    {
      _config = config;
    }

    #endregion

    #region Public methods

    public bool Ready()
    {
      var directory = new DirectoryInfo(_config.ProgramFolder);

      return directory.Exists &&
             !directory.GetFiles("*.backup").Any() &&
             directory.GetFiles().Count() != 0;
    }

    public void Apply()
    {
      var factory = new ApplyUpdateFactory();
      var classes = factory.Create(_config);

      foreach (var applyUpdate in classes)
      {
        // At most one plugin runs; when none accepts, Apply does nothing.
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
