/*
 * Exposes model results to interop callers: run timing, existing resources and tables, nine kinds
 * of log records, target and expression results, three result version counters and display
 * settings. Records come out as enumerables. Per-record helpers then add custom columns, list
 * contents, task states, non-processing times and display categories for one record. Other helpers
 * wrap exception lists as binding data sources. The file also defines result targets, a risk-level
 * enum and result expressions.
 */
using GalteZa;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

using App.EditHelpers;

namespace App.Interop
{
	interface IModelResults
	{
		// Property references
		string ModelName { get; }
		DateTime ModelStartTime { get; }
		DateTime ModelEndTime { get; }
		TimeSpan ModelFreezeTime { get; }
		/// <summary>
		/// Nullable, so callers must handle the case where no pause time is present.
		/// </summary>
		DateTime? ModelTimePaused { get; }
		bool ModelRunInfinite { get; }

		// Resources
		IEnumerable<IScheduleObject> ExistingResourceObjects { get; }

		// Resource logs
		IEnumerable<IResourceStateRecord> ResourceStateLog { get; }
		IEnumerable<IResourceCapacityRecord> ResourceCapacityLog { get; }
		IEnumerable<IResourceUsageRecord> ResourceUsageLog { get; }

		// Other Logs
		IEnumerable<IConstraintRecord> ConstraintLog { get; }
		IEnumerable<ITransporterUsageRecord> TransporterUsageLog { get; }
		IEnumerable<ITaskRecord> TaskLog { get; }
		IEnumerable<ITaskStateRecord> TaskStateLog { get; }
		IEnumerable<IStateObservationRecord> StateObservationLog { get; }
		IEnumerable<IResourceInfoRecord> ResourceInfoLog { get; }
		bool FilterResourceGanttToResourceInfoLog { get; }

		IEnumerable<IResultTarget> ResourceUsageLogTargetResults { get; }
		IEnumerable<IResultTarget> TransporterUsageLogTargetResults { get; }
		IEnumerable<IResultExpression> UsageLogExpressionsResource { get; }
		IEnumerable<IResultExpression> UsageLogExpressionsOwner { get; }

		// Version numbers
		int InteractiveResultsVersion { get; }
		int PlanResultsVersion { get; }
		int RiskResultsVersion { get; }

		// Methods
		string GetStateStatisticCategoryPath(string stateName, IStateObservationRecord record);
		/// <summary>
		/// The caller owns the returned IDisposable and is responsible for disposing it.
		/// </summary>
		IDisposable CreateReloadWaiter();
		DateTime GetTimeValueOfProperty(IProperty property);
		/// <summary>
		/// Takes the property as a name string, not an IProperty as GetTimeValueOfProperty does,
		/// and returns one usage record's list contents as strings.
		/// </summary>
		string[] GetListContents(string property, IResourceUsageRecord record);
		/// <summary>
		/// Wraps an IBindingList of exceptions in a CompositeBindingList&lt;object&gt;; the
		/// work-period method below has the same shape.
		/// </summary>
		CompositeBindingList<object> CreateWorkDayExceptionsDataSource(IBindingList contents);
		CompositeBindingList<object> CreateWorkPeriodExceptionsDataSource(IBindingList contents);
		void NotifyExceptionsCreated(object[] exceptions);

		// Variables referenced in transporter usage log
		string ActiveOwnerGanttGroupingExpression { get; }

		// Risk tables colors
		Color TargetLowRiskColor { get; }

		/// <summary>
		/// Looks up the active expression text for a column name; one lookup serves resource usage
		/// columns and the other task columns.
		/// </summary>
		string ActiveResourceUsageLogExpressionFor(string columnName);
		string ActiveTaskLogExpressionFor(string columnName);

		TimeRange[] GetNonProcessingTimesFor(IResourceUsageRecord record);
		string GetDisplayCategoryFor(IResourceUsageRecord record);

		ITaskStateRecord[] GetTaskStatesFor(ITaskRecord record);


		// Tables helpers

		IEnumerable<ITable> ExistingTables { get; }
		object CreateActualTimeIndexTableCellThing(ITable table, ITableColumn column, IProperty property);

		/// <summary>
		/// One custom-column getter for each log record type, nine in all. Each returns an array of
		/// (string, object, string) tuples for a single record.
		/// </summary>
		Tuple<string, object, string>[] GetResourceLogCustomColumns(IResourceUsageRecord record);
		Tuple<string, object, string>[] GetTaskLogCustomColumns(ITaskRecord record);
		Tuple<string, object, string>[] GetResourceInfoLogCustomColumns(IResourceInfoRecord record);
		Tuple<string, object, string>[] GetConstraintLogCustomColumns(IConstraintRecord record);
		Tuple<string, object, string>[] GetResourceStateLogCustomColumns(IResourceStateRecord record);
		Tuple<string, object, string>[] GetResourceCapacityLogCustomColumns(IResourceCapacityRecord record);
		Tuple<string, object, string>[] GetTransporterUsageLogCustomColumns(ITransporterUsageRecord record);
		Tuple<string, object, string>[] GetTaskStateLogCustomColumns(ITaskStateRecord record);
		Tuple<string, object, string>[] GetStateObservationLogCustomColumns(IStateObservationRecord record);

		bool UseCachedRecords { get; }

		bool CanUseAdvancedLogs { get; }

		int GetDisplayUnitsForType(DorvetecUnitType type);
	}

	/// <summary>
	/// A target's plan value, bounds and risk figures; each of the three risk probabilities has its
	/// own Color property next to it.
	/// </summary>
	interface IResultTarget
	{
		bool IsOk { get; }
		string Owner { get; }
		double PlanValue { get; }
		bool IsDateTimeTarget { get; }
		double LowerBound { get; }
		double UpperBound { get; }
		double RiskWithinBoundsProbability { get; }
		Color RiskWithinBoundsProbabilityColor { get; }
		double RiskBelowUpperBoundProbability { get; }
		Color RiskBelowUpperBoundProbabilityColor { get; }
		double RiskAboveLowerBoundProbability { get; }
		Color RiskAboveLowerBoundProbabilityColor { get; }

		string TargetFullPathName { get; }
		string TargetDisplayName { get; }
		string TargetName { get; }
		string PlanStatus { get; }
		double RiskAverage { get; }
		double UpperPercentile { get; }
		double LowerPercentile { get; }
	}

	/// <summary>
	/// Values are not declared in numeric order: Upper is 3 and All is 4, so comparing or sorting
	/// by number puts All after Upper.
	/// </summary>
	enum ResultRiskLevel
	{
		None = 0,

		Lower = 1,

		Middle = 2,

		All = 4,

		Upper = 3
	}

	/// <summary>
	/// Describes one result expression by key, name, data format and unit type; Key is untyped, so
	/// callers must cast it.
	/// </summary>
	interface IResultExpression
	{
		object Key { get; }
		string Name { get; }
		ExpressionDataFormat DataFormat { get; }
		DorvetecUnitType UnitType { get; }
	}
}
