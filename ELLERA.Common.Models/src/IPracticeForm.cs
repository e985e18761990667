/*
 * Exposes a form's name and a settable flag for accepting it.
 */
namespace ELLERA.Common.Models {
  public interface IPracticeForm {
    string FormName { get; set; }
    bool AcceptForm { get; set; }
  }
}
