namespace ELLERA.Common.Models {
  /// <summary>
  /// The kind of one field of a charge section, as the charge screens group and post them.
  /// </summary>
  public enum ChargeSectionFieldType {
    Diagnosis = 0,
    Procedure = 1,
    FreeText = 2,
    CannedText = 3,
    Url = 4,
    Timer = 5,
  }
}
