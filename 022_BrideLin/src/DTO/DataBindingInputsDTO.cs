/*
 * Describes one data binding input of a model, keyed by ID and linked to its model through
 * ModelID.
 */
namespace BrideLin.DTO
{
	#region DATAOBJECTS
    public class DataBindingInputsDTO
    {
        public int ModelID { get; set; }
        public int ID { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string FileName { get; set; }
        public string Creator { get; set; }
    }
	#endregion
}
