/*
 * Trial-period arithmetic on a ProgramRegistration, where days is the trial length in days, 30 by
 * default.
 */
using PrinoTia.Model.Models;

namespace PrinoTia.Model.Providers.Interfaces
{
  public interface ITrialCalculationProvider
  {
    int GetDaysUntilProgramExpires(ProgramRegistration programRegistration, int days = 30);

    int GetDaysSinceInstallation(ProgramRegistration programRegistration);

    bool HasProgramExpired(ProgramRegistration programRegistration, int days = 30);
  }
}
