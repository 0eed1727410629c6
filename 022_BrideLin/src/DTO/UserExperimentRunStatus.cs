namespace BrideLin.DTO
{
    public enum UserExperimentRunStatus
    {
        /// <summary>Ok to continue</summary>
        Continue = 0,

        /// <summary>Run cancelled due to license limit exceeded</summary>
        RunCancelled = 1,

        /// <summary>User has no license but was trying to run an experiment or analytics</summary>
        UserHasNoLicense = 2
    }
}
