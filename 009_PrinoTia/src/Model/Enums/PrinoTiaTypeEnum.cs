/*
 * Distinguishes four registration kinds, with Default as the zero value.
 */
namespace PrinoTia.Model.Enums
{
  public enum PrinoTiaTypeEnum
  {
    Default = 0,
    MelvaLio = 1,
    LiteRegistration = 2,
    OptionalRegistration = 3,
  }
}
