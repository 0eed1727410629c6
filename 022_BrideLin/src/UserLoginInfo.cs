/*
 * Holds a user ID, its login info, and active and scheduler flags.
 */
namespace BrideLin
{
    public class UserLoginInfo
    {
        public string UserId { get; set; }
        public string LoginInfo { get; set; }
        public bool IsActive { get; set; }
        public bool IsScheduler { get; set; }
    }
}
