/*
 * Exposes a read-only name with a settable selection flag.
 */
namespace ELLERA.Common.Models {
  public interface ISelectable {
    string Name { get; }
    bool IsSelected { get; set; }
  }
}
