using System.Linq;

namespace BrideLin.DTO
{
    /// <summary>
    /// Group list row with a member count instead of member names.
    /// </summary>
    public class UserGroupSummaryDTO
    {
        /// <summary> Id from the API database</summary>
        public int Id { get; set; }

        /// <summary> Name of the group.  This is also the API roleName</summary>
        public string Name { get; set; }

        public string Description { get; set; }

        public int UserCount { get; set; }

        public string[] RoleNames { get; set; }
    }
}
