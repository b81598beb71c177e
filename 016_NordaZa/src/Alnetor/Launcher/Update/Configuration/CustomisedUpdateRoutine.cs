/*
 * Names the assembly, looked up in the download folder, that supplies custom apply-update plugins.
 */
namespace Alnetor.Launcher.Update.Configuration
{
  public class CustomisedUpdateRoutine
  {
    #region Public properties

    public string ApplyUpdateAssembly { get; set; }

    #endregion
  }
}
