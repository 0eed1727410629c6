namespace BrideLin.DTO
{
    /// <summary>
    /// Staged Experiment ResultList
    /// </summary>
    public class StagedExperimentResultListDTO
    {
        /// <summary>
        /// An experiment from the list of experiments
        /// </summary>
        public string Model
        {
            // Despite the summary, this holds the model name.
            get;
            set;
        }

        /// <summary>
        /// A list of experiments
        /// </summary>
        public string Experiments
        {
            // A single string, not an array, even though it names a list of experiments.
            get;
            set;
        }
    }
}
