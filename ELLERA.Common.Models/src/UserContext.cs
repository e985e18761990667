/*
 * The session of the signed-in user. LoggedInUser starts as an empty User, so screens that read
 * the user's name before login or after logout get blanks rather than a null.
 */
namespace ELLERA.Common.Models
{
    public class UserContext : IUserContext
    {
        public IUser LoggedInUser { get; set; } = new User();
        public bool IsAuthenticated { get; set; }
        public bool IsLocked { get; set; }
        public int Practice { get; set; }
        public SystemEnum System { get; set; }
    }
}
