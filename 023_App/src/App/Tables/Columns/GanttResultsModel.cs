/*
 * Builds an in-memory results model for a Gantt view from plan and risk result files. CreateAsync
 * constructs the object and awaits LoadAsync, which creates one GanttFileLoader per log whose
 * record factory reads the DTOs, runs them through FilterRecords and wraps each one in an adapter.
 * Resources come either from a resource records file plus the resource info log, or, without that
 * file, from the resource usage log with transporters marked from the transporter usage log. Table
 * target plan and risk values are read from SQLite copies in a temporary folder into
 * RiskTargetWrapper lists. The other members expose these results, read or update active
 * expressions stored on the view definition, and return fixed values or null for the remaining
 * host members.
 */
using Annotations;
using App.EditHelpers;
using App.OwnerGantt;
using App.Reports;
using App.Services;
using GridStorage;
using Helpers;
using Microsoft.Data.Sqlite;
using RecordExport;
using Dorvetec.DorvetecEnums;
using GalteZa;
using BrideLin.DTO;
using EltaLin.FileRecords;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GanttHost = App.Interop.IModelResults;
using IResourceRecord = App.Interop.IScheduleObject;
using ITargetRiskRecord = App.Interop.IResultTarget;

namespace App.Tables.Columns
{
	/// <summary>
	/// Implements GanttHost over loaded result files. The constructor is private, so CreateAsync is
	/// the only way to get an instance, and every log field below has been assigned by the time it
	/// returns.
	/// </summary>
	internal class GanttResultsModel : GanttHost
	{
		/// <summary>
		/// Plan result access paths; stored but LoadAsync reads the same object through its
		/// parameter.
		/// </summary>
		private readonly GanttDataPlanResultsDTO _planResults;
		/// <summary>
		/// View definition; besides being read for settings and expressions, it is written back to
		/// by the SetActive methods, so changes there are visible to anyone else holding the same
		/// DTO.
		/// </summary>
		private readonly GanttDataDTO _ganttData;
		/// <summary>
		/// Log loaders assigned in LoadAsync, one per log kind; the matching public properties
		/// return them directly as record sequences.
		/// </summary>
		private GanttFileLoader<IConstraintRecord, ConstraintRecordAdapter> _constraintLog;
		private GanttFileLoader<IResourceCapacityRecord, ResourceCapacityRecordAdapter> _resourceCapacityLog;
		private GanttFileLoader<IResourceStateRecord, ResourceStateRecordAdapter> _resourceStateLog;
		private GanttFileLoader<IResourceUsageRecord, ResourceUsageRecord> _resourceUsageLog;
		private GanttFileLoader<IStateObservationRecord, StateObservationRecordAdapter> _stateObservationLog;
		private GanttFileLoader<ITaskRecord, TaskLogRecord> _taskLog;
		private GanttFileLoader<ITaskStateRecord, TaskStateRecordAdapter> _taskStateLog;
		private GanttFileLoader<ITransporterUsageRecord, TransporterUsageRecordAdapter> _transporterUsageLog;
		private GanttFileLoader<IResourceInfoRecord, ResourceInfoRecord> _resourceInfoLog;

		/// <summary>
		/// Resources built from the resource usage log; filled only when the view definition names
		/// no resource records file.
		/// </summary>
		private readonly List<StubResource> _resources = new List<StubResource>();
		/// <summary>
		/// Resources read from the resource records file, with per-resource exception overrides
		/// attached; empty when no such file is configured.
		/// </summary>
		private readonly List<ResourceRecordAdapter> _resourceRecords = new List<ResourceRecordAdapter>();
		/// <summary>
		/// Stub resources from the resource info log whose IDs are not already among
		/// _resourceRecords; filled only on the resource records file path.
		/// </summary>
		private readonly List<StubResource> _resourceInfoResources = new List<StubResource>();
		/// <summary>
		/// Table target results for the resource usage log, filled by LoadTableTargetsAsync.
		/// </summary>
		private readonly List<RiskTargetWrapper> _resourceUsageTargetResults = new List<RiskTargetWrapper>();
		private readonly List<RiskTargetWrapper> _transporterUsageTargetResults = new List<RiskTargetWrapper>();
		/// <summary>
		/// Resource usage expressions whose GanttDisplayType is 1; the owner list below takes type
		/// 2, and expressions of any other type go into neither.
		/// </summary>
		private List<LogExpressionInfoWrapper> _usageLogExpressionsResource = new List<LogExpressionInfoWrapper>();
		private List<LogExpressionInfoWrapper> _usageLogExpressionsOwner = new List<LogExpressionInfoWrapper>();
		/// <summary>
		/// Maps a state statistic name to its category path; used by GetStateStatisticCategoryPath
		/// after the record's own DisplayCategory.
		/// </summary>
		private Dictionary<string, string> _stateStatisticCategories = new Dictionary<string, string>();

		/// <summary>
		/// Splits records of a known DTO type into those that pass every filter set in filter
		/// (ExcludedRecords) and, only when extraRecordRows is true, the rest (IncludedRecords).
		/// Both are typed as object holding an IEnumerable of the DTO type, so callers must cast. A
		/// null filter, or one with no criteria, leaves every record in ExcludedRecords. The Where
		/// queries are deferred, so the filter object is read when the result is enumerated, not
		/// when this method returns.
		/// </summary>
		public FilterResult FilterRecords<T>(IEnumerable<T> records, GanttContextMenuFiltersDTO filter, bool extraRecordRows = false)
		{
			FilterResult result = new FilterResult();

			// A record passes when any of its expression values has the filter's expression name
			// and a ToString equal to the filter's value, for example Name "Shift" with value 2
			// matches ExpressionValue "2". Records without expression values pass. This is only
			// called after FilterToExpressionColumn was checked to be non-null.
			bool MatchesExpressionColumn(IEnumerable<LogExpressionValueDTO> expressionValues)
			{
				if (expressionValues != null)
				{
					return expressionValues.Where(v => v.Name == filter?.FilterToExpressionColumn.ExpressionName && v.Value.ToString() == filter?.FilterToExpressionColumn.ExpressionValue).Count() > 0;
				}
				return true;
			}

			// Each branch applies only the criteria that make sense for that DTO type; criteria a
			// type does not support are ignored instead of excluding records. Name comparisons are
			// ordinal and ignore case.
			if (typeof(T) == typeof(ConstraintRecordDTO))
			{
				IEnumerable<ConstraintRecordDTO> filtered = records.Cast<ConstraintRecordDTO>();
				if (filtered != null)
				{
					// For constraint records, the resource filter compares ConstraintItem and the
					// owner filter compares ConstrainedEntityName.
					if (!string.IsNullOrEmpty(filter?.FilterToResourceName))
					{
						filtered = filtered.Where(r => StringExtensions.EqualsIgnoreCaseOrdinal(r.ConstraintItem, filter?.FilterToResourceName));
					}
					if (!string.IsNullOrEmpty(filter?.FilterToOwnerName))
					{
						filtered = filtered.Where(r => StringExtensions.EqualsIgnoreCaseOrdinal(r.ConstrainedEntityName, filter?.FilterToOwnerName));
					}
					if (filter?.FilterToExpressionColumn != null)
					{
						filtered = filtered.Where(r => MatchesExpressionColumn(r.ExpressionValues));
					}
					// Records that matched every active criterion; named ExcludedRecords as it
					// stands, and CreateLogRecords treats them as the regular rows.
					result.ExcludedRecords = filtered;
					if (extraRecordRows)
					{
						// Except compares with default equality and returns distinct elements, so
						// duplicate non-matching records appear once here, and a non-matching
						// record equal to a matching one is dropped.
						result.IncludedRecords = records.Cast<ConstraintRecordDTO>().Except(filtered);
					}
					return result;
				}
			}
			else if (typeof(T) == typeof(ResourceStateRecordDTO))
			{
				IEnumerable<ResourceStateRecordDTO> filtered = records.Cast<ResourceStateRecordDTO>();
				if (filtered != null)
				{
					if (!string.IsNullOrEmpty(filter?.FilterToResourceName))
					{
						// Resource state records support only the resource-name and expression
						// filters.
						filtered = filtered.Where(r => StringExtensions.EqualsIgnoreCaseOrdinal(r.ResourceName, filter?.FilterToResourceName));
					}
					if (filter?.FilterToExpressionColumn != null)
					{
						filtered = filtered.Where(r => MatchesExpressionColumn(r.ExpressionValues));
					}
					result.ExcludedRecords = filtered;
					if (extraRecordRows)
					{
						result.IncludedRecords = records.Cast<ResourceStateRecordDTO>().Except(filtered);
					}
					return result;
				}
			}
			else if (typeof(T) == typeof(ResourceCapacityRecordDTO))
			{
				IEnumerable<ResourceCapacityRecordDTO> filtered = records.Cast<ResourceCapacityRecordDTO>();
				if (filtered != null)
				{
					if (!string.IsNullOrEmpty(filter?.FilterToResourceName))
					{
						filtered = filtered.Where(r => StringExtensions.EqualsIgnoreCaseOrdinal(r.ResourceName, filter?.FilterToResourceName));
					}
					if (filter?.FilterToExpressionColumn != null)
					{
						filtered = filtered.Where(r => MatchesExpressionColumn(r.ExpressionValues));
					}
					result.ExcludedRecords = filtered;
					if (extraRecordRows)
					{
						result.IncludedRecords = records.Cast<ResourceCapacityRecordDTO>().Except(filtered);
					}
					return result;
				}
			}
			else if (typeof(T) == typeof(ResourceUsageRecordDTO))
			{
				IEnumerable<ResourceUsageRecordDTO> filtered = records.Cast<ResourceUsageRecordDTO>();
				if (filtered != null)
				{
					if (!string.IsNullOrEmpty(filter?.FilterToResourceName))
					{
						// Usage records compare ResourceName against the resource filter and
						// OwnerName against the owner filter.
						filtered = filtered.Where(r => StringExtensions.EqualsIgnoreCaseOrdinal(r.ResourceName, filter?.FilterToResourceName));
					}
					if (!string.IsNullOrEmpty(filter?.FilterToOwnerName))
					{
						filtered = filtered.Where(r => StringExtensions.EqualsIgnoreCaseOrdinal(r.OwnerName, filter?.FilterToOwnerName));
					}
					if (filter?.FilterToExpressionColumn != null)
					{
						filtered = filtered.Where(r => MatchesExpressionColumn(r.ExpressionValues));
					}
					result.ExcludedRecords = filtered;
					if (extraRecordRows)
					{
						result.IncludedRecords = records.Cast<ResourceUsageRecordDTO>().Except(filtered);
					}
					return result;
				}
			}
			else if (typeof(T) == typeof(StateObservationRecordDTO))
			{
				// State observation records can only be narrowed by the expression filter.
				IEnumerable<StateObservationRecordDTO> filtered = records.Cast<StateObservationRecordDTO>();
				if (filtered != null)
				{
					if (filter?.FilterToExpressionColumn != null)
					{
						filtered = filtered.Where(r => MatchesExpressionColumn(r.ExpressionValues));
					}
					result.ExcludedRecords = filtered;
					if (extraRecordRows)
					{
						result.IncludedRecords = records.Cast<StateObservationRecordDTO>().Except(filtered);
					}
					return result;
				}
			}
			else if (typeof(T) == typeof(TaskRecordDTO))
			{
				IEnumerable<TaskRecordDTO> filtered = records.Cast<TaskRecordDTO>();
				if (filtered != null)
				{
					if (!string.IsNullOrEmpty(filter?.FilterToResourceName))
					{
						// Task records map the resource filter onto FacilityLocationName and the
						// owner filter onto EntityName; task and task sequence names have their
						// own criteria, and all set criteria must match.
						filtered = filtered.Where(r => StringExtensions.EqualsIgnoreCaseOrdinal(r.FacilityLocationName, filter?.FilterToResourceName));
					}
					if (!string.IsNullOrEmpty(filter?.FilterToOwnerName))
					{
						filtered = filtered.Where(r => StringExtensions.EqualsIgnoreCaseOrdinal(r.EntityName, filter?.FilterToOwnerName));
					}
					if (!string.IsNullOrEmpty(filter?.FilterToTaskName))
					{
						filtered = filtered.Where(r => StringExtensions.EqualsIgnoreCaseOrdinal(r.TaskName, filter?.FilterToTaskName));
					}
					if (!string.IsNullOrEmpty(filter?.FilterToTaskSequenceName))
					{
						filtered = filtered.Where(r => StringExtensions.EqualsIgnoreCaseOrdinal(r.TaskSequenceName, filter?.FilterToTaskSequenceName));
					}
					if (filter?.FilterToExpressionColumn != null)
					{
						filtered = filtered.Where(r => MatchesExpressionColumn(r.ExpressionValues));
					}
					result.ExcludedRecords = filtered;
					if (extraRecordRows)
					{
						result.IncludedRecords = records.Cast<TaskRecordDTO>().Except(filtered);
					}
					return result;
				}
			}
			else if (typeof(T) == typeof(TaskStateRecordDTO))
			{
				// Task state records, like state observations, support only the expression filter.
				IEnumerable<TaskStateRecordDTO> filtered = records.Cast<TaskStateRecordDTO>();
				if (filtered != null)
				{
					if (filter?.FilterToExpressionColumn != null)
					{
						filtered = filtered.Where(r => MatchesExpressionColumn(r.ExpressionValues));
					}
					result.ExcludedRecords = filtered;
					if (extraRecordRows)
					{
						result.IncludedRecords = records.Cast<TaskStateRecordDTO>().Except(filtered);
					}
					return result;
				}
			}
			else if (typeof(T) == typeof(TransporterUsageRecordDTO))
			{
				IEnumerable<TransporterUsageRecordDTO> filtered = records.Cast<TransporterUsageRecordDTO>();
				if (filtered != null)
				{
					if (!string.IsNullOrEmpty(filter?.FilterToResourceName))
					{
						// Transporter records compare ResourceName to the resource filter and
						// RiderName to the owner filter.
						filtered = filtered.Where(r => StringExtensions.EqualsIgnoreCaseOrdinal(r.ResourceName, filter?.FilterToResourceName));
					}
					if (!string.IsNullOrEmpty(filter?.FilterToOwnerName))
					{
						filtered = filtered.Where(r => StringExtensions.EqualsIgnoreCaseOrdinal(r.RiderName, filter?.FilterToOwnerName));
					}
					if (filter?.FilterToExpressionColumn != null)
					{
						filtered = filtered.Where(r => MatchesExpressionColumn(r.ExpressionValues));
					}
					result.ExcludedRecords = filtered;
					if (extraRecordRows)
					{
						result.IncludedRecords = records.Cast<TransporterUsageRecordDTO>().Except(filtered);
					}
					return result;
				}
			}
			else if (typeof(T) == typeof(ResourceInfoRecordDTO))
			{
				IEnumerable<ResourceInfoRecordDTO> filtered = records.Cast<ResourceInfoRecordDTO>();
				if (filtered != null)
				{
					// Resource info records support the resource-name and expression filters.
					if (!string.IsNullOrEmpty(filter?.FilterToResourceName))
					{
						filtered = filtered.Where(r => StringExtensions.EqualsIgnoreCaseOrdinal(r.ResourceName, filter?.FilterToResourceName));
					}
					if (filter?.FilterToExpressionColumn != null)
					{
						filtered = filtered.Where(r => MatchesExpressionColumn(r.ExpressionValues));
					}
					result.ExcludedRecords = filtered;
					if (extraRecordRows)
					{
						result.IncludedRecords = records.Cast<ResourceInfoRecordDTO>().Except(filtered);
					}
					return result;
				}
			}
			// Any other element type is passed through unfiltered, with no second group even when
			// extraRecordRows is true.
			result.ExcludedRecords = records;
			result.IncludedRecords = null;
			return result;
		}

		/// <summary>
		/// Constructors cannot await, so this factory builds the instance and awaits LoadAsync
		/// before handing it out; callers only ever see a fully loaded model. Any exception from
		/// loading propagates out of the returned task.
		/// </summary>
		public static async Task<GanttResultsModel> CreateAsync(GanttDataPlanResultsDTO ganttPlanResultsFileAccessPath, GanttDataPlanRiskResultsDTO ganttRiskResultsFileAccessPath, GanttDataDTO ganttViewDefinitionFile, GanttContextMenuFiltersDTO ganttContextMenuFilter = null, bool filterResourceGanttToLogResources = false)
		{
			GanttResultsModel result = new GanttResultsModel(ganttPlanResultsFileAccessPath, ganttRiskResultsFileAccessPath, ganttViewDefinitionFile, ganttContextMenuFilter, filterResourceGanttToLogResources);
			await result.LoadAsync(ganttPlanResultsFileAccessPath, ganttRiskResultsFileAccessPath, ganttViewDefinitionFile, ganttContextMenuFilter, filterResourceGanttToLogResources);
			return result;
		}

		/// <summary>
		/// Keeps only the plan results and view definition in fields; the risk results, context
		/// filter and flag are used only by LoadAsync through its own parameters.
		/// </summary>
		private GanttResultsModel(GanttDataPlanResultsDTO ganttPlanResultsFileAccessPath, GanttDataPlanRiskResultsDTO ganttRiskResultsFileAccessPath, GanttDataDTO ganttViewDefinitionFile, GanttContextMenuFiltersDTO ganttContextMenuFilter = null, bool filterResourceGanttToLogResources = false)
		{
			_planResults = ganttPlanResultsFileAccessPath;
			_ganttData = ganttViewDefinitionFile;
		}

		/// <summary>
		/// Order matters here: the resource category lookup is loaded first because the resource
		/// usage reader and the resource builders need it, the log loaders must exist before
		/// resources are derived from them, and table targets come last because they read the usage
		/// logs through their open delegates.
		/// </summary>
		private async Task LoadAsync(GanttDataPlanResultsDTO ganttDataPlanResultsDTO, GanttDataPlanRiskResultsDTO ganttDataPlanRiskResultsDTO, GanttDataDTO ganttViewDefinitionFile, GanttContextMenuFiltersDTO ganttContextMenuFilter, bool filterResourceGanttToLogResources)
		{
			// FirstOrDefault yields null when no associated file has the configured relative path;
			// LoadResourceCategoriesAsync then returns an empty lookup.
			Dictionary<string, string> resourceCategoryLookup = await LoadResourceCategoriesAsync(_ganttData.AssociatedFiles.FirstOrDefault(f => f.RelativePath == _ganttData.ResourceNameToCategoryMapFilePath));

			// Each loader gets the plan results, a selector for that log's access path, a factory
			// that turns an opened stream and start time into adapter records, and the associated
			// files. The factory passes the context filter to CreateLogRecords and uses
			// filterResourceGanttToLogResources as its extraRecordRows flag.
			_constraintLog = GanttFileLoader<IConstraintRecord, ConstraintRecordAdapter>.Create(ganttDataPlanResultsDTO, v => v.ConstraintRecordsAccessPath,
				(stream, startTime) => CreateLogRecords(RecordExporter.ReadConstraintRecords(stream, startTime, (Func<ConstraintRecordDTO, bool>)null, null).ToList(), _ganttData.ConstraintLogExpressions, ganttContextMenuFilter, filterResourceGanttToLogResources, (record, expressions, isExtra) => new ConstraintRecordAdapter(record, expressions, isExtra)),
				ganttViewDefinitionFile.AssociatedFiles);
			_resourceStateLog = GanttFileLoader<IResourceStateRecord, ResourceStateRecordAdapter>.Create(ganttDataPlanResultsDTO, v => v.ResourceStateRecordsAccessPath,
				(stream, startTime) => CreateLogRecords(RecordExporter.ReadConstraintRecords(stream, startTime, (Func<ResourceStateRecordDTO, bool>)null, null).ToList(), _ganttData.ResourceStateLogExpressions, ganttContextMenuFilter, filterResourceGanttToLogResources, (record, expressions, isExtra) => new ResourceStateRecordAdapter(record, expressions, isExtra)),
				ganttViewDefinitionFile.AssociatedFiles);
			_resourceCapacityLog = GanttFileLoader<IResourceCapacityRecord, ResourceCapacityRecordAdapter>.Create(ganttDataPlanResultsDTO, v => v.ResourceCapacityRecordsAccessPath,
				(stream, startTime) => CreateLogRecords(RecordExporter.ReadConstraintRecords(stream, startTime, (Func<ResourceCapacityRecordDTO, bool>)null, null).ToList(), _ganttData.ResourceCapacityLogExpressions, ganttContextMenuFilter, filterResourceGanttToLogResources, (record, expressions, isExtra) => new ResourceCapacityRecordAdapter(record, expressions, isExtra)),
				ganttViewDefinitionFile.AssociatedFiles);
			// Only the resource usage reader receives the resource category lookup; the other logs
			// are read without it.
			_resourceUsageLog = GanttFileLoader<IResourceUsageRecord, ResourceUsageRecord>.Create(ganttDataPlanResultsDTO, v => v.ResourceUsageRecordsAccessPath,
				(stream, startTime) => CreateLogRecords(RecordExporter.ReadResourceUsageRecords(stream, startTime, resourceCategoryLookup, (Func<ResourceUsageRecordDTO, bool>)null, null).ToList(), _ganttData.ResourceUsageExpressions, ganttContextMenuFilter, filterResourceGanttToLogResources, (record, expressions, isExtra) => new ResourceUsageRecord(record, expressions, isExtra)),
				ganttViewDefinitionFile.AssociatedFiles);
			_stateObservationLog = GanttFileLoader<IStateObservationRecord, StateObservationRecordAdapter>.Create(ganttDataPlanResultsDTO, v => v.StateObservationRecordsAccessPath,
				(stream, startTime) => CreateLogRecords(RecordExporter.ReadConstraintRecords(stream, startTime, (Func<StateObservationRecordDTO, bool>)null, null).ToList(), _ganttData.StateObservationLogExpressions, ganttContextMenuFilter, filterResourceGanttToLogResources, (record, expressions, isExtra) => new StateObservationRecordAdapter(record, expressions, isExtra)),
				ganttViewDefinitionFile.AssociatedFiles);
			_taskLog = GanttFileLoader<ITaskRecord, TaskLogRecord>.Create(ganttDataPlanResultsDTO, v => v.TaskRecordsAccessPath,
				(stream, startTime) => CreateLogRecords(RecordExporter.ReadConstraintRecords(stream, startTime, (Func<TaskRecordDTO, bool>)null, null).ToList(), _ganttData.TaskLogExpressions, ganttContextMenuFilter, filterResourceGanttToLogResources, (record, expressions, isExtra) => new TaskLogRecord(record, expressions, isExtra)),
				ganttViewDefinitionFile.AssociatedFiles);
			_taskStateLog = GanttFileLoader<ITaskStateRecord, TaskStateRecordAdapter>.Create(ganttDataPlanResultsDTO, v => v.TaskStateRecordsAccessPath,
				(stream, startTime) => CreateLogRecords(RecordExporter.ReadConstraintRecords(stream, startTime, (Func<TaskStateRecordDTO, bool>)null, null).ToList(), _ganttData.TaskStateLogExpressions, ganttContextMenuFilter, filterResourceGanttToLogResources, (record, expressions, isExtra) => new TaskStateRecordAdapter(record, expressions, isExtra)),
				ganttViewDefinitionFile.AssociatedFiles);
			_transporterUsageLog = GanttFileLoader<ITransporterUsageRecord, TransporterUsageRecordAdapter>.Create(ganttDataPlanResultsDTO, v => v.TransporterUsageRecordsAccessPath,
				(stream, startTime) => CreateLogRecords(RecordExporter.ReadConstraintRecords(stream, startTime, (Func<TransporterUsageRecordDTO, bool>)null, null).ToList(), _ganttData.TransporterUsageLogExpressions, ganttContextMenuFilter, filterResourceGanttToLogResources, (record, expressions, isExtra) => new TransporterUsageRecordAdapter(record, expressions, isExtra)),
				ganttViewDefinitionFile.AssociatedFiles);
			_resourceInfoLog = GanttFileLoader<IResourceInfoRecord, ResourceInfoRecord>.Create(ganttDataPlanResultsDTO, v => v.ResourceInfoRecordsAccessPath,
				(stream, startTime) => CreateLogRecords(RecordExporter.ReadConstraintRecords(stream, startTime, (Func<ResourceInfoRecordDTO, bool>)null, null).ToList(), _ganttData.ResourceInfoLogExpressions, ganttContextMenuFilter, filterResourceGanttToLogResources, (record, expressions, isExtra) => new ResourceInfoRecord(record, expressions, isExtra)),
				ganttViewDefinitionFile.AssociatedFiles);

			// True whenever the plan results carry a resource info log path, whether or not a file
			// with that path exists.
			FilterResourceGanttToResourceInfoLog = ganttDataPlanResultsDTO.ResourceInfoRecordsAccessPath != null;

			// Without a resource records file, resources are derived from usage log rows; with
			// one, the file supplies them and the info log only adds resources the file lacks.
			if (string.IsNullOrWhiteSpace(ganttViewDefinitionFile.ResourceRecordsFilePath))
			{
				AddResourcesFromUsageLog(_resourceUsageLog, _resources, resourceCategoryLookup);
				MarkTransporters(_transporterUsageLog, _resources);
			}
			else
			{
				await LoadResourceRecordsAsync(ganttViewDefinitionFile.AssociatedFiles.FirstOrDefault(f => f.RelativePath == ganttViewDefinitionFile.ResourceRecordsFilePath), _resourceRecords, ganttViewDefinitionFile.DayExceptionOverrides, ganttViewDefinitionFile.GeneralExceptionOverrides);
				// The set starts with the names of the file's records so the info log cannot add a
				// second entry for them; it is a new set, so _resourceRecords is not changed by
				// it.
				AddResourcesFromInfoLog(_resourceInfoLog, _resourceInfoResources, resourceCategoryLookup, new HashSet<string>(_resourceRecords.Select(r => r.ObjectName)));
			}

			// Display type 1 expressions feed the resource Gantt and type 2 the owner Gantt, as
			// exposed by UsageLogExpressionsResource and UsageLogExpressionsOwner.
			_usageLogExpressionsResource = _ganttData.ResourceUsageExpressions.Where(e => e.GanttDisplayType == 1).Select(e => new LogExpressionInfoWrapper(e)).ToList();
			_usageLogExpressionsOwner = _ganttData.ResourceUsageExpressions.Where(e => e.GanttDisplayType == 2).Select(e => new LogExpressionInfoWrapper(e)).ToList();

			_stateStatisticCategories = await LoadResourceCategoriesAsync(_ganttData.AssociatedFiles.FirstOrDefault(f => f.RelativePath == _ganttData.StateStatisticNameToCategoryMapFilePath));

			// The usage logs' open delegates are handed on so the table-target readers can read
			// those files a second time from the start.
			await LoadTableTargetsAsync(ganttDataPlanResultsDTO, ganttDataPlanRiskResultsDTO, ganttViewDefinitionFile, _resourceUsageLog.OpenReadDelegate, _transporterUsageLog.OpenReadDelegate);
		}

		/// <summary>
		/// Runs FilterRecords and wraps each DTO with createRecord: matching records get isExtra
		/// false and, when extraRecordRows is set, the non-matching ones follow with isExtra true.
		/// The result is a deferred Select, so every enumeration calls createRecord again and
		/// builds new adapter objects.
		/// </summary>
		private IEnumerable<TRecord> CreateLogRecords<TDto, TRecord>(List<TDto> records, LogExpressionDTO[] logExpressions, GanttContextMenuFiltersDTO filter, bool extraRecordRows, Func<TDto, LogExpressionDTO[], bool, TRecord> createRecord)
		{
			LogExpressionDTO[] expressions = null;
			if (logExpressions != null)
			{
				// ToArray gives the records a fresh array, so later changes to the view
				// definition's expression array do not reach records built from it.
				expressions = logExpressions.ToArray();
			}
			FilterResult filterResult = FilterRecords(records, filter, extraRecordRows);
			IEnumerable<TRecord> result = ((IEnumerable)filterResult.ExcludedRecords).Cast<TDto>().Select(r => createRecord(r, expressions, false));
			if (extraRecordRows && filterResult.IncludedRecords != null)
			{
				IEnumerable<TRecord> extraRecords = ((IEnumerable)filterResult.IncludedRecords).Cast<TDto>().Select(r => createRecord(r, expressions, true));
				// Count enumerates the extra records once, creating and discarding their adapters
				// just to decide whether to concatenate.
				if (extraRecords.Count() > 0)
				{
					result = result.Concat(extraRecords);
				}
			}
			return result;
		}

		/// <summary>
		/// Reads a name-to-category list from the file's binary stream. A null file info gives a
		/// null stream, which using accepts, and the result is an empty dictionary. Duplicate names
		/// in the file make ToDictionary throw ArgumentException.
		/// </summary>
		private static async Task<Dictionary<string, string>> LoadResourceCategoriesAsync(FileInfoDTO resourceCategoryFileInfo)
		{
			ResourceNameToCategoryList fileRecords = new ResourceNameToCategoryList();
			using (Stream stream = await (resourceCategoryFileInfo?.OpenReadAsync() ?? Task.FromResult<Stream>(null)))
			{
				if (stream != null)
				{
					using (BinaryReader binaryReader = new BinaryReader(stream))
					{
						fileRecords.ReadFromBinary(binaryReader);
					}
				}
			}
			return fileRecords.ToDictionary(i => i.Name, j => j.Category);
		}

		/// <summary>
		/// Turns a plan or risk cell value into a number for plotting: doubles pass through,
		/// DateTimes become hours after startTime, bools become 1 or 0, ints and longs widen. Text
		/// is parsed only for the DateTime data type; null, the text "NaN" and anything else
		/// unrecognised give NaN rather than null.
		/// </summary>
		private static double? ConvertToDouble(object value, DateTime startTime, string dataType)
		{
			if (value == null)
			{
				return double.NaN;
			}
			if (value is double doubleValue)
			{
				return doubleValue;
			}
			if (value is DateTime dateTime)
			{
				// Example: with startTime 08:00 and a value of 14:30 the same day, the result is
				// 6.5 hours; times before the start give negative hours.
				return (dateTime - startTime).TotalHours;
			}
			string text = value as string;
			if (text != null)
			{
				if (dataType == "DateTime")
				{
					if (text == "NaN")
					{
						return double.NaN;
					}
					// The exact format expects text like "2024-01-01 14:30:00.5"; FFFFFFF allows
					// zero to seven fraction digits, and RoundtripKind keeps any Kind the text
					// implies. Text that fails to parse falls through to NaN.
					if (DateTime.TryParseExact(text, "yyyy\\-MM\\-dd HH\\:mm\\:ss.FFFFFFF", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime parsedTime))
					{
						return (parsedTime - startTime).TotalHours;
					}
				}
				else if (dataType == "Real")
				{
					// For Real text the "NaN" check and the final return both give NaN, so no Real
					// text is parsed into a number here.
					if (text == "NaN")
					{
						return double.NaN;
					}
				}
			}
			else
			{
				if (value is bool boolValue)
				{
					return boolValue ? 1d : 0d;
				}
				if (value is int intValue)
				{
					return intValue;
				}
				if (value is long longValue)
				{
					return longValue;
				}
			}
			return double.NaN;
		}

		/// <summary>
		/// Copies the plan values and risk analysis SQLite files, when present, into a temporary
		/// directory and opens each read-only. Targets are built for both usage logs before the
		/// connections close, because the lookup delegates below hold the connections and cache
		/// readers over them. A missing file leaves its connection null, and its delegate then
		/// returns null for every lookup.
		/// </summary>
		private async Task LoadTableTargetsAsync(GanttDataPlanResultsDTO planResults, GanttDataPlanRiskResultsDTO riskResults, GanttDataDTO ganttViewDefinitionFile, Func<Task<Stream>> resourceUsageOpenReadAsync, Func<Task<Stream>> transporterUsageOpenReadAsync)
		{
			// Disposing the handle at the end of the using block is what removes the copied files.
			using (TempFolder.TempDirectoryHandle tempDirectory = TempFolder.Default.CreateTempDirectory(""))
			{
				FileInfoDTO planValuesFile = ganttViewDefinitionFile.AssociatedFiles.FirstOrDefault(f => f.RelativePath == planResults.TableTargetPlanValuesAccessPath);
				if (planValuesFile != null)
				{
					using (Stream stream = await planValuesFile.OpenReadAsync())
					using (FileStream fileStream = File.OpenWrite(Path.Combine(tempDirectory.DirectoryPath, "TableTargetPlanValues.sqlite")))
					{
						await stream.CopyToAsync(fileStream);
					}
				}

				FileInfoDTO riskAnalysisFile = ganttViewDefinitionFile.AssociatedFiles.FirstOrDefault(f => f.RelativePath == riskResults.RiskAnalysisTableTargetResultsAccessPath);
				if (riskAnalysisFile != null)
				{
					using (Stream stream = await riskAnalysisFile.OpenReadAsync())
					using (FileStream fileStream = File.OpenWrite(Path.Combine(tempDirectory.DirectoryPath, "TableTargetRiskAnalysis.sqlite")))
					{
						await stream.CopyToAsync(fileStream);
					}
				}

				// Pooling is turned off so that disposing a connection closes the underlying file
				// instead of keeping it open in a pool while the temporary directory is removed.
				string planConnectionString = new SqliteConnectionStringBuilder { DataSource = Path.Combine(tempDirectory.DirectoryPath, "TableTargetPlanValues.sqlite"), Mode = SqliteOpenMode.ReadOnly, Pooling = false }.ToString();
				using (SqliteConnection planConnection = planValuesFile != null ? new SqliteConnection(planConnectionString) : null)
				{
					planConnection?.Open();
					string riskConnectionString = new SqliteConnectionStringBuilder { DataSource = Path.Combine(tempDirectory.DirectoryPath, "TableTargetRiskAnalysis.sqlite"), Mode = SqliteOpenMode.ReadOnly, Pooling = false }.ToString();
					using (SqliteConnection riskConnection = riskAnalysisFile != null ? new SqliteConnection(riskConnectionString) : null)
					{
						riskConnection?.Open();

						// Groups the configured target columns by table name; the builders skip
						// any table that has no entry here.
						Dictionary<string, GanttDataTableTargetColumnDTO[]> tableTargetColumns = _ganttData.TableTargetColumns.GroupBy(c => c.TableName).ToDictionary(g => g.Key, g => g.ToArray());
						StatisticConfidenceIntervalType confidenceIntervalType = ganttViewDefinitionFile.RiskAnalysisConfidenceLevelType;

						Dictionary<TableTargetKey, GridTable.IRowValueReader> riskReaders = new Dictionary<TableTargetKey, GridTable.IRowValueReader>();
						// Returns risk statistics for one table, row and target, or null when
						// there is no risk file or no value for that row. Readers are cached per
						// table and target, so each one is opened once however many rows are read.
						Func<TableTargetInfoLookup, string, TableTargetRiskInfo?> getRiskInfo = (lookup, dataType) =>
						{
							if (riskConnection == null)
							{
								return null;
							}
							TableTargetKey key = new TableTargetKey(lookup.TableName, lookup.TargetName);
							if (!riskReaders.TryGetValue(key, out GridTable.IRowValueReader reader))
							{
								reader = GridTableFactory.OpenRiskTable(riskConnection, (CodeIdentifier)lookup.TableName).OpenRowReader(lookup.TargetName);
								riskReaders[key] = reader;
							}
							// The reader is addressed one higher than the logged row number, so
							// logged row 0 reads row 1.
							if (reader.ReadTargetRowValue(lookup.RowNumber + 1, out object riskAverage, out object lowerPercentile, out object upperPercentile, out double? withinBoundsProbability, out double? aboveLowerBoundProbability, out double? belowUpperBoundProbability))
							{
								double? average = ConvertToDouble(riskAverage, ganttViewDefinitionFile.StartTime, dataType);
								double? lower = ConvertToDouble(lowerPercentile, ganttViewDefinitionFile.StartTime, dataType);
								double? upper = ConvertToDouble(upperPercentile, ganttViewDefinitionFile.StartTime, dataType);
								if (withinBoundsProbability.HasValue)
								{
									// Probabilities arrive as percentages and are scaled to
									// fractions, for example 85 becomes 0.85; a missing
									// probability becomes NaN below.
									withinBoundsProbability = withinBoundsProbability / 100d;
								}
								if (aboveLowerBoundProbability.HasValue)
								{
									aboveLowerBoundProbability = aboveLowerBoundProbability / 100d;
								}
								if (belowUpperBoundProbability.HasValue)
								{
									belowUpperBoundProbability = belowUpperBoundProbability / 100d;
								}
								return new TableTargetRiskInfo(average.GetValueOrDefault(double.NaN), lower.GetValueOrDefault(double.NaN), upper.GetValueOrDefault(double.NaN), withinBoundsProbability.GetValueOrDefault(double.NaN), aboveLowerBoundProbability.GetValueOrDefault(double.NaN), belowUpperBoundProbability.GetValueOrDefault(double.NaN));
							}
							return null;
						};

						Dictionary<TableTargetKey, GridTable2.IRowValueReader> planReaders = new Dictionary<TableTargetKey, GridTable2.IRowValueReader>();
						// Returns the plan value, bounds and status for one cell, or null when
						// there is no plan file or no row. Bounds that the column lacks are left
						// null instead of being read, so a missing bound stays distinct from NaN.
						Func<TableTargetInfoLookup, string, bool, bool, TableTargetPlanInfo?> getPlanInfo = (lookup, dataType, lacksLowerBound, lacksUpperBound) =>
						{
							if (planConnection == null)
							{
								return null;
							}
							TableTargetKey key = new TableTargetKey(lookup.TableName, lookup.TargetName);
							if (!planReaders.TryGetValue(key, out GridTable2.IRowValueReader reader))
							{
								reader = GridTableFactory.OpenPlanTable(planConnection, (CodeIdentifier)lookup.TableName).CreateRowReader(lookup.TargetName);
								planReaders[key] = reader;
							}
							if (reader.ReadTargetRowValue(lookup.RowNumber + 1, out string status, out object value, out object upperBound, out object lowerBound))
							{
								double? planValue = ConvertToDouble(value, ganttViewDefinitionFile.StartTime, dataType);
								double? upper = null;
								if (!lacksUpperBound)
								{
									upper = ConvertToDouble(upperBound, ganttViewDefinitionFile.StartTime, dataType);
								}
								double? lower = null;
								if (!lacksLowerBound)
								{
									lower = ConvertToDouble(lowerBound, ganttViewDefinitionFile.StartTime, dataType);
								}
								return new TableTargetPlanInfo(planValue, lower, upper, status);
							}
							return null;
						};

						await BuildTableTargetsAsync(planResults, resourceUsageOpenReadAsync, _resourceUsageTargetResults, ganttViewDefinitionFile, getPlanInfo, getRiskInfo, tableTargetColumns, confidenceIntervalType, ReadResourceUsageTableRowsAsync);
						await BuildTableTargetsAsync(planResults, transporterUsageOpenReadAsync, _transporterUsageTargetResults, ganttViewDefinitionFile, getPlanInfo, getRiskInfo, tableTargetColumns, confidenceIntervalType, ReadTransporterUsageTableRowsAsync);

						// Plan readers are disposed here, while their connection is still open.
						foreach (KeyValuePair<TableTargetKey, GridTable2.IRowValueReader> planReader in planReaders)
						{
							planReader.Value.Dispose();
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads the table rows referenced by one usage log and keeps only the last row seen for
		/// each pair of first and second key parts. Walking the list backwards lets the first hit
		/// win, so for rows (T, A, 3) then (T, A, 7) only row 7 is kept. Each kept pair with
		/// configured columns then yields targets through AddTableTargets, in the order of the
		/// deduplicated dictionary.
		/// </summary>
		private static async Task BuildTableTargetsAsync(GanttDataPlanResultsDTO planResults, Func<Task<Stream>> openReadAsyncMethod, List<RiskTargetWrapper> targetResults, GanttDataDTO ganttViewDefinitionFile, Func<TableTargetInfoLookup, string, bool, bool, TableTargetPlanInfo?> getPlanInfo, Func<TableTargetInfoLookup, string, TableTargetRiskInfo?> getRiskInfo, Dictionary<string, GanttDataTableTargetColumnDTO[]> tableTargetColumns, StatisticConfidenceIntervalType confidenceIntervalType, Func<Func<Task<Stream>>, Task<List<TableTargetRow>>> readTableRows)
		{
			List<TableTargetRow> tableRows = await readTableRows(openReadAsyncMethod);
			Dictionary<Tuple<string, string>, TableTargetRow> lastRows = new Dictionary<Tuple<string, string>, TableTargetRow>();
			for (int index = tableRows.Count - 1; index >= 0; index--)
			{
				TableTargetRow row = tableRows[index];
				Tuple<string, string> key = Tuple.Create(row.TableName, row.TargetName);
				if (!lastRows.ContainsKey(key))
				{
					lastRows[key] = row;
				}
			}
			foreach (KeyValuePair<Tuple<string, string>, TableTargetRow> entry in lastRows)
			{
				// objectName takes the first key part and tableName the second; tableName is the
				// one looked up in tableTargetColumns and used as the display prefix.
				string objectName = entry.Key.Item1;
				string tableName = entry.Key.Item2;
				int rowNumber = entry.Value.RowNumber;
				if (tableTargetColumns.TryGetValue(tableName, out GanttDataTableTargetColumnDTO[] columns))
				{
					string displayPrefix = tableName;
					AddTableTargets(objectName, tableName, displayPrefix, rowNumber, columns, targetResults, ganttViewDefinitionFile, getRiskInfo, getPlanInfo, confidenceIntervalType);
				}
			}
		}

		/// <summary>
		/// Creates one RiskTargetWrapper per configured column that has plan data, risk data or
		/// both; columns with neither are skipped. The display name falls back to the column name
		/// when blank, and the full name joins prefix and display name with a dot, for example
		/// "Orders" and "Due" give "Orders.Due".
		/// </summary>
		private static void AddTableTargets(string objectName, string tableName, string displayPrefix, int rowNumber, GanttDataTableTargetColumnDTO[] columns, List<RiskTargetWrapper> targetResults, GanttDataDTO ganttViewDefinitionFile, Func<TableTargetInfoLookup, string, TableTargetRiskInfo?> getRiskInfo, Func<TableTargetInfoLookup, string, bool, bool, TableTargetPlanInfo?> getPlanInfo, StatisticConfidenceIntervalType confidenceIntervalType)
		{
			foreach (GanttDataTableTargetColumnDTO column in columns)
			{
				string name = column.Name;
				string dataType = column.DataType;
				string displayName = column.DisplayName;
				if (string.IsNullOrWhiteSpace(displayName))
				{
					displayName = column.Name;
				}
				TableTargetRiskInfo? riskInfo = getRiskInfo(new TableTargetInfoLookup(tableName, rowNumber, name), dataType);
				TableTargetPlanInfo? planInfo = getPlanInfo(new TableTargetInfoLookup(tableName, rowNumber, name), dataType, column.LacksLowerBoundExpression, column.LacksUpperBoundExpression);
				if (planInfo.HasValue || riskInfo.HasValue)
				{
					string fullName = string.Join(".", new string[] { displayPrefix, displayName });
					// The date flag compares the column's data type text with the enum name, so it
					// is set only for the exact text "DateTime".
					RiskTargetWrapper target = new RiskTargetWrapper(name, displayName, fullName, objectName, dataType == TargetExpressionDataFormat.DateTime.ToString(), true, column.LacksLowerBoundExpression, column.LacksUpperBoundExpression);
					if (planInfo.HasValue)
					{
						target.ApplyPlanAndBounds(planInfo.Value.Value, planInfo.Value.LowerBound, planInfo.Value.UpperBound, planInfo.Value.Status);
					}
					if (riskInfo.HasValue)
					{
						target.ApplyRiskResults(riskInfo.Value.RiskAverage, riskInfo.Value.LowerPercentile, riskInfo.Value.UpperPercentile, riskInfo.Value.WithinBoundsProbability, riskInfo.Value.AboveLowerBoundProbability, riskInfo.Value.BelowUpperBoundProbability, ganttViewDefinitionFile);
					}
					targetResults.Add(target);
				}
			}
		}

		/// <summary>
		/// Returns the table rows referenced by the resource usage log, or an empty list when there
		/// is no open delegate. The key selector returns its fourth argument, and each table
		/// reference callback appends a TableTargetRow to the shared list.
		/// </summary>
		private static async Task<List<TableTargetRow>> ReadResourceUsageTableRowsAsync(Func<Task<Stream>> openReadAsyncMethod)
		{
			List<TableTargetRow> tableTargetRows = new List<TableTargetRow>();
			if (openReadAsyncMethod == null)
			{
				return tableTargetRows;
			}
			using (Stream stream = await openReadAsyncMethod())
			using (BinaryReader binaryReader = new BinaryReader(stream))
			{
				// The returned sequence is enumerated with ToArray while the stream is still open
				// and then discarded; only the rows the callback added to tableTargetRows are
				// kept.
				TableRecordReaders.ReadTableRecords<string, List<TableTargetRow>>(binaryReader, null,
					(_, _, _, recordKey, _, _, _, _, _, _, _, _, _, _, _, _, _, _, _, _, _, _, _, _, _) => recordKey,
					null,
					_ => tableTargetRows,
					(tableName, rows, targetName, rowNumber) => rows.Add(new TableTargetRow(tableName, targetName, rowNumber)),
					null, null, null, null).ToArray();
			}
			return tableTargetRows;
		}

		/// <summary>
		/// Same as the resource usage reader but for the transporter usage log's connection
		/// records, whose key selector returns its third argument.
		/// </summary>
		private static async Task<List<TableTargetRow>> ReadTransporterUsageTableRowsAsync(Func<Task<Stream>> openReadAsyncMethod)
		{
			List<TableTargetRow> tableTargetRows = new List<TableTargetRow>();
			if (openReadAsyncMethod == null)
			{
				return tableTargetRows;
			}
			using (Stream stream = await openReadAsyncMethod())
			using (BinaryReader binaryReader = new BinaryReader(stream))
			{
				TableRecordReaders.ReadConnectionRecords<string, List<TableTargetRow>>(binaryReader, null,
					(_, _, recordKey, _, _, _, _, _, _, _, _, _, _, _, _) => recordKey,
					_ => tableTargetRows,
					(tableName, rows, targetName, rowNumber) => rows.Add(new TableTargetRow(tableName, targetName, rowNumber)),
					null, null, null, null).ToArray();
			}
			return tableTargetRows;
		}

		/// <summary>
		/// Creates one stub resource per distinct resource ID in the usage log, keeping the first
		/// record's name and category for each ID. A trailing bracketed suffix is removed and marks
		/// the resource as a generic capacity type, for example "Crane[2]" becomes ID "Crane".
		/// Records with a null ID are skipped.
		/// </summary>
		private static void AddResourcesFromUsageLog(IEnumerable<ResourceUsageRecord> result, List<StubResource> resourceRecords, Dictionary<string, string> resourceCategoryLookup)
		{
			HashSet<string> existingIds = new HashSet<string>();
			foreach (ResourceUsageRecord record in result)
			{
				bool isGenericCapacityType = false;
				string resourceId = record.ResourceId;
				if (resourceId != null && resourceId.EndsWith("]"))
				{
					resourceId = resourceId.Substring(0, resourceId.IndexOf("["));
					isGenericCapacityType = true;
				}
				if (resourceId != null && !existingIds.Contains(resourceId))
				{
					existingIds.Add(resourceId);
					string resourceName = record.ResourceName;
					if (resourceName != null && resourceName.EndsWith("]"))
					{
						resourceName = resourceName.Substring(0, resourceName.IndexOf("["));
					}
					string category = record.ResourceCategory;
					// The record's own category wins; when it is blank and the name is known, the
					// lookup supplies it, and an unknown name gives an empty category. A null name
					// keeps the record's blank category.
					if (string.IsNullOrWhiteSpace(category) && resourceName != null && !resourceCategoryLookup.TryGetValue(resourceName, out category))
					{
						category = string.Empty;
					}
					resourceRecords.Add(new StubResource(resourceId, resourceName, category, isGenericCapacityType));
				}
			}
		}

		/// <summary>
		/// Sets IsTransporter on every stub resource whose ObjectName equals a transporter ID from
		/// the transporter log, after removing a bracketed suffix the same way. IDs with no
		/// matching resource are ignored. Duplicate ObjectName values among the stubs make
		/// ToDictionary throw.
		/// </summary>
		private static void MarkTransporters(IEnumerable<TransporterUsageRecordAdapter> result, List<StubResource> resourceRecords)
		{
			Dictionary<string, StubResource> existingResourceRecordLookup = resourceRecords.ToDictionary(r => r.ObjectName);
			foreach (TransporterUsageRecordAdapter record in result)
			{
				string transporterId = record.TransporterId;
				if (transporterId.EndsWith("]"))
				{
					transporterId = transporterId.Substring(0, transporterId.IndexOf("["));
				}
				StubResource resource = null;
				if (existingResourceRecordLookup.TryGetValue(transporterId, out resource) && !resource.IsTransporter)
				{
					resource.SetIsTransporter(true);
				}
			}
		}

		/// <summary>
		/// Adds a stub for each resource ID in the info log that is not yet in existingIds, which
		/// the caller seeds with the resource file's names. IDs lose a bracketed suffix and are
		/// then reduced to the first group of ResourceIdPattern when it matches; either step marks
		/// a generic capacity type. The name gets the same treatment without affecting the flag.
		/// </summary>
		private static void AddResourcesFromInfoLog(IEnumerable<ResourceInfoRecord> foundResourceInfoLogResult, List<StubResource> resourceRecords, Dictionary<string, string> resourceCategoryLookup, HashSet<string> existingIds)
		{
			foreach (ResourceInfoRecord record in foundResourceInfoLogResult)
			{
				bool isGenericCapacityType = false;
				string resourceId = record.ResourceId;
				if (resourceId != null && resourceId.EndsWith("]"))
				{
					resourceId = resourceId.Substring(0, resourceId.IndexOf("["));
					isGenericCapacityType = true;
				}
				if (resourceId != null)
				{
					Match match = ResourceGanttView.ResourceIdPattern().Match(resourceId);
					if (match != null && match.Success && match.Groups.Count >= 2)
					{
						resourceId = match.Groups[1].Value;
						isGenericCapacityType = true;
					}
				}
				if (resourceId != null && !existingIds.Contains(resourceId))
				{
					existingIds.Add(resourceId);
					string resourceName = record.ResourceName;
					if (resourceName != null && resourceName.EndsWith("]"))
					{
						resourceName = resourceName.Substring(0, resourceName.IndexOf("["));
					}
					Match match2 = resourceName != null ? ResourceGanttView.ResourceIdPattern().Match(resourceName) : null;
					if (match2 != null && match2.Success && match2.Groups.Count >= 2)
					{
						resourceName = match2.Groups[1].Value;
					}
					// Unlike the usage log path, the category here comes only from the lookup;
					// names that are null or not in the lookup get an empty category.
					string category = string.Empty;
					if (resourceName != null && !resourceCategoryLookup.TryGetValue(resourceName, out category))
					{
						category = string.Empty;
					}
					resourceRecords.Add(new StubResource(resourceId, resourceName, category, isGenericCapacityType));
				}
			}
		}

		/// <summary>
		/// Reads resource records from the binary file and attaches the day and general exception
		/// overrides configured for each record's ObjectName. Null override arrays leave every
		/// record without overrides, and a missing file gives no records. Overrides for names not
		/// in the file are ignored.
		/// </summary>
		private static async Task LoadResourceRecordsAsync(FileInfoDTO resourceRecordsInfo, List<ResourceRecordAdapter> resourceRecords, DayExceptionDTO[] dayExceptionOverrideList, GeneralExceptionDTO[] generalExceptionOverrideList)
		{
			ResourceRecordList fileRecords = new ResourceRecordList();
			using (Stream stream = await (resourceRecordsInfo?.OpenReadAsync() ?? Task.FromResult<Stream>(null)))
			{
				if (stream != null)
				{
					using (BinaryReader binaryReader = new BinaryReader(stream))
					{
						fileRecords.ReadFromBinary(binaryReader);
					}
				}
			}
			Dictionary<string, DayExceptionDTO[]> dayExceptionOverrides = dayExceptionOverrideList?.GroupBy(e => e.ResourceName).ToDictionary(g => g.Key, g => g.ToArray());
			Dictionary<string, GeneralExceptionDTO[]> generalExceptionOverrides = generalExceptionOverrideList?.GroupBy(e => e.ResourceName).ToDictionary(g => g.Key, g => g.ToArray());
			foreach (ResourceRecord resourceRecord in fileRecords)
			{
				DayExceptionDTO[] dayExceptions = null;
				GeneralExceptionDTO[] generalExceptions = null;
				dayExceptionOverrides?.TryGetValue(resourceRecord.ObjectName, out dayExceptions);
				generalExceptionOverrides?.TryGetValue(resourceRecord.ObjectName, out generalExceptions);
				resourceRecords.Add(new ResourceRecordAdapter(resourceRecord, dayExceptions, generalExceptions));
			}
		}

		/// <summary>
		/// Returns either the usage-log stubs, when no resource records were loaded, or the loaded
		/// records followed by the info-log stubs. When a resource records file was configured but
		/// held no records, _resources was never filled, so nothing is returned. The iterator is
		/// lazy and reflects the lists at enumeration time.
		/// </summary>
		public IEnumerable<IResourceRecord> ExistingResourceObjects
		{
			get
			{
				if (_resourceRecords.Count == 0)
				{
					foreach (StubResource resource in _resources)
					{
						yield return resource;
					}
				}
				else
				{
					foreach (ResourceRecordAdapter resourceRecord in _resourceRecords)
					{
						yield return resourceRecord;
					}
					foreach (StubResource resource in _resourceInfoResources)
					{
						yield return resource;
					}
				}
			}
		}

		public IEnumerable<ITable> ExistingTables => Enumerable.Empty<ITable>();

		/// <summary>
		/// A view without an end time reports DateTime.MaxValue here and ModelRunInfinite true.
		/// </summary>
		public DateTime ModelEndTime => _ganttData.EndTime ?? DateTime.MaxValue;

		public TimeSpan ModelFreezeTime => TimeSpan.Zero;

		public string ModelName => _ganttData.Name;

		public DateTime ModelStartTime => _ganttData.StartTime;

		public DateTime? ModelTimePaused => null;

		public bool ModelRunInfinite => !_ganttData.EndTime.HasValue;

		public IEnumerable<IConstraintRecord> ConstraintLog => _constraintLog;

		public IEnumerable<IResourceCapacityRecord> ResourceCapacityLog => _resourceCapacityLog;

		public IEnumerable<IResourceStateRecord> ResourceStateLog => _resourceStateLog;

		public IEnumerable<IResourceUsageRecord> ResourceUsageLog => _resourceUsageLog;

		public IEnumerable<IStateObservationRecord> StateObservationLog => _stateObservationLog;

		public IEnumerable<ITaskRecord> TaskLog => _taskLog;

		public IEnumerable<ITaskStateRecord> TaskStateLog => _taskStateLog;

		public IEnumerable<ITransporterUsageRecord> TransporterUsageLog => _transporterUsageLog;

		public IEnumerable<IResourceInfoRecord> ResourceInfoLog => _resourceInfoLog;

		/// <summary>
		/// Set once in LoadAsync from whether a resource info log path exists.
		/// </summary>
		public bool FilterResourceGanttToResourceInfoLog { get; private set; }

		public IEnumerable<ITargetRiskRecord> ResourceUsageLogTargetResults => _resourceUsageTargetResults;

		public IEnumerable<ITargetRiskRecord> TransporterUsageLogTargetResults => _transporterUsageTargetResults;

		public IEnumerable<ILogExpressionInfo> UsageLogExpressionsResource => _usageLogExpressionsResource;

		public IEnumerable<ILogExpressionInfo> UsageLogExpressionsOwner => _usageLogExpressionsOwner;

		public int InteractiveResultsVersion => 1;

		public int PlanResultsVersion => 1;

		public int RiskResultsVersion => 1;

		public string ActiveOwnerGanttGroupingExpression => _ganttData.ActiveOwnerGanttGroupingExpressionName;

		/// <summary>
		/// Returns the expression name for the first active entry with the given purpose, or null
		/// when there is no list or no entry.
		/// </summary>
		public string ActiveResourceUsageLogExpressionFor(string purpose)
		{
			ActiveExpressionDTO[] expressions = _ganttData.ActiveResourceUsageLogExpressions;
			if (expressions == null)
			{
				return null;
			}
			return expressions.FirstOrDefault(e => e.Purpose == purpose)?.ExpressionName;
		}

		public string ActiveTaskLogExpressionFor(string purpose)
		{
			ActiveExpressionDTO[] expressions = _ganttData.ActiveTaskLogExpressions;
			if (expressions == null)
			{
				return null;
			}
			return expressions.FirstOrDefault(e => e.Purpose == purpose)?.ExpressionName;
		}

		/// <summary>
		/// Null or empty names are ignored, so the active grouping expression cannot be cleared
		/// through this method.
		/// </summary>
		public void SetActiveOwnerGanttGroupingExpression(string expressionName)
		{
			if (!string.IsNullOrEmpty(expressionName))
			{
				_ganttData.ActiveOwnerGanttGroupingExpressionName = expressionName;
			}
		}

		/// <summary>
		/// Updates the entry for purpose in place or appends a new one, then stores a new array on
		/// the view definition; with no list yet, a single-entry array is created. Updating in
		/// place also changes the entry object held by the previous array.
		/// </summary>
		public void SetActiveResourceUsageLogExpression(string purpose, string expressionName)
		{
			List<ActiveExpressionDTO> expressions = _ganttData.ActiveResourceUsageLogExpressions?.ToList();
			if (expressions != null)
			{
				ActiveExpressionDTO expression = expressions.FirstOrDefault(e => e.Purpose == purpose);
				if (expression != null)
				{
					expression.ExpressionName = expressionName;
				}
				else
				{
					expression = new ActiveExpressionDTO { Purpose = purpose, ExpressionName = expressionName };
					expressions.Add(expression);
				}
				_ganttData.ActiveResourceUsageLogExpressions = expressions.ToArray();
				return;
			}
			_ganttData.ActiveResourceUsageLogExpressions = new ActiveExpressionDTO[] { new ActiveExpressionDTO { Purpose = purpose, ExpressionName = expressionName } };
		}

		/// <summary>
		/// Same update-or-append logic as SetActiveResourceUsageLogExpression, applied to the task
		/// log's active expressions.
		/// </summary>
		public void SetActiveTaskLogExpression(string purpose, string expressionName)
		{
			List<ActiveExpressionDTO> expressions = _ganttData.ActiveTaskLogExpressions?.ToList();
			if (expressions != null)
			{
				ActiveExpressionDTO expression = expressions.FirstOrDefault(e => e.Purpose == purpose);
				if (expression != null)
				{
					expression.ExpressionName = expressionName;
				}
				else
				{
					expression = new ActiveExpressionDTO { Purpose = purpose, ExpressionName = expressionName };
					expressions.Add(expression);
				}
				_ganttData.ActiveTaskLogExpressions = expressions.ToArray();
				return;
			}
			_ganttData.ActiveTaskLogExpressions = new ActiveExpressionDTO[] { new ActiveExpressionDTO { Purpose = purpose, ExpressionName = expressionName } };
		}

		public Color TargetLowRiskColor => Color.LightGreen;

		public bool UseCachedRecords => false;

		public bool CanUseAdvancedLogs => true;

		/// <summary>
		/// Only records that are ResourceUsageItem instances supply clipped parts; any other
		/// record, or a null result, gives an empty array.
		/// </summary>
		public TimeRange[] GetNonProcessingTimesFor(IResourceUsageRecord record)
		{
			return (record as ResourceUsageItem)?.GetClippedParts() ?? Array.Empty<TimeRange>();
		}

		/// <summary>
		/// The category is read only from ResourceUsageRecord instances; other record types get an
		/// empty string.
		/// </summary>
		public string GetDisplayCategoryFor(IResourceUsageRecord record)
		{
			return (record as ResourceUsageRecord)?.ResourceCategory ?? string.Empty;
		}

		/// <summary>
		/// State details come only from TaskLogRecord instances; other records, or a null result,
		/// give an empty array.
		/// </summary>
		public ITaskStateRecord[] GetTaskStatesFor(ITaskRecord record)
		{
			ITaskStateRecord[] states = (record as TaskLogRecord)?.GetStateDetails();
			return states ?? Array.Empty<ITaskStateRecord>();
		}

		/// <summary>
		/// The record's own DisplayCategory takes precedence; otherwise the category map loaded
		/// from the state statistic file is used, and an unknown name gives null.
		/// </summary>
		public string GetStateStatisticCategoryPath(string statisticName, IStateObservationRecord record)
		{
			if (!string.IsNullOrWhiteSpace(record.DisplayCategory))
			{
				return record.DisplayCategory;
			}
			string categoryPath = null;
			if (_stateStatisticCategories.TryGetValue(statisticName, out categoryPath))
			{
				return categoryPath;
			}
			return null;
		}

		/// <summary>
		/// No reload waiter is provided; callers receive null.
		/// </summary>
		public IDisposable CreateReloadWaiter()
		{
			return null;
		}

		/// <summary>
		/// Every property reports DateTime.MaxValue as its time value.
		/// </summary>
		public DateTime GetTimeValueOfProperty(IProperty property)
		{
			return DateTime.MaxValue;
		}

		public string[] GetListContents(string listName, IResourceUsageRecord record)
		{
			return null;
		}

		/// <summary>
		/// Wraps the single exceptions list in a composite list without adding other sources; the
		/// work period variant below does the same.
		/// </summary>
		public CompositeBindingList<object> CreateWorkDayExceptionsDataSource(IBindingList exceptions)
		{
			return new CompositeBindingList<object>(new IBindingList[] { exceptions });
		}

		public CompositeBindingList<object> CreateWorkPeriodExceptionsDataSource(IBindingList exceptions)
		{
			return new CompositeBindingList<object>(new IBindingList[] { exceptions });
		}

		/// <summary>
		/// Returns null, as GetListContents and CreateReloadWaiter do, so callers must handle a
		/// missing result.
		/// </summary>
		public object CreateActualTimeIndexTableCellThing(ITable table, ITableColumn column, IProperty property)
		{
			return null;
		}

		public void NotifyExceptionsCreated(object[] exceptions)
		{
		}

		/// <summary>
		/// Always reports 0 for every unit type.
		/// </summary>
		public int GetDisplayUnitsForType(DorvetecUnitType unitType)
		{
			return 0;
		}

		/// <summary>
		/// Builds tooltip rows from the resource usage expressions marked ShowInTooltips: name, the
		/// record's value for that expression and an empty third item. The record must implement
		/// IRuntimeLogRecord, or the cast throws InvalidCastException.
		/// </summary>
		public Tuple<string, object, string>[] GetResourceLogCustomColumns(IResourceUsageRecord record)
		{
			return _ganttData.ResourceUsageExpressions.Where(e => e.ShowInTooltips).Select(e => Tuple.Create<string, object, string>(e.Name, ((IRuntimeLogRecord)record).GetLogExpressionValue(e.Name), string.Empty)).ToArray();
		}

		/// <summary>
		/// The task, resource info, constraint, resource state, capacity, transporter, task state
		/// and state observation variants follow the same pattern with their own expression arrays.
		/// </summary>
		public Tuple<string, object, string>[] GetTaskLogCustomColumns(ITaskRecord record)
		{
			return _ganttData.TaskLogExpressions.Where(e => e.ShowInTooltips).Select(e => Tuple.Create<string, object, string>(e.Name, ((IRuntimeLogRecord)record).GetLogExpressionValue(e.Name), string.Empty)).ToArray();
		}

		public Tuple<string, object, string>[] GetResourceInfoLogCustomColumns(IResourceInfoRecord record)
		{
			return _ganttData.ResourceInfoLogExpressions.Where(e => e.ShowInTooltips).Select(e => Tuple.Create<string, object, string>(e.Name, ((IRuntimeLogRecord)record).GetLogExpressionValue(e.Name), string.Empty)).ToArray();
		}

		public Tuple<string, object, string>[] GetConstraintLogCustomColumns(IConstraintRecord record)
		{
			return _ganttData.ConstraintLogExpressions.Where(e => e.ShowInTooltips).Select(e => Tuple.Create<string, object, string>(e.Name, ((IRuntimeLogRecord)record).GetLogExpressionValue(e.Name), string.Empty)).ToArray();
		}

		public Tuple<string, object, string>[] GetResourceStateLogCustomColumns(IResourceStateRecord record)
		{
			return _ganttData.ResourceStateLogExpressions.Where(e => e.ShowInTooltips).Select(e => Tuple.Create<string, object, string>(e.Name, ((IRuntimeLogRecord)record).GetLogExpressionValue(e.Name), string.Empty)).ToArray();
		}

		public Tuple<string, object, string>[] GetResourceCapacityLogCustomColumns(IResourceCapacityRecord record)
		{
			return _ganttData.ResourceCapacityLogExpressions.Where(e => e.ShowInTooltips).Select(e => Tuple.Create<string, object, string>(e.Name, ((IRuntimeLogRecord)record).GetLogExpressionValue(e.Name), string.Empty)).ToArray();
		}

		public Tuple<string, object, string>[] GetTransporterUsageLogCustomColumns(ITransporterUsageRecord record)
		{
			return _ganttData.TransporterUsageLogExpressions.Where(e => e.ShowInTooltips).Select(e => Tuple.Create<string, object, string>(e.Name, ((IRuntimeLogRecord)record).GetLogExpressionValue(e.Name), string.Empty)).ToArray();
		}

		public Tuple<string, object, string>[] GetTaskStateLogCustomColumns(ITaskStateRecord record)
		{
			return _ganttData.TaskStateLogExpressions.Where(e => e.ShowInTooltips).Select(e => Tuple.Create<string, object, string>(e.Name, ((IRuntimeLogRecord)record).GetLogExpressionValue(e.Name), string.Empty)).ToArray();
		}

		public Tuple<string, object, string>[] GetStateObservationLogCustomColumns(IStateObservationRecord record)
		{
			return _ganttData.StateObservationLogExpressions.Where(e => e.ShowInTooltips).Select(e => Tuple.Create<string, object, string>(e.Name, ((IRuntimeLogRecord)record).GetLogExpressionValue(e.Name), string.Empty)).ToArray();
		}

		/// <summary>
		/// Return type of FilterRecords; ExcludedRecords holds records that passed the filter and
		/// IncludedRecords the rest or null, each as an untyped sequence of the DTO type.
		/// </summary>
		public class FilterResult
		{
			public object ExcludedRecords { get; set; }

			public object IncludedRecords { get; set; }
		}

		/// <summary>
		/// Plan value, optional bounds and status for one table target cell; a null bound means the
		/// column has no such bound.
		/// </summary>
		private readonly record struct TableTargetPlanInfo(double? Value, double? LowerBound, double? UpperBound, string Status)
		{
			/// <summary>
			/// Record ToString calls this for its member list, giving for example
			/// "TableTargetPlanInfo { value = 1.5, lowerBound = , upperBound = 2, status = OK }"; a
			/// null nullable prints as empty text.
			/// </summary>
			private bool PrintMembers(StringBuilder builder)
			{
				builder.Append("value = ");
				builder.Append(Value.ToString());
				builder.Append(", lowerBound = ");
				builder.Append(LowerBound.ToString());
				builder.Append(", upperBound = ");
				builder.Append(UpperBound.ToString());
				builder.Append(", status = ");
				builder.Append((object)Status);
				return true;
			}
		}

		/// <summary>
		/// Risk statistics for one cell, with NaN standing for any value that was missing or
		/// unconvertible.
		/// </summary>
		private readonly record struct TableTargetRiskInfo(double RiskAverage, double LowerPercentile, double UpperPercentile, double WithinBoundsProbability, double AboveLowerBoundProbability, double BelowUpperBoundProbability);

		private readonly record struct TableTargetInfoLookup(string TableName, int RowNumber, string TargetName);

		/// <summary>
		/// Value equality of the record struct lets two lookups for the same table and target share
		/// one cached reader.
		/// </summary>
		private readonly record struct TableTargetKey(string TableName, string TargetName);

		/// <summary>
		/// One table reference from a usage log; BuildTableTargetsAsync keeps the last row per
		/// table and target pair.
		/// </summary>
		private struct TableTargetRow
		{
			public TableTargetRow(string tableName, string targetName, int rowNumber)
			{
				TableName = tableName;
				TargetName = targetName;
				RowNumber = rowNumber;
			}

			public string TableName { get; }

			public string TargetName { get; }

			public int RowNumber { get; }
		}
	}
}
