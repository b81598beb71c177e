/*
 * Contract for the registration workflow of an application described by AppInformation: checking
 * whether registration is needed or already done, registering online or offline, sending an
 * activation link and reading the stored user.
 */
using AlbeLix.Models;

using PrinoTia.Model.Registration.Enums;
using PrinoTia.Model.Registration.Remote.Models;

using System.Globalization;

using System.Threading;
using System.Threading.Tasks;

namespace PrinoTia.Model.Interfaces
{
  public interface IRegistrationManager
  {
    Task<RegistrationStatus> RegisterProgramOnline(AppInformation appInformation, CultureInfo currentCultureInfo, CancellationToken cancellationToken, Models.User user = null);

    bool NeedsRegistration(AppInformation appInformation);

    bool GotRegisteredAlready(AppInformation appInformation);

    Task<SendActivationLinkResponse> SendActivationLink(Models.User user, AppInformation appInformation, CultureInfo cultureInfo, CancellationToken cancellationToken);

    void RegisterProgramOffline(AppInformation appInformation);

    Models.User GetUser();

    /// <summary>
    /// The days parameter sets the trial length, 30 when omitted.
    /// </summary>
    int GetDaysUntilProgramExpires(AppInformation _appInformation, int days = 30);
  }
}
