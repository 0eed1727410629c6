namespace BrideLin.DTO
{
    /// <summary>
    /// This represents a limited definition of an experiment run.
    /// </summary>
    public class ExperimentRunForReassignmentDTO
    {
        /// <summary>
        /// Holds only what is needed to move a run to another model: its id, the target model id
        /// and its name.
        /// </summary>
        public int ExperimentRunId { get; set; }
        public int ModelId { get; set; }
        public string Name { get; set; }
    }
}
