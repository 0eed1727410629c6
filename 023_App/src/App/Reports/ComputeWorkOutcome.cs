namespace App.Reports
{
    /// <summary>
    /// What a piece of assigned compute work means for the dispatcher: whether there was any work,
    /// whether it uses every core, and for experiment runs whether the server is running an
    /// experiment.
    /// </summary>
    internal enum ComputeWorkOutcome
    {
        /// <summary>
        /// No work was assigned.
        /// </summary>
        NoWork,

        /// <summary>
        /// The work uses all cores, so it runs without taking a single-core slot.
        /// </summary>
        MultiCore,

        /// <summary>
        /// The work is no experiment run, so it says nothing about a running experiment.
        /// </summary>
        ServerIsRunningExperimentNotSet,

        /// <summary>
        /// The experiment run's RunningExperiment value is "true".
        /// </summary>
        ServerIsRunningExperimentYes,

        /// <summary>
        /// The experiment run's RunningExperiment value is anything else.
        /// </summary>
        ServerIsRunningExperimentNo
    }
}
