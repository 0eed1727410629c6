/*
 * Links a role to the ids of the users and user groups assigned to it.
 */
namespace BrideLin.DTO
{
    public class RoleDetailsDTO
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int[] UserIds { get; set; }

        public int[] UserGroupIds { get; set; }
    }
}
