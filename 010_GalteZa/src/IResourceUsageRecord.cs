/*
 * Log record of a resource used by an owner over a time span, with colors for resource and owner,
 * a task id, units-owned statistics, list, routing and seize details, and flags for plan
 * constraints and Gantt display.
 */
using System;
using System.Drawing;

namespace GalteZa
{
	public interface IResourceUsageRecord : IRuntimeLogRecord
	{
		DateTime StartTime { get; }
		DateTime EndTime { get; }
		String ResourceId { get; }
		String ResourceName { get; }
		Color ResourceColor { get; }
		String OwnerId { get; }
		String OwnerName { get; }
		Color OwnerColor { get; }
		Color OwnerBorderColor { get; }
		Int32 TaskId { get; }
		/// <summary>
		/// Average, minimum and maximum of the units the owner held over the record's time span.
		/// </summary>
		double AverageUnitsOwned { get; }
		double MinimumUnitsOwned { get; }
		double MaximumUnitsOwned { get; }
		String ResourceList { get; }
		String NodeList { get; }
		String RoutingGroup { get; }
		String SeizeLocation { get; }
		bool IncludeInPlanResourceConstraints { get; }
    /// <summary>
    /// Obsolete custom-column accessor; the inherited IRuntimeLogRecord.GetLogExpressionValue takes
    /// a column name in the same way.
    /// </summary>
    [Obsolete("Use IRuntimeLogRecord.GetLogExpressionValue instead.")]
		object GetCustomColumnValue(string columnName);
		Boolean ShowOwnerInGantt { get; }
		String OwnerItemText { get; }
  }
}
