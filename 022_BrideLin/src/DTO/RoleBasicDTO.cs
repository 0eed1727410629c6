/*
 * Summarizes a role without its permissions: id, name, description and whether it is built in.
 */
namespace BrideLin.DTO
{
    public class RoleBasicDTO
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsBuiltIn { get; set; }
    }
}
