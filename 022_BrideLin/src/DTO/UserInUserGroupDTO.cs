using System.Linq;

namespace BrideLin.DTO
{
    /// <summary>
    /// A user row paired with a flag telling whether it belongs to the group in question.
    /// </summary>
    public class UserInUserGroupDTO
    {
        /// <summary> Id from the API database</summary>
        public int Id { get; set; }

        /// <summary> Name of the User</summary>
        public string Name { get; set; }

        public bool UserIsInGroup { get; set; }
    }
}
