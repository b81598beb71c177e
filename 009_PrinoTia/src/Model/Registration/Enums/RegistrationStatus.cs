/*
 * Outcome of a registration attempt, with Registered as the zero value.
 */
namespace PrinoTia.Model.Registration.Enums
{
  public enum RegistrationStatus
  {
    Registered = 0,
    WaitingForActivation = 1,
    Unregistered = 2
  }
}
