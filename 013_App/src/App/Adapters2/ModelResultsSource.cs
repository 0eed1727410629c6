/*
 * Adapts an experiment runner, its logs, a project controller and a Gantt controller to
 * IModelResults for the result and Gantt views. Most log properties pass straight through to logs,
 * but several are gated by exportSettings.aT(). When that call returns false, they yield an empty
 * sequence or null. The gate is computed once in the constructor from the runner. The
 * custom-column methods each evaluate the model's tooltip-flagged expressions of one log kind
 * against a single record. GetListContents resolves a list category either from a named list or
 * from a "Table.Column" pair, filtered by the record's row references. Other members create grid
 * cell providers and binding lists, and forward the selection of new exceptions to the Gantt
 * controller.
 */
using AddInRegistry;
using App.Bindings;
using App.Caching;
using App.Definitions;
using App.Diagnostics;
using App.EditHelpers;
using App.Elements;
using App.Experimentation;
using App.Facility;
using App.FunctionBases;
using App.Interop;
using App.Model;
using App.Properties;
using App.ResourceLocations;
using UnitConverter = TransformScopes.UnitConverter;
using App.Storage;
using App.Tables;
using App.ViewStates;
using Commands;
using Engine;
using Logs;
using GalteZa;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Timeline;
using ValueProviders;

namespace App.Adapters2
{
	internal partial class ModelResultsSource : IModelResults
	{
		private readonly ExperimentRunner runner;

		private readonly IModelLogs logs;

		private readonly ProjectController projectController;

		private readonly GanttControllerBase ganttController;

		/// <summary>
		/// Built once in the constructor; every member that checks aT() reads this same instance.
		/// </summary>
		private readonly ExportSettings exportSettings;

		private readonly bool filterResourceGanttToResourceInfoLog;

		public ModelResultsSource(ExperimentRunner runner, IModelLogs logs, ProjectController projectController, GanttControllerBase ganttController)
		{
			this.runner = runner;
			this.logs = logs;
			this.projectController = projectController;
			this.ganttController = ganttController;
			// Derived from the runner passed in, so it must be assigned after the runner field.
			exportSettings = ExportSettings.A(this.runner.aZ());
		}

		internal GanttControllerBase GetOwner()
		{
			return ganttController;
		}

		/// <summary>
		/// Deferred query: each enumeration walks the facility model's elements followed by its
		/// processes and wraps each one in a new ObjectDescriptor that refers back to this source.
		/// </summary>
		public IEnumerable<IScheduleObject> ExistingResourceObjects => from obj in runner.GetFacilityModel().GetElements().Concat(runner.GetFacilityModel().GetProcesses())
                                                          select CreateObjectDescriptor(obj);

        public IEnumerable<ITable> ExistingTables => runner.GetFacilityModel().GetTables();

		public DateTime ModelEndTime => runner.GetSettings().EndTime;

		/// <summary>
		/// The freeze time comes from a settings value passed through TimeSpanConverter.A.
		/// </summary>
		public TimeSpan ModelFreezeTime => TransformScopes.TimeSpanConverter.A(runner.GetSettings().GetValueE());

		public string ModelName => runner.Name;

		public DateTime ModelStartTime => runner.GetSettings().StartTime;

		public DateTime? ModelTimePaused
		{
			get
			{
				// No paused time is reported while runner.Be() is false; when it is true, the
				// result is still null if no active model exists.
				if (!runner.Be())
				{
					return null;
				}
				return runner.ActiveModel?.GetRunClock().e();
			}
		}

		public bool ModelRunInfinite => runner.GetSettings().RunEndType == Dorvetec.RunEndType.Infinite;

		public IEnumerable<IConstraintRecord> ConstraintLog
		{
			get
			{
				// The constraint, capacity, resource-state and task-state logs all share this gate
				// and return an empty sequence rather than null when it is off.
				if (!exportSettings.aT())
				{
					return Enumerable.Empty<IConstraintRecord>();
				}
				return logs.d();
			}
		}

		public IEnumerable<IResourceCapacityRecord> ResourceCapacityLog
		{
			get
			{
				if (!exportSettings.aT())
				{
					return Enumerable.Empty<IResourceCapacityRecord>();
				}
				return logs.D();
			}
		}

		public IEnumerable<IResourceStateRecord> ResourceStateLog
		{
			get
			{
				if (!exportSettings.aT())
				{
					return Enumerable.Empty<IResourceStateRecord>();
				}
				return logs.c();
			}
		}

		/// <summary>
		/// These logs are returned without the aT() gate.
		/// </summary>
		public IEnumerable<IResourceUsageRecord> ResourceUsageLog => logs.C();

		public IEnumerable<IStateObservationRecord> StateObservationLog => logs.e();

		public IEnumerable<ITaskRecord> TaskLog => logs.g();

		public IEnumerable<ITaskStateRecord> TaskStateLog
		{
			get
			{
				if (!exportSettings.aT())
				{
					return Enumerable.Empty<ITaskStateRecord>();
				}
				return logs.H();
			}
		}

		public IEnumerable<ITransporterUsageRecord> TransporterUsageLog => logs.E();

		public IEnumerable<IResourceInfoRecord> ResourceInfoLog => logs.h();

		public IEnumerable<IPeriodicOutputStatisticRecord> PeriodicOutputStatisticLog()
		{
			return logs.I();
		}

		public IEnumerable<IPeriodicStateStatisticRecord> PeriodicStateStatisticLog()
		{
			return logs.i();
		}

		public IEnumerable<IPeriodicTallyStatisticRecord> PeriodicTallyStatisticLog()
		{
			return logs.J();
		}

		public bool FilterResourceGanttToResourceInfoLog
		{
			get
			{
				return filterResourceGanttToResourceInfoLog;
			}
		}

		public IEnumerable<IResultTarget> ResourceUsageLogTargetResults
		{
			get
			{
				// An interactive Gantt controller gets no target results at all.
				if (ganttController.IsInteractive)
				{
					return Enumerable.Empty<IResultTarget>();
				}
				ResourceUsageLog resourceUsageLog = logs.C();
				// Target results are invalidated before the log is enumerated; the query is
				// deferred, so each ITargetResult is wrapped in a TargetResultAdapter only as the
				// caller iterates.
				logs.C().InvalidateTargetResults();
				return from tr in (IEnumerable<ITargetResult>)resourceUsageLog
                       select new TargetResultAdapter(tr);
            }
		}

		public IEnumerable<IResultTarget> TransporterUsageLogTargetResults
		{
			get
			{
				if (ganttController.IsInteractive)
				{
					return Enumerable.Empty<IResultTarget>();
				}
				TransporterUsageLog transporterUsageLog = logs.E();
				// The transporter log's target results are reset before enumeration, following the
				// same pattern as the resource usage log above.
				logs.E().ResetTargetResults();
				return from tr in (IEnumerable<ITargetResult>)transporterUsageLog
                       select new TargetResultAdapter(tr);
            }
		}

		public IEnumerable<IResultExpression> UsageLogExpressionsResource
		{
			get
			{
				if (exportSettings.aT())
				{
					// Only ResourceUsageLogExpression instances whose Gantt display type is
					// ResourceGantt are returned; the EntityGantt ones go to
					// UsageLogExpressionsOwner below.
					IEnumerable<IResultExpression> result = from exp in runner.GetFacilityModel().GetResourceLogExpressions().OfType<ResourceUsageLogExpression>()
                                             where exp.GetGanttDisplayType() == LogExpressionBase.ExpressionGanttDisplayType.ResourceGantt
                                             select new ExpressionAdapter(exp);
                    return result;
				}
				return Enumerable.Empty<IResultExpression>();
			}
		}

		public IEnumerable<IResultExpression> UsageLogExpressionsOwner
		{
			get
			{
				if (exportSettings.aT())
				{
					IEnumerable<IResultExpression> result = from exp in runner.GetFacilityModel().GetResourceLogExpressions().OfType<ResourceUsageLogExpression>()
                                             where exp.GetGanttDisplayType() == LogExpressionBase.ExpressionGanttDisplayType.EntityGantt
                                             select new ExpressionAdapter(exp);
                    return result;
				}
				return Enumerable.Empty<IResultExpression>();
			}
		}

		public int InteractiveResultsVersion => runner.GetInteractiveVersion();

		public int PlanResultsVersion => runner.GetPlanningVersion();

		public int RiskResultsVersion => runner.GetDataVersion();

		public string ActiveOwnerGanttGroupingExpression
		{
			get
			{
				if (!exportSettings.aT())
				{
					return null;
				}
				// Null when the gate is off or when there is no current definition.
				return runner.GetFacilityModel().GetCurrentDefinition()?.Bl();
			}
		}

		public Color TargetLowRiskColor => runner.GetAccentColor();

		public string ActiveResourceUsageLogExpressionFor(string resourceOrTransporterName)
		{
			if (!exportSettings.aT())
			{
				return null;
			}
			// Returns the found object's name, not the argument, so the result is null when the
			// gate is off or when no object has that name.
			return runner.GetFacilityModel().FindObject(resourceOrTransporterName)?.GetName();
		}

		public string ActiveTaskLogExpressionFor(string taskSequenceName)
		{
			if (!exportSettings.aT())
			{
				return null;
			}
			return runner.GetFacilityModel().FindElement(taskSequenceName)?.GetName();
		}

		/// <summary>
		/// Always true for this source.
		/// </summary>
		public bool UseCachedRecords => true;

		public TimeRange[] GetNonProcessingTimesFor(IResourceUsageRecord rur)
		{
			// Records that are not UsageItem, or that have no sub-ranges, yield an empty array, so
			// callers never receive null.
			if (!(rur is UsageItem usageItem))
			{
				return Array.Empty<TimeRange>();
			}
			return usageItem.GetSubRanges() ?? Array.Empty<TimeRange>();
		}

		public string GetDisplayCategoryFor(IResourceUsageRecord rur)
		{
			if (!(rur is ResourceUsageRecord usageRecord))
			{
				return string.Empty;
			}
			return usageRecord.DisplayCategory ?? string.Empty;
		}

		public ITaskStateRecord[] GetTaskStatesFor(ITaskRecord taskRec)
		{
			if (!(taskRec is TaskRecord taskRecord))
			{
				return Array.Empty<ITaskStateRecord>();
			}
			// The task's state changes are copied into a new array; a non-TaskRecord input or
			// missing StateChanges gives an empty array.
			return taskRecord.StateChanges?.ToArray<TaskRecord.TaskStateEntry>() ?? Array.Empty<ITaskStateRecord>();
		}

		/// <summary>
		/// Precedence: the record's own non-blank DisplayCategory wins; otherwise a
		/// StateStatisticElement named stateType supplies its display category's HXJ; otherwise the
		/// result is null.
		/// </summary>
		public string GetStateStatisticCategoryPath(string stateType, IStateObservationRecord stateRecord)
		{
			if (!string.IsNullOrWhiteSpace(stateRecord.DisplayCategory))
			{
				return stateRecord.DisplayCategory;
			}
			if (runner.GetFacilityModel().FindElement(stateType, typeof(StateStatisticElement)) is StateStatisticElement stateStatistic)
			{
				return stateStatistic.GetDisplayCategory().HXJ;
			}
			return null;
		}

		public IDisposable CreateReloadWaiter()
		{
			// Returns null when there is no host window, so callers must allow for a null waiter.
			IDisposable progress = null;
			if (projectController.GetHostWindow() != null)
			{
				progress = projectController.GetHostWindow().NotifyInLongOperation();
				projectController.GetHostWindow().CreateProgressNotification();
			}
			return progress;
		}

		public DateTime GetTimeValueOfProperty(IProperty overrideProp)
		{
			if (!(overrideProp is ITimeProperty timeProperty) || !timeProperty.TimeValue.HasValue)
			{
				// DateTime.MaxValue is the fallback when the property is not time-valued or has no
				// value.
				return DateTime.MaxValue;
			}
			return timeProperty.TimeValue.Value;
		}

		public string[] GetListContents(string listCategory, IResourceUsageRecord rur)
		{
			// A named list takes priority over the "Table.Column" form.
			ListDefinition listDefinition = runner.GetFacilityModel().GetLists().d(listCategory);
			if (listDefinition != null)
			{
				return listDefinition.bv();
			}
			// Only exactly two parts are accepted: "Orders.Status" gives table "Orders" and column
			// "Status", while "A.B.C" or a null category falls through to return null.
			string[] parts = listCategory?.Split('.');
			if (parts != null && parts.Length == 2)
			{
				string tableName = parts[0];
				string columnName = parts[1];
				Table2 table = runner.GetFacilityModel().GetTables().FindTable(tableName);
				if (table == null)
				{
					return null;
				}
				PropertyDefinition column = table.GetScopeContext().GetPropertyColumns().A(columnName, RuleOrigin.Cod);
				if (column == null)
				{
					return null;
				}
				ResourceUsageRecord usageRecord = rur as ResourceUsageRecord;
				// Groups the usage record's row references by table into sets of row numbers; a
				// non-ResourceUsageRecord or missing nodes leaves the dictionary empty, so no
				// filtering happens.
				Dictionary<Table2, HashSet<int>> rowsByTable = usageRecord?.GetNodes()?.GroupBy((RowRef id) => id.Table)?.ToDictionary((IGrouping<Table2, RowRef> group) => group.Key, (IGrouping<Table2, RowRef> group) => new HashSet<int>(group.Select((RowRef id) => id.Row)));
				Dictionary<Table2, HashSet<int>> dictionary = rowsByTable ?? new Dictionary<Table2, HashSet<int>>();
				ForeignKeyProperty[] foreignKeys = table.GetScopeContext().GetPropertyColumns().OfType<ForeignKeyProperty>().ToArray();
				List<string> list = new List<string>();
				foreach (TableRow item in table.GetNameStore().d())
				{
					bool include = true;
					foreach (ForeignKeyProperty foreignKey in foreignKeys)
					{
						// A row is dropped only when its foreign key's parent table appears among
						// the record's references and the referenced parent row is not in that
						// table's set. For example, if the record references rows {2, 5} of the
						// parent table, a row pointing at row 3 is excluded, while foreign keys to
						// unreferenced tables do not filter anything.
						if (foreignKey.ParentTable != null && dictionary.TryGetValue(foreignKey.ParentTable, out var value) && !value.Contains((item[foreignKey.dup] as IGanttRowInfo).bh().dvP))
						{
							include = false;
							break;
						}
					}
					if (include)
					{
						// Each surviving row contributes the HXJ of its value in the requested
						// column, in name-store order.
						list.Add(item[column.dup].HXJ);
					}
				}
				return list.ToArray();
			}
			return null;
		}

		public CompositeBindingList<object> CreateWorkDayExceptionsDataSource(IBindingList source)
		{
			return new ExtendedBindingList(source, projectController, null);
		}

		public CompositeBindingList<object> CreateWorkPeriodExceptionsDataSource(IBindingList source)
		{
			return new EditableBindingList(source, projectController, null);
		}

		public object CreateActualTimeIndexTableCellThing(ITable owningTable, ITableColumn column, IProperty prop)
		{
			// Non-Table2 tables or non-PropertyInstance properties are passed through as null
			// arguments.
			return new GridPropertyItemProvider(prop as PropertyInstance, (owningTable as Table2)?.GetScopeContext().A(column), owningTable as Table2);
		}

		public void NotifyExceptionsCreated(object[] newExceptions)
		{
			// One new exception is selected singly, several are selected together, and an empty
			// array selects nothing; a null Gantt controller skips the selection.
			if (newExceptions.Length == 1)
			{
				ganttController?.SelectObject(newExceptions[0], null);
			}
			else if (newExceptions.Length > 1)
			{
				ganttController?.SelectObjects(newExceptions);
			}
		}

		public int GetDisplayUnitsForType(DorvetecUnitType type)
		{
			// Yields 0 when there is no runner.
			return runner?.GetUnitsFor(UnitConverter.A(type)) ?? 0;
		}

		public Tuple<string, object, string>[] GetResourceLogCustomColumns(IResourceUsageRecord rur)
		{
			ResourceUsageRecord usageRecord = rur as ResourceUsageRecord;
			// With the gate off the sequence is empty; otherwise each tooltip-flagged expression
			// becomes (name, value for this record, formatted units). ToArray evaluates every
			// expression immediately.
			IEnumerable<Tuple<string, object, string>> result = ((!exportSettings.aT()) ? Enumerable.Empty<ResourceUsageLogExpression>() : runner.GetFacilityModel().GetResourceLogExpressions()).OfType<ResourceUsageLogExpression>().Where((ResourceUsageLogExpression c) => c.GetShowInTooltips()).Select(delegate (ResourceUsageLogExpression c)
            {
                object expressionValue = usageRecord.GetExpressionValue(c, runner);
                string narrative = c.GetFormattedUnits(runner);
                return Tuple.Create(c.GetName(), expressionValue, narrative);
            });
			return result.ToArray();
		}

		public Tuple<string, object, string>[] GetTaskLogCustomColumns(ITaskRecord tr)
		{
			TaskRecord taskRI = tr as TaskRecord;
			// Same pattern for task records: tooltip-flagged task log expressions evaluated
			// against this TaskRecord.
			IEnumerable<Tuple<string, object, string>> result = ((!exportSettings.aT()) ? Enumerable.Empty<TaskLogExpression>() : runner.GetFacilityModel().GetTaskLogExpressions()).OfType<TaskLogExpression>().Where((TaskLogExpression c) => c.GetShowInTooltips()).Select(delegate (TaskLogExpression c)
            {
                object expressionValue = taskRI.GetExpressionValue(c, runner);
                string narrative = c.GetFormattedUnits(runner);
                return Tuple.Create(c.GetName(), expressionValue, narrative);
            });
			return result.ToArray();
		}

		public Tuple<string, object, string>[] GetResourceInfoLogCustomColumns(IResourceInfoRecord rir)
		{
			ResourceRecord2 infoRecord = rir as ResourceRecord2;
			// Same pattern for info log expressions against a ResourceRecord2.
			IEnumerable<Tuple<string, object, string>> result = ((!exportSettings.aT()) ? Enumerable.Empty<InfoLogExpression>() : runner.GetFacilityModel().GetInfoLogExpressions()).OfType<InfoLogExpression>().Where((InfoLogExpression c) => c.GetShowInTooltips()).Select(delegate (InfoLogExpression c)
            {
                object expressionValue = infoRecord.GetExpressionValue(c, runner);
                string narrative = c.GetFormattedUnits(runner);
                return Tuple.Create(c.GetName(), expressionValue, narrative);
            });
			return result.ToArray();
		}

		public Tuple<string, object, string>[] GetConstraintLogCustomColumns(IConstraintRecord cr)
		{
			ConstraintRecord constraintRecord = cr as ConstraintRecord;
			// Same pattern for constraint expressions against a ConstraintRecord.
			IEnumerable<Tuple<string, object, string>> result = ((!exportSettings.aT()) ? Enumerable.Empty<ConstraintLogExpression>() : runner.GetFacilityModel().GetConstraintExpressions()).OfType<ConstraintLogExpression>().Where((ConstraintLogExpression c) => c.GetShowInTooltips()).Select(delegate (ConstraintLogExpression c)
            {
                object expressionValue = constraintRecord.GetExpressionValue(c, runner);
                string narrative = c.GetFormattedUnits(runner);
                return Tuple.Create(c.GetName(), expressionValue, narrative);
            });
			return result.ToArray();
		}

		public Tuple<string, object, string>[] GetResourceStateLogCustomColumns(IResourceStateRecord rsr)
		{
			IResourceStateRecordImpl stateRecord = rsr as IResourceStateRecordImpl;
			// Same pattern for resource state expressions, with the record cast to
			// IResourceStateRecordImpl.
			IEnumerable<Tuple<string, object, string>> result = ((!exportSettings.aT()) ? Enumerable.Empty<ResourceStateLogExpression>() : runner.GetFacilityModel().GetResourceStateExpressions()).OfType<ResourceStateLogExpression>().Where((ResourceStateLogExpression c) => c.GetShowInTooltips()).Select(delegate (ResourceStateLogExpression c)
			{
                object expressionValue = stateRecord.GetExpressionValue(c, runner);
                string narrative = c.GetFormattedUnits(runner);
                return Tuple.Create(c.GetName(), expressionValue, narrative);
            });
			return result.ToArray();
		}

		public Tuple<string, object, string>[] GetResourceCapacityLogCustomColumns(IResourceCapacityRecord rcr)
		{
			ResourceCapacityRecord capacityRecord = rcr as ResourceCapacityRecord;
			// Same pattern for capacity log expressions against a ResourceCapacityRecord.
			IEnumerable<Tuple<string, object, string>> result = ((!exportSettings.aT()) ? Enumerable.Empty<CapacityLogExpression>() : runner.GetFacilityModel().GetCapacityLogExpressions()).OfType<CapacityLogExpression>().Where((CapacityLogExpression c) => c.GetShowInTooltips()).Select(delegate (CapacityLogExpression c)
			{
                object expressionValue = capacityRecord.GetExpressionValue(c, runner);
                string narrative = c.GetFormattedUnits(runner);
                return Tuple.Create(c.GetName(), expressionValue, narrative);
            });
			return result.ToArray();
		}

		public Tuple<string, object, string>[] GetTransporterUsageLogCustomColumns(ITransporterUsageRecord tur)
		{
			TransporterRideRecord transporterRecord = tur as TransporterRideRecord;
			// Same pattern for transporter usage log expressions against a TransporterRideRecord.
			IEnumerable<Tuple<string, object, string>> result = ((!exportSettings.aT()) ? Enumerable.Empty<TransporterUsageLogExpression>() : runner.GetFacilityModel().GetTransporterUsageLogExpressions()).OfType<TransporterUsageLogExpression>().Where((TransporterUsageLogExpression c) => c.GetShowInTooltips()).Select(delegate (TransporterUsageLogExpression c)
            {
                object expressionValue = transporterRecord.GetExpressionValue(c, runner);
                string narrative = c.GetFormattedUnits(runner);
                return Tuple.Create(c.GetName(), expressionValue, narrative);
            });
			return result.ToArray();
		}

		public Tuple<string, object, string>[] GetTaskStateLogCustomColumns(ITaskStateRecord tsr)
		{
			TaskStateRecord taskStateRI = tsr as TaskStateRecord;
			// Task state expressions are taken as the ProcessCollection type and evaluated against
			// a TaskStateRecord.
			IEnumerable<Tuple<string, object, string>> result = ((!exportSettings.aT()) ? Enumerable.Empty<ProcessCollection>() : runner.GetFacilityModel().GetTaskStateLogExpressions()).OfType<ProcessCollection>().Where((ProcessCollection c) => c.GetShowInTooltips()).Select(delegate (ProcessCollection c)
            {
                object expressionValue = taskStateRI.GetExpressionValue(c, runner);
                string narrative = c.GetFormattedUnits(runner);
                return Tuple.Create(c.GetName(), expressionValue, narrative);
            });
			return result.ToArray();
		}

		public Tuple<string, object, string>[] GetStateObservationLogCustomColumns(IStateObservationRecord sor)
		{
			StateRecord observationRecord = sor as StateRecord;
			// Same pattern for state observation log expressions against a StateRecord.
			IEnumerable<Tuple<string, object, string>> result = ((!exportSettings.aT()) ? Enumerable.Empty<StateObservationLogExpression>() : runner.GetFacilityModel().GetStateObservationLogExpressions()).OfType<StateObservationLogExpression>().Where((StateObservationLogExpression c) => c.GetShowInTooltips()).Select(delegate (StateObservationLogExpression c)
			{
                object expressionValue = observationRecord.GetExpressionValue(c, runner);
                string narrative = c.GetFormattedUnits(runner);
                return Tuple.Create(c.GetName(), expressionValue, narrative);
            });
			return result.ToArray();
		}

		/// <summary>
		/// Exposes the same aT() gate that the log and expression members above check.
		/// </summary>
		public bool CanUseAdvancedLogs => exportSettings.aT();

		private ObjectDescriptor CreateObjectDescriptor(AttachedObjectType obj)
		{
			return new ObjectDescriptor(obj, this);
		}
	}
}
