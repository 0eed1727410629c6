/*
 * Pairs a published plan's name with the files of its project.
 */
namespace BrideLin.DTO
{
    public class PublishedPlanProjectDTO
    {
        public string Name { get; set; }

        public FileInfoDTO[] ProjectFile { get; set; }

    }
}
