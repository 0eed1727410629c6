/*
 * Describes a default role and derives a one-bit flag from its id.
 */
namespace BrideLin
{
	public class DefaultRoleInfo
	{
		public string Name { get; set; }
        public int Id { get; set; }
        public int BitFlag {
            // Id -1 gives 1 << 0 = 1; Id -3 gives 1 << 2 = 4.
            get { return (1 << (-Id - 1)); }
        }
		public PermissionEnum[] Permissions { get; set; }
		public string Description { get; set; } = string.Empty;
    }
}
