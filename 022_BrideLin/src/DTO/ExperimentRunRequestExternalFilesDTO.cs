/*
 * Names an external file by its path relative to the project.
 */
namespace BrideLin.DTO
{
    public class ExperimentRunRequestExternalFilesDTO
    {
        public string LocalProjectRelativeFilePath { get; set; }
    }
}
