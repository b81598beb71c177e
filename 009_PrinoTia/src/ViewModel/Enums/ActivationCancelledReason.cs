/*
 * Why waiting for activation ended, with None as zero.
 */
namespace PrinoTia.ViewModel.Enums
{
  public enum ActivationCancelledReason
  {
    None = 0,
    ChangeEmailAddress = 1,
    ResendEmail = 2,
    Error = 3
  }
}
