/*
 * Links an external input, by name and id, to an uploaded file and the file name the input
 * expects.
 */
namespace BrideLin.DTO
{
    public class ExperimentRunExternalInputInfoDTO
    {
        public string InputName { get; set; }
        public string InputFileName { get; set; }
        public string ExpectedFileName { get; set; }
        public int InputId { get; set; }
        public int InputFileId { get; set; }

    }
}
