/*
 * Holds the logged-in user, authentication and lock flags, practice number and system.
 */
namespace ELLERA.Common.Models {
  public interface IUserContext {
    IUser LoggedInUser { get; set; }
    bool IsAuthenticated { get; set; }
    bool IsLocked { get; set; }
    int Practice { get; set; }
    SystemEnum System { get; set; }
  }
}
