/*
 * Pairs one data binding input with the file version chosen for it; SelectedFileID is nullable, so
 * the record can exist with no file chosen.
 */
namespace BrideLin.DTO
{
	#region DATAOBJECTS
    public class DataBindingInputFileSelectionDTO
    {
        public int InputID { get; set; }
        public string InputName { get; set; }
        public string InputDisplayName { get; set; }
        public string InputFileName { get; set; }
        public int? SelectedFileID { get; set; }
        public string SelectedFileVersion { get; set; }
    }
	#endregion
}
