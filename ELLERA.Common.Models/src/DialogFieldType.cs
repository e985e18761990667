namespace ELLERA.Common.Models {
  /// <summary>
  /// The control a dialog field is edited with.
  /// </summary>
  public enum DialogFieldType {
    Label = 0,
    EditText = 1,
    EditNumber = 2,
    Boolean = 3,
    DateTime = 4,
    PickerText = 5,
  }
}
