/*
 * Holds one stage's outcome and counts. All three values are nullable, so a stage can report no
 * outcome or no counts yet.
 */
namespace BrideLin.DTO
{
    public class RunStageProgress
    {
        public bool? IsSucceeded { get; set; }

        public int? Total { get; set; }

        public int? Completed { get; set; }
    }
}
