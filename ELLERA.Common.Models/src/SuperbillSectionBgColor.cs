/*
 * Holds a section background color as separate red, green, blue integers.
 */
namespace ELLERA.Common.Models {
  public struct SuperbillSectionBgColor {
    public int Red;
    public int Green;
    public int Blue;
  }
}
