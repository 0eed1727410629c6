/*
 * Pairs a name with an array of file records for a project.
 */
namespace BrideLin.DTO
{
    public class OriginalProjectFileDTO
    {
        public string Name { get; set; }
        public FileInfoDTO[] ProjectFile { get; set; }
    }
}
