/*
 * Lists a role with a flag showing whether a given user holds it.
 */
namespace BrideLin.DTO
{
    public class UserRoleDTO
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool UserIsInRole { get; set; }
    }
}
