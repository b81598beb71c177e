namespace PrinoTia.Model.Enums
{
  public enum PrinoTiaTypeEnum
  {
    Default = 0,
    MelvaLio = 1,
  }
}
