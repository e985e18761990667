/*
 * Lists medical-history field kinds; TextAnswer, Toggle and Bool alias existing values.
 */
namespace ELLERA.Common.Models {
  public enum MedHistoryFieldTypeEnum {
    YesNo = 0,
    Text = 1,
    Picker = 2,
    TextAnswer = Text,
    Toggle = YesNo,
    Bool = YesNo,
  }
}
