/*
 * The user that UserContext.LoggedInUser holds through IUser: ids, names and the unlock code, all
 * settable.
 */
namespace ELLERA.Common.Models
{
    public class User : IUser
    {
        public int PersonId { get; set; }
        public string UserName { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string PreferredName { get; set; }
        public string FourDigitUnlockCode { get; set; }
    }
}
