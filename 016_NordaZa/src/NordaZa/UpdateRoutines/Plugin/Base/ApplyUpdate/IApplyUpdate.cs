#region Using directives

using NordaZa.UpdateRoutines.Plugin.Base.Configuration;

#endregion

namespace NordaZa.UpdateRoutines.Plugin.Base.ApplyUpdate
{
  /// <summary>
  /// An update routine of a plug-in assembly; the launcher creates every public implementation,
  /// calls Init and runs the first one that can apply the update.
  /// </summary>
  public interface IApplyUpdate
  {
    void Init(UpdateConfiguration configuration);

    bool CanApplyUpdate();

    void ApplyUpdate();
  }
}
