namespace RecordExport
{
    /// <summary>
    /// How an expression record's time-based statistic is computed, kept in a record file as its
    /// integer value; the records name no value of it.
    /// </summary>
    internal enum TimeBasedStatisticsComputation
    {
    }
}
