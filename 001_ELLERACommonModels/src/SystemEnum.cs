namespace ELLERA.Common.Models {
  public enum SystemEnum {
    Medisoft = 1,
    Lytec = 2,
    Choice = 3,
  }
}
