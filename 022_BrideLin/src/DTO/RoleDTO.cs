/*
 * Describes a role with its permission names and whether it is built in.
 */
namespace BrideLin.DTO
{
    public class RoleDTO
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string[] Permissions { get; set; }

        public bool IsBuiltIn { get; set; }
    }
}
