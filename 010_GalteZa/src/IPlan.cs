/*
 * Entry point for plan runs and their results: methods start a plan run or a risk analysis, and
 * properties expose the typed logs, target results and an enumeration of exportable logs.
 */
using System.Collections.Generic;

namespace GalteZa
{
  public interface IPlan
  {
    /// <summary>
    /// The parameterless overload carries an Obsolete attribute that names RunPlan(RunPlanOptions)
    /// as its replacement, so calling it compiles with a warning.
    /// </summary>
    [System.Obsolete("This method has been deprecated. Use RunPlan(RunPlanOptions options) instead.")]
    void RunPlan();
    void RunPlan(RunPlanOptions options);
    void RunRiskAnalysis();
    IResourceStateLog ResourceStateLog { get; }
    IResourceCapacityLog ResourceCapacityLog { get; }
    IResourceUsageLog ResourceUsageLog { get; }
    IResourceInfoLog ResourceInfoLog { get; }
    IConstraintLog ConstraintLog { get; }
    ITransporterUsageLog TransporterUsageLog { get; }
    IMaterialUsageLog MaterialUsageLog { get; }
    IInventoryReviewLog InventoryReviewLog { get; }
    ITaskLog TaskLog { get; }
    ITaskStateLog TaskStateLog { get; }
    IStateObservationLog StateObservationLog { get; }
    ITallyObservationLog TallyObservationLog { get; }
    IPeriodicOutputStatisticLog PeriodicOutputStatisticLog { get; }
    IPeriodicStateStatisticLog PeriodicStateStatisticLog { get; }
    IPeriodicTallyStatisticLog PeriodicTallyStatisticLog { get; }
    ITargetResults TargetResults { get; }
    IEnumerable<IExportableLog> AllExportableLogs { get;}
  }
}
