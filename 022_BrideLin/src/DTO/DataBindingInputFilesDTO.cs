/*
 * Describes one stored file version of a data binding input, tied back to it through InputID.
 */
namespace BrideLin.DTO
{
    public class DataBindingInputFilesDTO
    {
        public int InputID { get; set; }
        public int ID { get; set; }
        public string VersionName { get; set; }
        public bool IsDefault { get; set; }
        public string Creator { get; set; }
    }
}
