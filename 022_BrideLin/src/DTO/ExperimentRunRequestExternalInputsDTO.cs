/*
 * Pairs the file name an input expects with the uploaded file's path.
 */
namespace BrideLin.DTO
{
    public class ExperimentRunRequestExternalInputsDTO
    {
        public string InputExpectedFileName { get; set; }
        public string InputUploadedFilePath { get; set; }
    }
}
