using System.Linq;

namespace BrideLin.DTO
{
    /// <summary>
    /// Group detail with role and trait objects instead of bare names.
    /// </summary>
    public class UserGroupDetailsDTO
    {
        /// <summary> Id from the API database</summary>
        public int Id { get; set; }

        /// <summary> Name of the group.  
        /// This is also the API roleName</summary>
        public string Name { get; set; }

        public string Description { get; set; }

        public RoleBasicDTO[] Roles { get; set; }

        public UserGroupTraitBasicDTO[] Traits { get; set; }
    }
}
