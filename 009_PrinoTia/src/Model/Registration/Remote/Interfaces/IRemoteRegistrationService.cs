/*
 * Remote calls of the registration workflow: checking an email address's newsletter membership and
 * sending an activation link to a user, both for a given application and culture and both
 * cancellable.
 */
using AlbeLix.Models;

using PrinoTia.Model.Models;
using PrinoTia.Model.Registration.Remote.Models;

using System.Globalization;

using System.Threading;
using System.Threading.Tasks;

namespace PrinoTia.Model.Registration.Remote.Interfaces
{
  public interface IRemoteRegistrationService
  {
    Task<IsUserInNewsletterResponse> IsUserInNewsletter(string eMail, AppInformation appInformation, CultureInfo cultureInfo, CancellationToken cancellationToken);

    Task<SendActivationLinkResponse> SendActivationLink(User user, AppInformation appInformation, CultureInfo cultureInfo, CancellationToken cancellationToken);
  }
}
