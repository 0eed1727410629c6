namespace BrideLin.DTO
{
    public enum TimeframeType
    {
        /// <summary>
        /// Starts at one, so a zero value matches no timeframe type.
        /// </summary>
        Fixed = 1,
        Variable,

        /// <summary>
        /// Specifies to use the Start/End times from the plan. This option is only
        /// valid when requesting data from a PLAN (not any other type of experiment)
        /// </summary>
        PlanStartEnd,
    }
}
