using System;

namespace GalteZa
{
    /// <summary>
    /// Idle is 0 and so is the default value. Exported is obsolete and still takes value 7.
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
        Exported
    }
}
