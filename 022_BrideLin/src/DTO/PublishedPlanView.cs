namespace BrideLin.DTO
{
    /// <summary>
    /// Indicates whether a published plan view is a dashboard, report, table,
    /// gantt, or log.
    /// </summary>
    public enum PublishedPlanView
    {
        /// <summary>
        /// No explicit values, so the numbers follow declaration order and reordering changes them.
        /// </summary>
        Dashboards,
        Reports,
        Tables,
        Gantts,
        Logs
    }
}
