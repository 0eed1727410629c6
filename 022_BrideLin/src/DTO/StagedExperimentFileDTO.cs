namespace BrideLin.DTO
{
    /// <summary>
    /// Staged Experiment
    /// </summary>
    public class StagedExperimentFileDTO
    {
        /// <summary>
        /// StagedId
        /// </summary>
        public string StagedId
        {
            // Id for the staged upload, used in later requests to refer back to it.
            get;
            set;
        }

        /// <summary>
        /// Staged models
        /// </summary>
        public string[] ModelNames
        {
            get;
            set;
        }

        /// <summary>
        /// Experiment result list
        /// </summary>
        public StagedExperimentResultListDTO[] ExperimentResultList
        {
            // Lists the experiments for each staged model.
            get;
            set;
        }

        /// <summary>
        /// Staged File Path (Experiment)
        /// </summary>
        public string FilePath
        {
            // Server-side path of the staged file.
            get;
            set;
        }
    }
}
