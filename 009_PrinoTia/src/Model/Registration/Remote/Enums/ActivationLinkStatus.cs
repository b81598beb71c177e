/*
 * Possible results of a request to create an activation link.
 */
namespace PrinoTia.Model.Registration.Remote.Enums
{
  public enum ActivationLinkStatus
  {
    InvalidInformation = 0,
    InvalidAccessToken = 1,
    TooManyRequests = 2,
    ServerError = 3,
    Created = 4
  }
}
