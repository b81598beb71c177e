/*
 * Local store of program registrations, looked up by app id and version, and of the local user and
 * their email address.
 */
using PrinoTia.Model.Models;

namespace PrinoTia.Model.Registration.Local.Interfaces
{
  public interface ILocalRegistrationService
  {
    ProgramRegistration GetProgramRegistration(int appId, double versionNumber);

    bool HasLocalUserEmail();

    string GetLocalUserEmail();

    bool IsMajorVersionActivated(int AppId, double versionNumber);

    void AddProgramRegistration(ProgramRegistration registration);

    void UpdateProgramRegistration(ProgramRegistration registration);

    User GetLocalUser();

    void SetLocalUser(User user);
  }
}
