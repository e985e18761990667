/*
 * Lists superbill field kinds; CannedText and Url reuse PredefinedText's and URL's values.
 */
namespace ELLERA.Common.Models {
  public enum SuperbillFieldType {
    Diagnosis = 0,
    Procedure = 1,
    FreeText = 2,
    PredefinedText = 3,
    URL = 4,
    SelectList = 5,
    Timer = 6,
    CannedText = PredefinedText,
    Url = URL,
  }
}
