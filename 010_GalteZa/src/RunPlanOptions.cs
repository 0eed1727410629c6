namespace GalteZa
{
    /// <summary>
    /// Options for running a plan.
    /// </summary>
    public class RunPlanOptions
    {
        public RunPlanOptions()
        {
        }

        /// <summary>
        /// One instance is shared and mutable, so setting AllowDesignErrors here changes the
        /// default for every caller.
        /// </summary>
        public static readonly RunPlanOptions Default = new RunPlanOptions();

        /// <summary>
        /// Indicates whether to allow run the plan if there are design errors in the model
        /// Default value is false.
        /// </summary>
        public bool AllowDesignErrors
        {
            get; set;
        }
    }
}
