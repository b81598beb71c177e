/*
 * Contract for checking whether an email address is acceptable.
 */
using System.Net.Mail;
using System.Security.Cryptography;

namespace PrinoTia.Model.Providers.Interfaces
{
  public interface IEmailValidationProvider
  {
    bool IsEmailValid(string email);
  }
}
