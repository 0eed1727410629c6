/*
 * Pairs an owner group id with its name.
 */
namespace BrideLin.DTO
{
	#region DATAOBJECTS
    public class OwnerGroupDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
	#endregion
}
