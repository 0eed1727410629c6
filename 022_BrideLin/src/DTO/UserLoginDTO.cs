namespace BrideLin.DTO
{
    /// <summary>
    /// Login lookup result; LoginInfo can hold either username or email.
    /// </summary>
    public class UserLoginDTO
    {
        /// <summary>
        /// Name of the User.  This is the Username.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Username or Email
        /// </summary>
        public string LoginInfo {  get; set; }
        /// <summary>
        /// Whether the ID is active in the API 
        /// </summary>
        public bool IsActive { get; set; }
        /// <summary>
        /// Mirrors IsScheduler on the user profile.
        /// </summary>
        public bool IsScheduler { get; set; }
    }
}
