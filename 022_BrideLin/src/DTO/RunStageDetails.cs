/*
 * Tracks a run's current stage and the progress of each of its six stages, from loading the model
 * through publishing.
 */
namespace BrideLin.DTO
{
    public class RunStageDetails
    {
        public ActiveRunStage ActiveStage { get; set; }

        /// <summary>
        /// Each stage starts with its own empty progress object, so these properties are non-null
        /// unless a caller sets one to null.
        /// </summary>
        public RunStageProgress LoadModelProgress { get; set; } = new RunStageProgress();

        public RunStageProgress ImportProgress { get; set; } = new RunStageProgress();

        public RunStageProgress RunReplicationsProgress { get; set; } = new RunStageProgress();

        public RunStageProgress RunPlanProgress { get; set; } = new RunStageProgress();

        public RunStageProgress ExportProgress { get; set; } = new RunStageProgress();

        public RunStageProgress PublishProgress { get; set; } = new RunStageProgress();
    }
}
