using System;

namespace GalteZa
{
    /// <summary>
    /// Idle is 0 and so is the default value. Exported is obsolete and still takes value 7.
    /// Cancelled is another name of Canceled; a submitted replication that completed, was cancelled
    /// or failed with an exception reports Completed, Canceled or Failed.
    /// </summary>
    public enum ExperimentationStatus
    {
        Idle,
        Pending,
        Running,
        Completed,
        Canceled,
        Failed,
        Warning,

        // Obsolete status retained for user source compatibility.
        [Obsolete]
        Exported,

        // A replication that the model halted before its end (the run's halt reason is set).
        Halted,
        Cancelled = Canceled,
        SubmittedReplicationComplete = Completed,
        SubmittedReplicationCancelled = Canceled,
        SubmittedReplicationException = Failed,
        UserTerminated = Halted
    }
}
