/*
 * Wraps one user id string in its own object.
 */
namespace BrideLin.DTO
{
    public class UserIdForSharing
    {
        public string UserId { get; set; }
    }
}
