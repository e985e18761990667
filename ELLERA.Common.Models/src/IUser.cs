/*
 * Describes a user by person id, login name, names and four-digit unlock code.
 */
namespace ELLERA.Common.Models {
  public interface IUser {
    int PersonId { get; set; }
    string UserName { get; set; }
    string LastName { get; set; }
    string FirstName { get; set; }
    string PreferredName { get; set; }
    string FourDigitUnlockCode { get; set; }
  }
}
