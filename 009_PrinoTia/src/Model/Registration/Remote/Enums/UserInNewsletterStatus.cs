/*
 * Possible answers to asking whether a user's email is in the newsletter, ranging from validation
 * and token errors to Ok.
 */
namespace PrinoTia.Model.Registration.Remote.Enums
{
  public enum UserInNewsletterStatus
  {
    InvalidInformation = 0,
    InvalidAccessToken = 1,
    EmailBlacklisted = 2,
    NotInNewsletter = 3,
    TooManyRequests = 4,
    ServerError = 5,
    Ok = 6,
    AccessTokenMissing = 7,
    ServerInMaintenance = 8,
    UnexpectedError = 9
  }
}
