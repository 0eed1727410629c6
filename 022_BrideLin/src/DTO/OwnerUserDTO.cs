/*
 * Holds only an owner user's name.
 */
namespace BrideLin.DTO
{
	#region DATAOBJECTS
    public class OwnerUserDTO
    {
        public string Name { get; set; }
    }
	#endregion
}
