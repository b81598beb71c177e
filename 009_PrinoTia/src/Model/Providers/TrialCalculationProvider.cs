/*
 * Computes trial progress from a registration's first launch date by counting whole UTC calendar
 * days up to the injected clock's date, then derives the remaining days and expiry from that
 * count.
 */
using PrinoTia.Helper;
using PrinoTia.Model.Models;
using PrinoTia.Model.Providers.Interfaces;

namespace PrinoTia.Model.Providers
{
  public class TrialCalculationProvider : ITrialCalculationProvider
  {
    private IRegistrationTimeProvider _registrationTimeProvider;
    public TrialCalculationProvider(IRegistrationTimeProvider registrationTimeProvider)
    {
      Guard.ThrowIfNull(registrationTimeProvider, "registrationTimeProvider");
      _registrationTimeProvider = registrationTimeProvider;
    }
    public int GetDaysUntilProgramExpires(ProgramRegistration programRegistration, int days = 30)
    {
      int daysPast = GetDaysSinceInstallation(programRegistration);

      return days - daysPast;
    }

    public int GetDaysSinceInstallation(ProgramRegistration programRegistration)
    {
      // Without a registration the count is 0, so the full trial remains and the program has not
      // expired.
      if (programRegistration == null)
        return 0;

      var firstStartedDay = programRegistration.FirstLaunchDateTime.ToUniversalTime().Date;
      var today = _registrationTimeProvider.UtcNow().Date;

      var daysPast = today - firstStartedDay;
      return daysPast.Days;
    }

    public bool HasProgramExpired(ProgramRegistration programRegistration, int days = 30)
    {
      int daysPast = GetDaysSinceInstallation(programRegistration);

      // Expired only once past the last day: with days 30, day 30 gives 0 and is still valid, and
      // day 31 gives -1.
      return days - daysPast < 0;
    }
  }
}
