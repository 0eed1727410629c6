/*
 * Lists a role with a flag showing whether a given user group holds it.
 */
namespace BrideLin.DTO
{
    public class UserGroupRoleDTO
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool GroupIsInRole { get; set; }
    }
}
