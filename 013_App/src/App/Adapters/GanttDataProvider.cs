/*
 * Exposes a finished plan run to the Gantt views as an IModelResults. CreateAsync builds an
 * instance and awaits InitializeAsync, which wires nine record logs to associated files; each
 * log's loader reads its DTOs, filters them against the context menu filters and wraps them as log
 * items. Initialization then derives the resource list in one of two ways: from the resource usage
 * and transporter usage records, or from a resource records file plus the resource info records.
 * It also splits the usage expressions into resource and owner groups and loads a state statistic
 * category map. Last, it copies the plan and risk target databases into a temporary directory,
 * reads one value row per table target through cached SQLite readers and fills two target result
 * lists, while the setter methods write active expression choices back into the shared
 * GanttDataDTO that other getters read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using App.EditHelpers;
using App.Interop;
using App.ResourceLocations;
using Commands;
using Csv;
using Microsoft.Data.Sqlite;
using Querying;
using Resources;
using ScriptHost;
using Dorvetec.DorvetecEnums;
using GalteZa;
using BrideLin.DTO;
using EltaLin.FileRecords;
using Timeline;
using SqliteGridTable = Commands.SqliteGridTable;

namespace App.Adapters
{
    /// <summary>
    /// Instances are complete only after CreateAsync has run InitializeAsync. The setters change
    /// the GanttDataDTO handed in, so the caller's object sees those changes.
    /// </summary>
    internal class GanttDataProvider : IModelResults
    {
        private readonly GanttDataPlanResultsDTO _planResults;
        /// <summary>
        /// Source of the expression definitions, associated files, start and end times and active
        /// expression choices; the setter methods below modify it in place.
        /// </summary>
        private readonly GanttDataDTO _ganttData;
        /// <summary>
        /// Each of the nine log fields is assigned once in InitializeAsync through
        /// FilePlanEnumerable.Create and returned by the matching public log property.
        /// </summary>
        private FilePlanEnumerable<IConstraintRecord, ConstraintRecordLogItem> _constraintLog;
        private FilePlanEnumerable<IResourceCapacityRecord, ResourceCapacityLogItem> _resourceCapacityLog;
        private FilePlanEnumerable<IResourceStateRecord, ResourceStateLogItem> _resourceStateLog;
        private FilePlanEnumerable<IResourceUsageRecord, ResourceUsageGanttRecord> _resourceUsageLog;
        private FilePlanEnumerable<IStateObservationRecord, StateObservationLogItem> _stateObservationLog;
        private FilePlanEnumerable<ITaskRecord, TaskGanttRecord> _taskLog;
        private FilePlanEnumerable<ITaskStateRecord, TaskStateLogItem> _taskStateLog;
        private FilePlanEnumerable<ITransporterUsageRecord, TransporterUsageLogItem> _transporterUsageLog;
        private FilePlanEnumerable<IResourceInfoRecord, ResourceInfoGanttRecord> _resourceInfoLog;

        /// <summary>
        /// Descriptors derived from resource usage records. This list is filled only when
        /// GanttDataDTO.ResourceRecordsFilePath is blank, and it is yielded by
        /// ExistingResourceObjects only while _resourceRecords is empty.
        /// </summary>
        private readonly List<ResourceDescriptor> _usageResources = new List<ResourceDescriptor>();
        /// <summary>
        /// Resource records loaded from the resource records file with their exceptions attached;
        /// whether it is empty decides which resource source ExistingResourceObjects yields.
        /// </summary>
        private readonly List<ResourceRecordAdapter> _resourceRecords = new List<ResourceRecordAdapter>();
        /// <summary>
        /// Descriptors from resource info records whose reduced id is not already a resource record
        /// ObjectName; filled only when a resource records file path is set.
        /// </summary>
        private readonly List<ResourceDescriptor> _infoResources = new List<ResourceDescriptor>();
        /// <summary>
        /// Target results built by CopyTargetDatabasesAsync, one list from resource usage entries
        /// and the next from transporter usage entries.
        /// </summary>
        private readonly List<TargetAnalysisResult> _resourceUsageTargetResults = new List<TargetAnalysisResult>();
        private readonly List<TargetAnalysisResult> _transporterUsageTargetResults = new List<TargetAnalysisResult>();
        /// <summary>
        /// Replaced during InitializeAsync by the usage expressions of the matching display type;
        /// empty until then.
        /// </summary>
        private List<LogExpressionInfo> _resourceUsageExpressions = new List<LogExpressionInfo>();
        private List<LogExpressionInfo> _ownerUsageExpressions = new List<LogExpressionInfo>();
        /// <summary>
        /// State statistic name to category map, consulted by GetStateStatisticCategoryPath after a
        /// record's own display category.
        /// </summary>
        private Dictionary<string, string> _stateStatisticCategories = new Dictionary<string, string>();

        /// <summary>
        /// Stores only the plan results and the Gantt DTO. The remaining parameters let CreateAsync
        /// pass the same arguments on, and InitializeAsync does all the loading.
        /// </summary>
        private GanttDataProvider(GanttDataPlanResultsDTO planResults, GanttDataPlanRiskResultsDTO riskResults, GanttDataDTO ganttData, GanttContextMenuFiltersDTO ganttContextMenuFilter = null, bool includeExcluded = false)
        {
            _planResults = planResults;
            _ganttData = ganttData;
        }

        /// <summary>
        /// The constructor is private, so code outside the class gets instances only here. The
        /// returned provider has finished InitializeAsync, including the temporary database copy; a
        /// failure in any load step faults the task and no provider is returned.
        /// </summary>
        public static async Task<GanttDataProvider> CreateAsync(GanttDataPlanResultsDTO planResults, GanttDataPlanRiskResultsDTO riskResults, GanttDataDTO ganttData, GanttContextMenuFiltersDTO ganttContextMenuFilter = null, bool includeExcluded = false)
        {
            GanttDataProvider provider = new GanttDataProvider(planResults, riskResults, ganttData, ganttContextMenuFilter, includeExcluded);
            await provider.InitializeAsync(planResults, riskResults, ganttData, ganttContextMenuFilter, includeExcluded);
            return provider;
        }

        /// <summary>
        /// Dispatches on the static record type to FilterRecordsOf with the name selectors that
        /// record kind supports. A filter value applies only to kinds that pass a selector for it,
        /// so FilterToTaskName affects task records only. Types not listed pass every record
        /// through unchanged with Excluded null, even when includeExcluded is true.
        /// </summary>
        public FilteredRecordSet FilterRecords<T>(IEnumerable<T> records, GanttContextMenuFiltersDTO filters, bool includeExcluded = false)
        {
            if (typeof(T) == typeof(ConstraintRecordDTO))
            {
                // Constraint records match the resource filter against ConstraintItem and the
                // owner filter against ConstrainedEntityName.
                return FilterRecordsOf<ConstraintRecordDTO>(records, filters, includeExcluded, record => record.ExpressionValues,
                    (filters?.FilterToResourceName, record => record.ConstraintItem),
                    (filters?.FilterToOwnerName, record => record.ConstrainedEntityName));
            }
            if (typeof(T) == typeof(ResourceStateRecordDTO))
            {
                return FilterRecordsOf<ResourceStateRecordDTO>(records, filters, includeExcluded, record => record.ExpressionValues,
                    (filters?.FilterToResourceName, record => record.ResourceName));
            }
            if (typeof(T) == typeof(ResourceCapacityRecordDTO))
            {
                return FilterRecordsOf<ResourceCapacityRecordDTO>(records, filters, includeExcluded, record => record.ExpressionValues,
                    (filters?.FilterToResourceName, record => record.ResourceName));
            }
            if (typeof(T) == typeof(ResourceUsageRecordDTO))
            {
                return FilterRecordsOf<ResourceUsageRecordDTO>(records, filters, includeExcluded, record => record.ExpressionValues,
                    (filters?.FilterToResourceName, record => record.ResourceName),
                    (filters?.FilterToOwnerName, record => record.OwnerName));
            }
            if (typeof(T) == typeof(StateObservationRecordDTO))
            {
                // State observation records have no name selectors, so only the expression column
                // filter can exclude them; task state records below behave the same way.
                return FilterRecordsOf<StateObservationRecordDTO>(records, filters, includeExcluded, record => record.ExpressionValues);
            }
            if (typeof(T) == typeof(TaskRecordDTO))
            {
                // Task records are the only kind that honours all four name filters; the resource
                // filter is matched against the facility location name.
                return FilterRecordsOf<TaskRecordDTO>(records, filters, includeExcluded, record => record.ExpressionValues,
                    (filters?.FilterToResourceName, record => record.FacilityLocationName),
                    (filters?.FilterToOwnerName, record => record.EntityName),
                    (filters?.FilterToTaskName, record => record.TaskName),
                    (filters?.FilterToTaskSequenceName, record => record.TaskSequenceName));
            }
            if (typeof(T) == typeof(TaskStateRecordDTO))
            {
                return FilterRecordsOf<TaskStateRecordDTO>(records, filters, includeExcluded, record => record.ExpressionValues);
            }
            if (typeof(T) == typeof(TransporterUsageRecordDTO))
            {
                // Transporter usage records match the owner filter against the rider name.
                return FilterRecordsOf<TransporterUsageRecordDTO>(records, filters, includeExcluded, record => record.ExpressionValues,
                    (filters?.FilterToResourceName, record => record.ResourceName),
                    (filters?.FilterToOwnerName, record => record.RiderName));
            }
            if (typeof(T) == typeof(ResourceInfoRecordDTO))
            {
                return FilterRecordsOf<ResourceInfoRecordDTO>(records, filters, includeExcluded, record => record.ExpressionValues,
                    (filters?.FilterToResourceName, record => record.ResourceName));
            }

            FilteredRecordSet result = new FilteredRecordSet();
            result.Included = records;
            result.Excluded = null;
            return result;
        }

        /// <summary>
        /// Builds a lazy chain of Where clauses. Each non-empty filter value adds one clause
        /// comparing the selected name through NameComparer.Matches, and an expression column
        /// filter adds a final clause, so a record must pass every active clause. Nothing is
        /// evaluated here; the clauses run each time Included is enumerated. With filters null
        /// every FilterValue is null and no clause is added, so Included is the full cast sequence.
        /// </summary>
        private static FilteredRecordSet FilterRecordsOf<TRecord>(IEnumerable records, GanttContextMenuFiltersDTO filters, bool includeExcluded,
            Func<TRecord, IEnumerable<LogExpressionValueDTO>> getExpressionValues, params (string FilterValue, Func<TRecord, string> GetName)[] nameFilters)
        {
            // Cast throws InvalidCastException during enumeration if an element is not a TRecord,
            // so the records must be of the type the dispatch chose.
            IEnumerable<TRecord> included = records.Cast<TRecord>();
            foreach (var (filterValue, getName) in nameFilters)
            {
                if (!string.IsNullOrEmpty(filterValue))
                    included = included.Where(record => NameComparer.Matches(getName(record), filterValue));
            }
            if (filters?.FilterToExpressionColumn != null)
                included = included.Where(record => MatchesExpressionFilter(getExpressionValues(record), filters));

            FilteredRecordSet result = new FilteredRecordSet();
            result.Included = included;
            // Excluded is built only on request. Except re-runs the included clauses, compares
            // records by their default equality and yields each excluded record at most once.
            if (includeExcluded)
                result.Excluded = records.Cast<TRecord>().Except(included);
            return result;
        }

        /// <summary>
        /// A record without expression values is never excluded by the expression filter. Otherwise
        /// it passes when any value has the filter's expression name and its ToString text equals
        /// the filter's expression value, so a numeric 5 matches the text "5". The string
        /// comparison is ordinal and case sensitive.
        /// </summary>
        private static bool MatchesExpressionFilter(IEnumerable<LogExpressionValueDTO> expressionValues, GanttContextMenuFiltersDTO filters)
        {
            if (expressionValues == null)
                return true;
            return expressionValues.Any(value => value.Name == filters?.FilterToExpressionColumn.ExpressionName
                && value.Value.ToString() == filters?.FilterToExpressionColumn.ExpressionValue);
        }

        /// <summary>
        /// The order of steps matters. The resource category map is loaded first because both the
        /// resource usage loader and CollectUsageResources use it. The logs are created before the
        /// resource lists are derived from them. The target merge comes last because it reopens the
        /// resource usage and transporter usage streams through the logs' OpenReader.
        /// </summary>
        private async Task InitializeAsync(GanttDataPlanResultsDTO planResults, GanttDataPlanRiskResultsDTO riskResults, GanttDataDTO ganttData, GanttContextMenuFiltersDTO ganttContextMenuFilter, bool includeExcluded)
        {
            // A missing map file yields an empty map, so later category lookups miss and fall back
            // to the empty string.
            Dictionary<string, string> resourceCategories = await LoadResourceCategoriesAsync(
                _ganttData.AssociatedFiles.FirstOrDefault(file => file.RelativePath == _ganttData.ResourceNameToCategoryMapFilePath));

            // Each Create call pairs a results access path with a loader. The loader reads the
            // DTOs from a stream for the given start time, materialises them with ToList and hands
            // them to LoadLogItems with that log's expression definitions and the context menu
            // filter.
            _constraintLog = FilePlanEnumerable<IConstraintRecord, ConstraintRecordLogItem>.Create(planResults, results => results.ConstraintRecordsAccessPath,
                (stream, startTime) => LoadLogItems<ConstraintRecordDTO, ConstraintRecordLogItem>(
                    RecordStreams.ReadConstraintRecords(stream, startTime, (Func<ConstraintRecordDTO, bool>)null, null).ToList(),
                    _ganttData.ConstraintLogExpressions,
                    (record, expressions, excluded) => new ConstraintRecordLogItem(record, expressions, excluded),
                    ganttContextMenuFilter, includeExcluded),
                ganttData.AssociatedFiles);
            _resourceStateLog = FilePlanEnumerable<IResourceStateRecord, ResourceStateLogItem>.Create(planResults, results => results.ResourceStateRecordsAccessPath,
                (stream, startTime) => LoadLogItems<ResourceStateRecordDTO, ResourceStateLogItem>(
                    RecordStreams.GetResourceStateRecordsFromStream(stream, startTime, (Func<ResourceStateRecordDTO, bool>)null, null).ToList(),
                    _ganttData.ResourceStateLogExpressions,
                    (record, expressions, excluded) => new ResourceStateLogItem(record, expressions, excluded),
                    ganttContextMenuFilter, includeExcluded),
                ganttData.AssociatedFiles);
            _resourceCapacityLog = FilePlanEnumerable<IResourceCapacityRecord, ResourceCapacityLogItem>.Create(planResults, results => results.ResourceCapacityRecordsAccessPath,
                (stream, startTime) => LoadLogItems<ResourceCapacityRecordDTO, ResourceCapacityLogItem>(
                    RecordStreams.GetResourceCapacityRecordsFromStream(stream, startTime, (Func<ResourceCapacityRecordDTO, bool>)null, null).ToList(),
                    _ganttData.ResourceCapacityLogExpressions,
                    (record, expressions, excluded) => new ResourceCapacityLogItem(record, expressions, excluded),
                    ganttContextMenuFilter, includeExcluded),
                ganttData.AssociatedFiles);
            // Only the resource usage reader receives the category map.
            _resourceUsageLog = FilePlanEnumerable<IResourceUsageRecord, ResourceUsageGanttRecord>.Create(planResults, results => results.ResourceUsageRecordsAccessPath,
                (stream, startTime) => LoadLogItems<ResourceUsageRecordDTO, ResourceUsageGanttRecord>(
                    RecordStreams.ReadResourceUsageRecords(stream, startTime, resourceCategories, (Func<ResourceUsageRecordDTO, bool>)null, null).ToList(),
                    _ganttData.ResourceUsageExpressions,
                    (record, expressions, excluded) => new ResourceUsageGanttRecord(record, expressions, excluded),
                    ganttContextMenuFilter, includeExcluded),
                ganttData.AssociatedFiles);
            _stateObservationLog = FilePlanEnumerable<IStateObservationRecord, StateObservationLogItem>.Create(planResults, results => results.StateObservationRecordsAccessPath,
                (stream, startTime) => LoadLogItems<StateObservationRecordDTO, StateObservationLogItem>(
                    RecordStreams.ReadConstraintRecords(stream, startTime, (Func<StateObservationRecordDTO, bool>)null, null).ToList(),
                    _ganttData.StateObservationLogExpressions,
                    (record, expressions, excluded) => new StateObservationLogItem(record, expressions, excluded),
                    ganttContextMenuFilter, includeExcluded),
                ganttData.AssociatedFiles);
            _taskLog = FilePlanEnumerable<ITaskRecord, TaskGanttRecord>.Create(planResults, results => results.TaskRecordsAccessPath,
                (stream, startTime) => LoadLogItems<TaskRecordDTO, TaskGanttRecord>(
                    RecordStreams.ReadConstraintRecords(stream, startTime, (Func<TaskRecordDTO, bool>)null, null).ToList(),
                    _ganttData.TaskLogExpressions,
                    (record, expressions, excluded) => new TaskGanttRecord(record, expressions, excluded),
                    ganttContextMenuFilter, includeExcluded),
                ganttData.AssociatedFiles);
            _taskStateLog = FilePlanEnumerable<ITaskStateRecord, TaskStateLogItem>.Create(planResults, results => results.TaskStateRecordsAccessPath,
                (stream, startTime) => LoadLogItems<TaskStateRecordDTO, TaskStateLogItem>(
                    RecordStreams.ReadConstraintRecords(stream, startTime, (Func<TaskStateRecordDTO, bool>)null, null).ToList(),
                    _ganttData.TaskStateLogExpressions,
                    (record, expressions, excluded) => new TaskStateLogItem(record, expressions, excluded),
                    ganttContextMenuFilter, includeExcluded),
                ganttData.AssociatedFiles);
            _transporterUsageLog = FilePlanEnumerable<ITransporterUsageRecord, TransporterUsageLogItem>.Create(planResults, results => results.TransporterUsageRecordsAccessPath,
                (stream, startTime) => LoadLogItems<TransporterUsageRecordDTO, TransporterUsageLogItem>(
                    RecordStreams.ReadConstraintRecords(stream, startTime, (Func<TransporterUsageRecordDTO, bool>)null, null).ToList(),
                    _ganttData.TransporterUsageLogExpressions,
                    (record, expressions, excluded) => new TransporterUsageLogItem(record, expressions, excluded),
                    ganttContextMenuFilter, includeExcluded),
                ganttData.AssociatedFiles);
            _resourceInfoLog = FilePlanEnumerable<IResourceInfoRecord, ResourceInfoGanttRecord>.Create(planResults, results => results.ResourceInfoRecordsAccessPath,
                (stream, startTime) => LoadLogItems<ResourceInfoRecordDTO, ResourceInfoGanttRecord>(
                    RecordStreams.GetResourceInfoRecordsFromStream(stream, startTime, (Func<ResourceInfoRecordDTO, bool>)null, null).ToList(),
                    _ganttData.ResourceInfoLogExpressions,
                    (record, expressions, excluded) => new ResourceInfoGanttRecord(record, expressions, excluded),
                    ganttContextMenuFilter, includeExcluded),
                ganttData.AssociatedFiles);

            // True whenever an access path for resource info records exists, whether or not that
            // log holds any records.
            FilterResourceGanttToResourceInfoLog = planResults.ResourceInfoRecordsAccessPath != null;

            // Without a resource records file, resources come from the usage log itself.
            // CollectUsageResources enumerates the resource usage log, then MarkTransporters flags
            // the descriptors seen in the transporter usage log, so it has to run after the list
            // is filled.
            if (string.IsNullOrWhiteSpace(ganttData.ResourceRecordsFilePath))
            {
                CollectUsageResources((IEnumerable<ResourceUsageGanttRecord>)_resourceUsageLog, _usageResources, resourceCategories);
                MarkTransporters((IEnumerable<TransporterUsageLogItem>)_transporterUsageLog, _usageResources);
            }
            else
            {
                // With a resource records file, its records are loaded first so that their names
                // seed the set given to CollectInfoResources, which then adds only info resources
                // not already present. A path with no matching associated file gives a null file
                // info and no records.
                await LoadResourceRecordsAsync(
                    ganttData.AssociatedFiles.FirstOrDefault(file => file.RelativePath == ganttData.ResourceRecordsFilePath),
                    _resourceRecords, ganttData.DayExceptionOverrides, ganttData.GeneralExceptionOverrides);
                CollectInfoResources((IEnumerable<ResourceInfoGanttRecord>)_resourceInfoLog, _infoResources, resourceCategories,
                    new HashSet<string>(_resourceRecords.Select(record => record.ObjectName)));
            }

            // Expressions with GanttDisplayType 1 go to the resource list and those with 2 to the
            // owner list; any other value lands in neither.
            _resourceUsageExpressions = _ganttData.ResourceUsageExpressions.Where(expression => expression.GanttDisplayType == 1).Select(expression => new LogExpressionInfo(expression)).ToList();
            _ownerUsageExpressions = _ganttData.ResourceUsageExpressions.Where(expression => expression.GanttDisplayType == 2).Select(expression => new LogExpressionInfo(expression)).ToList();

            // Uses the same binary name-to-category reader as the resource map, but reads the
            // state statistic map file; the result is empty when that file is absent.
            _stateStatisticCategories = await LoadResourceCategoriesAsync(
                _ganttData.AssociatedFiles.FirstOrDefault(file => file.RelativePath == _ganttData.StateStatisticNameToCategoryMapFilePath));

            // Passes the OpenReader method groups so that the target merge opens and reads the
            // usage streams itself.
            await CopyTargetDatabasesAsync(planResults, riskResults, ganttData, _resourceUsageLog.OpenReader, _transporterUsageLog.OpenReader);
        }

        /// <summary>
        /// Returns a lazy sequence in which createItem runs each time the result is enumerated.
        /// Included records get the excluded flag false and come first; excluded records get true.
        /// Excluded items are appended only when includeExcluded is set and the filter produced an
        /// Excluded set, and Any() evaluates that set once here to skip an empty Concat.
        /// </summary>
        private IEnumerable<TItem> LoadLogItems<TRecord, TItem>(List<TRecord> records, LogExpressionDTO[] logExpressions,
            Func<TRecord, LogExpressionDTO[], bool, TItem> createItem, GanttContextMenuFiltersDTO filter, bool includeExcluded)
        {
            // The expression array is copied, so later replacement of the DTO's array does not
            // reach these items; a null array stays null.
            LogExpressionDTO[] expressions = logExpressions?.ToArray();
            FilteredRecordSet filtered = FilterRecords<TRecord>(records, filter, includeExcluded);
            // FilteredRecordSet holds its sequences as object, so they are cast back to
            // IEnumerable and then to TRecord.
            IEnumerable<TItem> items = ((IEnumerable)filtered.Included).Cast<TRecord>().Select(record => createItem(record, expressions, false));
            if (includeExcluded && filtered.Excluded != null)
            {
                IEnumerable<TItem> excludedItems = ((IEnumerable)filtered.Excluded).Cast<TRecord>().Select(record => createItem(record, expressions, true));
                if (excludedItems.Any())
                    items = items.Concat(excludedItems);
            }
            return items;
        }

        /// <summary>
        /// A null file info or a null stream yields an empty dictionary rather than an error. The
        /// map is keyed by Name, so a duplicate name in the file makes ToDictionary throw.
        /// </summary>
        private static async Task<Dictionary<string, string>> LoadResourceCategoriesAsync(FileInfoDTO resourceCategoryFileInfo)
        {
            ResourceNameToCategoryList categories = new ResourceNameToCategoryList();
            // Substituting a completed null task lets the single await cover the missing-file
            // case; a using statement accepts a null resource and skips disposal.
            using (Stream stream = await (resourceCategoryFileInfo?.OpenReadAsync.Invoke() ?? Task.FromResult<Stream>(null)))
            {
                if (stream != null)
                {
                    using (BinaryReader reader = new BinaryReader(stream))
                        categories.ReadFromBinary(reader);
                }
            }
            return categories.ToDictionary(category => category.Name, category => category.Category);
        }

        /// <summary>
        /// Converts a stored target cell to hours or a plain number and always returns a value,
        /// never null, with NaN for anything it cannot convert. Times become hours after the model
        /// start: with a start of 08:00 and a value of 14:30 on the same day the result is 6.5, and
        /// earlier times give negative hours.
        /// </summary>
        private static double? ToTargetNumber(object value, DateTime startTime, string dataType)
        {
            if (value == null)
                return double.NaN;
            if (value is double number)
                return number;
            if (value is DateTime time)
                return (time - startTime).TotalHours;

            if (value is string text)
            {
                // Text is converted only for the DateTime data type. The literal NaN maps to NaN;
                // otherwise the exact invariant pattern, with up to seven optional fraction
                // digits, must match. A string that fails to parse falls through to NaN.
                if (dataType == "DateTime")
                {
                    if (text == "NaN")
                        return double.NaN;
                    if (DateTime.TryParseExact(text, "yyyy\\-MM\\-dd HH\\:mm\\:ss.FFFFFFF", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime parsed))
                        return (parsed - startTime).TotalHours;
                }
                else if (dataType == "Real")
                {
                    // Text stored for a Real column is not parsed; it always yields NaN.
                    return double.NaN;
                }
            }
            else
            {
                // Booleans map to 1 or 0, and int and long widen to double. Any other type, such
                // as a boxed float or decimal, yields NaN.
                if (value is bool flag)
                    return flag ? 1d : 0d;
                if (value is int integer)
                    return integer;
                if (value is long longInteger)
                    return longInteger;
            }
            return double.NaN;
        }

        /// <summary>
        /// Copies each available target database stream to a fixed file name in a fresh temporary
        /// directory, because SqliteConnection opens a file path rather than a stream. It then
        /// opens read-only connections and runs both merges while they are open. A database whose
        /// associated file is missing gets no connection, and its read function returns null for
        /// every lookup, so targets then come from the other database alone.
        /// </summary>
        private async Task CopyTargetDatabasesAsync(GanttDataPlanResultsDTO planResults, GanttDataPlanRiskResultsDTO riskResults, GanttDataDTO ganttData,
            Func<Task<Stream>> openResourceUsageRecords, Func<Task<Stream>> openTransporterUsageRecords)
        {
            // The using scope ties the temporary directory to this method; the connections and
            // file streams opened inside are disposed before it.
            using (var tempDirectory = global::App.OwnerGantt.TempFolder.Default.CreateTempDirectory(""))
            {
                FileInfoDTO planValuesFile = ganttData.AssociatedFiles.FirstOrDefault(file => file.RelativePath == planResults.TableTargetPlanValuesAccessPath);
                if (planValuesFile != null)
                {
                    // Each source stream is copied in full and its file closed before any
                    // connection opens, so SQLite reads a complete file.
                    using (Stream source = await planValuesFile.OpenReadAsync.Invoke())
                    using (FileStream destination = File.OpenWrite(Path.Combine(tempDirectory.DirectoryPath, "TableTargetPlanValues.sqlite")))
                        await source.CopyToAsync(destination);
                }

                FileInfoDTO riskAnalysisFile = ganttData.AssociatedFiles.FirstOrDefault(file => file.RelativePath == riskResults.RiskAnalysisTableTargetResultsAccessPath);
                if (riskAnalysisFile != null)
                {
                    using (Stream source = await riskAnalysisFile.OpenReadAsync.Invoke())
                    using (FileStream destination = File.OpenWrite(Path.Combine(tempDirectory.DirectoryPath, "TableTargetRiskAnalysis.sqlite")))
                        await source.CopyToAsync(destination);
                }

                // Pooling is off so that disposing a connection closes its file instead of keeping
                // it in a pool, and read-only mode leaves the copies unchanged.
                string planConnectionString = new SqliteConnectionStringBuilder
                {
                    DataSource = Path.Combine(tempDirectory.DirectoryPath, "TableTargetPlanValues.sqlite"),
                    Mode = SqliteOpenMode.ReadOnly,
                    Pooling = false
                }.ToString();

                // The connection exists only when the plan file was copied; a null connection
                // makes ReadPlanInfo return null for every cell.
                using (SqliteConnection planConnection = planValuesFile != null ? new SqliteConnection(planConnectionString) : null)
                {
                    planConnection?.Open();
                    string riskConnectionString = new SqliteConnectionStringBuilder
                    {
                        DataSource = Path.Combine(tempDirectory.DirectoryPath, "TableTargetRiskAnalysis.sqlite"),
                        Mode = SqliteOpenMode.ReadOnly,
                        Pooling = false
                    }.ToString();

                    using (SqliteConnection riskConnection = riskAnalysisFile != null ? new SqliteConnection(riskConnectionString) : null)
                    {
                        riskConnection?.Open();

                        // Target columns grouped by table name, so that each table target can look
                        // up all of its columns at once.
                        Dictionary<string, GanttDataTableTargetColumnDTO[]> targetColumnsByTable = _ganttData.TableTargetColumns
                            .GroupBy(column => column.TableName)
                            .ToDictionary(group => group.Key, group => group.ToArray());
                        StatisticConfidenceIntervalType confidenceIntervalType = ganttData.RiskAnalysisConfidenceLevelType;

                        // These reader caches are shared by both merges, so a reader opened for a
                        // resource usage target is reused for a transporter usage target with the
                        // same table and column.
                        Dictionary<TargetKey, SqliteGridTable.IRowValueReader> riskReaders = new Dictionary<TargetKey, SqliteGridTable.IRowValueReader>();
                        // The closures capture the connections, caches and start time, so
                        // MergeTableTargetsAsync and AddTableTargets work without SQLite types.
                        Func<TargetInfoLookup, string, TableRiskInfo?> readRiskInfo =
                            (lookup, dataType) => ReadRiskInfo(riskConnection, riskReaders, lookup, dataType, ganttData.StartTime);
                        Dictionary<TargetKey, GridTable.IRowReader> planReaders = new Dictionary<TargetKey, GridTable.IRowReader>();
                        Func<TargetInfoLookup, string, bool, bool, TablePlanInfo?> readPlanInfo =
                            (lookup, dataType, lacksLowerBound, lacksUpperBound) => ReadPlanInfo(planConnection, planReaders, lookup, dataType, lacksLowerBound, lacksUpperBound, ganttData.StartTime);

                        // Resource usage targets are merged first and transporter usage targets
                        // second, each into its own results list.
                        await MergeTableTargetsAsync(planResults, openResourceUsageRecords, _resourceUsageTargetResults, ganttData, readPlanInfo, readRiskInfo,
                            targetColumnsByTable, confidenceIntervalType, ReadResourceUsageTargetEntriesAsync);
                        await MergeTableTargetsAsync(planResults, openTransporterUsageRecords, _transporterUsageTargetResults, ganttData, readPlanInfo, readRiskInfo,
                            targetColumnsByTable, confidenceIntervalType, ReadTransporterUsageTargetEntriesAsync);

                        // The cached plan row readers are disposed here, while their connection is
                        // still open.
                        foreach (KeyValuePair<TargetKey, GridTable.IRowReader> pair in planReaders)
                            pair.Value.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the average, the lower and upper percentiles and three probabilities for one
        /// target cell. The reader is given RowNumber + 1, so lookup row 0 reads row 1 of the
        /// table. Percent values are divided by 100, so 85 becomes 0.85, and any value the reader
        /// leaves missing becomes NaN. A row that cannot be read returns null.
        /// </summary>
        private static TableRiskInfo? ReadRiskInfo(SqliteConnection riskConnection, Dictionary<TargetKey, SqliteGridTable.IRowValueReader> readers,
            TargetInfoLookup lookup, string dataType, DateTime startTime)
        {
            if (riskConnection == null)
                return null;

            TargetKey key = new TargetKey(lookup.TableName, lookup.TargetName);
            // The first lookup for a table and column creates a row value reader and caches it;
            // later rows of the same column reuse it.
            if (!readers.TryGetValue(key, out SqliteGridTable.IRowValueReader reader))
            {
                reader = SqliteTableExtensions.ForColumns(riskConnection, (SqlIdentifier)lookup.TableName).CreateRowValueReader(lookup.TargetName);
                readers[key] = reader;
            }

            if (reader.ReadTargetRowValue(lookup.RowNumber + 1, out object average, out object lowerPercentile, out object upperPercentile,
                out double? withinBounds, out double? aboveLowerBound, out double? belowUpperBound))
            {
                double? averageValue = ToTargetNumber(average, startTime, dataType);
                double? lowerPercentileValue = ToTargetNumber(lowerPercentile, startTime, dataType);
                double? upperPercentileValue = ToTargetNumber(upperPercentile, startTime, dataType);
                if (withinBounds.HasValue)
                    withinBounds = withinBounds / 100d;
                if (aboveLowerBound.HasValue)
                    aboveLowerBound = aboveLowerBound / 100d;
                if (belowUpperBound.HasValue)
                    belowUpperBound = belowUpperBound / 100d;
                return new TableRiskInfo(averageValue.GetValueOrDefault(double.NaN), lowerPercentileValue.GetValueOrDefault(double.NaN),
                    upperPercentileValue.GetValueOrDefault(double.NaN), withinBounds.GetValueOrDefault(double.NaN),
                    aboveLowerBound.GetValueOrDefault(double.NaN), belowUpperBound.GetValueOrDefault(double.NaN));
            }
            return null;
        }

        /// <summary>
        /// Reads the value, the bounds and the status for one target cell, also at RowNumber + 1. A
        /// bound is left null when the column has no expression for it; this differs from NaN,
        /// which marks a bound that exists but could not be converted.
        /// </summary>
        private static TablePlanInfo? ReadPlanInfo(SqliteConnection planConnection, Dictionary<TargetKey, GridTable.IRowReader> readers,
            TargetInfoLookup lookup, string dataType, bool lacksLowerBound, bool lacksUpperBound, DateTime startTime)
        {
            if (planConnection == null)
                return null;

            TargetKey key = new TargetKey(lookup.TableName, lookup.TargetName);
            // Same one-reader-per-table-and-column caching as in ReadRiskInfo.
            if (!readers.TryGetValue(key, out GridTable.IRowReader reader))
            {
                reader = SqliteTableExtensions.ForRows(planConnection, (SqlIdentifier)lookup.TableName).OpenRowReader(lookup.TargetName);
                readers[key] = reader;
            }

            if (reader.ReadTargetRowValue(lookup.RowNumber + 1, out string status, out object value, out object upperBoundValue, out object lowerBoundValue))
            {
                double? targetValue = ToTargetNumber(value, startTime, dataType);
                double? upperBound = null;
                if (!lacksUpperBound)
                    upperBound = ToTargetNumber(upperBoundValue, startTime, dataType);
                double? lowerBound = null;
                if (!lacksLowerBound)
                    lowerBound = ToTargetNumber(lowerBoundValue, startTime, dataType);
                return new TablePlanInfo(targetValue, lowerBound, upperBound, status);
            }
            return null;
        }

        /// <summary>
        /// Reads every target entry from the records stream, keeps one entry per pair of names and
        /// adds results for each kept pair that has configured target columns.
        /// </summary>
        private static async Task MergeTableTargetsAsync(GanttDataPlanResultsDTO planResults, Func<Task<Stream>> openRecords, List<TargetAnalysisResult> results,
            GanttDataDTO ganttData, Func<TargetInfoLookup, string, bool, bool, TablePlanInfo?> readPlanInfo, Func<TargetInfoLookup, string, TableRiskInfo?> readRiskInfo,
            Dictionary<string, GanttDataTableTargetColumnDTO[]> targetColumnsByTable, StatisticConfidenceIntervalType confidenceIntervalType,
            Func<Func<Task<Stream>>, Task<List<TargetEntry>>> readTargetEntries)
        {
            List<TargetEntry> entries = await readTargetEntries(openRecords);

            Dictionary<Tuple<string, string>, TargetEntry> latestEntries = new Dictionary<Tuple<string, string>, TargetEntry>();
            // Walking backwards keeps the last occurrence of each pair: for entries A at row 2, B
            // at row 4 and A at row 5, A keeps row 5.
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                TargetEntry entry = entries[i];
                Tuple<string, string> key = Tuple.Create(entry.TableName, entry.TargetName);
                if (!latestEntries.ContainsKey(key))
                    latestEntries[key] = entry;
            }

            foreach (KeyValuePair<Tuple<string, string>, TargetEntry> pair in latestEntries)
            {
                string objectName = pair.Key.Item1;
                string tableName = pair.Key.Item2;
                int rowNumber = pair.Value.RowNumber;
                // Pairs whose name is not a key of targetColumnsByTable add no results.
                if (targetColumnsByTable.TryGetValue(tableName, out GanttDataTableTargetColumnDTO[] columns))
                {
                    string tableDisplayName = tableName;
                    AddTableTargets(objectName, tableName, tableDisplayName, rowNumber, columns, results, ganttData, readRiskInfo, readPlanInfo, confidenceIntervalType);
                }
            }
        }

        /// <summary>
        /// Creates at most one result per column, and only when the plan or the risk database
        /// supplied a row; a column missing from both is skipped. The full name joins the table
        /// display name and the column display name with a dot, so table Orders with a column named
        /// Due and no display name gives Orders.Due. Plan values are applied to the result before
        /// risk results.
        /// </summary>
        private static void AddTableTargets(string objectName, string tableName, string tableDisplayName, int rowNumber, GanttDataTableTargetColumnDTO[] columns,
            List<TargetAnalysisResult> results, GanttDataDTO ganttData, Func<TargetInfoLookup, string, TableRiskInfo?> readRiskInfo,
            Func<TargetInfoLookup, string, bool, bool, TablePlanInfo?> readPlanInfo, StatisticConfidenceIntervalType confidenceIntervalType)
        {
            foreach (GanttDataTableTargetColumnDTO column in columns)
            {
                string columnName = column.Name;
                string dataType = column.DataType;
                string displayName = column.DisplayName;
                // A blank display name falls back to the column name, both in the result and in
                // the full name.
                if (string.IsNullOrWhiteSpace(displayName))
                    displayName = column.Name;

                TableRiskInfo? riskInfo = readRiskInfo(new TargetInfoLookup(tableName, rowNumber, columnName), dataType);
                TablePlanInfo? planInfo = readPlanInfo(new TargetInfoLookup(tableName, rowNumber, columnName), dataType, column.LacksLowerBoundExpression, column.LacksUpperBoundExpression);
                if (planInfo.HasValue || riskInfo.HasValue)
                {
                    string fullName = string.Join(".", tableDisplayName, displayName);
                    // The DateTime flag compares the column's data type text with the enum
                    // member's name, the same text ToTargetNumber checks.
                    TargetAnalysisResult result = new TargetAnalysisResult(columnName, displayName, fullName, objectName,
                        dataType == TargetExpressionDataFormat.DateTime.ToString(), true, column.LacksLowerBoundExpression, column.LacksUpperBoundExpression);
                    if (planInfo.HasValue)
                        result.UpdateFrom(planInfo.Value.Value, planInfo.Value.LowerBound, planInfo.Value.UpperBound, planInfo.Value.Status);
                    if (riskInfo.HasValue)
                        result.ApplyResults(riskInfo.Value.RiskAverage, riskInfo.Value.LowerPercentile, riskInfo.Value.UpperPercentile,
                            riskInfo.Value.WithinBoundsProbability, riskInfo.Value.AboveLowerBoundProbability, riskInfo.Value.BelowUpperBoundProbability, ganttData);
                    results.Add(result);
                }
            }
        }

        /// <summary>
        /// Returns an empty list when no opener is given. Otherwise every entry read from the
        /// resource usage log is appended to one shared list in file order, because the group
        /// selector maps every key to that same list.
        /// </summary>
        private static async Task<List<TargetEntry>> ReadResourceUsageTargetEntriesAsync(Func<Task<Stream>> openStream)
        {
            List<TargetEntry> entries = new List<TargetEntry>();
            if (openStream == null)
                return entries;

            using (Stream stream = await openStream())
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // The record selector keeps only its fourth argument as the key. ToArray
                // enumerates inside the using block, so the list is complete before the stream
                // closes.
                BinaryLogIO.ReadRecords<string, List<TargetEntry>>(reader, null,
                    (_, _, _, key, _, _, _, _, _, _, _, _, _, _, _, _, _, _, _, _, _, _, _, _, _) => key,
                    null,
                    key => entries,
                    (key, list, name, rowNumber) => list.Add(new TargetEntry(key, name, rowNumber)),
                    null, null, null, null).ToArray();
            }
            return entries;
        }

        /// <summary>
        /// Works like the resource usage reader, but its record selector keeps the third argument
        /// as the key.
        /// </summary>
        private static async Task<List<TargetEntry>> ReadTransporterUsageTargetEntriesAsync(Func<Task<Stream>> openStream)
        {
            List<TargetEntry> entries = new List<TargetEntry>();
            if (openStream == null)
                return entries;

            using (Stream stream = await openStream())
            using (BinaryReader reader = new BinaryReader(stream))
            {
                BinaryLogIO.ReadRecords<string, List<TargetEntry>>(reader, null,
                    (_, _, key, _, _, _, _, _, _, _, _, _, _, _, _) => key,
                    key => entries,
                    (key, list, name, rowNumber) => list.Add(new TargetEntry(key, name, rowNumber)),
                    null, null, null, null).ToArray();
            }
            return entries;
        }

        /// <summary>
        /// Builds one descriptor per distinct resource id, taking the name, category and indexed
        /// flag from the first record with that id. An id ending in ] loses its bracketed suffix
        /// and is marked indexed, so Crane[2] and Crane[3] collapse into one Crane descriptor.
        /// </summary>
        private static void CollectUsageResources(IEnumerable<ResourceUsageGanttRecord> records, List<ResourceDescriptor> resources, Dictionary<string, string> resourceCategories)
        {
            HashSet<string> seen = new HashSet<string>();
            foreach (ResourceUsageGanttRecord record in records)
            {
                bool isIndexed = false;
                string resourceId = record.ResourceId;
                if (resourceId != null && resourceId.EndsWith("]"))
                {
                    resourceId = resourceId.Substring(0, resourceId.IndexOf("["));
                    isIndexed = true;
                }
                if (resourceId != null && !seen.Contains(resourceId))
                {
                    seen.Add(resourceId);
                    string resourceName = record.ResourceName;
                    if (resourceName != null && resourceName.EndsWith("]"))
                        resourceName = resourceName.Substring(0, resourceName.IndexOf("["));
                    // The category is the record's own. When that is blank it is the map entry for
                    // the stripped name, or the empty string if the map has none. When the name is
                    // null, a blank record category is kept as it is.
                    string category = record.ResourceCategory;
                    if (string.IsNullOrWhiteSpace(category) && resourceName != null && !resourceCategories.TryGetValue(resourceName, out category))
                        category = string.Empty;
                    resources.Add(new ResourceDescriptor(resourceId, resourceName, category, isIndexed));
                }
            }
        }

        /// <summary>
        /// Flags each descriptor whose ObjectName equals a transporter id from the transporter
        /// usage log, after the bracketed index suffix is stripped; ids with no matching descriptor
        /// are ignored. ToDictionary requires every ObjectName in the list to be unique.
        /// </summary>
        private static void MarkTransporters(IEnumerable<TransporterUsageLogItem> records, List<ResourceDescriptor> resources)
        {
            Dictionary<string, ResourceDescriptor> resourcesByName = resources.ToDictionary(resource => resource.ObjectName);
            foreach (TransporterUsageLogItem record in records)
            {
                string transporterId = record.TransporterId;
                if (transporterId.EndsWith("]"))
                    transporterId = transporterId.Substring(0, transporterId.IndexOf("["));
                if (resourcesByName.TryGetValue(transporterId, out ResourceDescriptor resource) && !resource.IsTransporter)
                    resource.SetTransporter(true);
            }
        }

        /// <summary>
        /// Works like CollectUsageResources, with two differences. Ids and names are also reduced
        /// to the first capture group of ResourceGanttView.InstanceSuffixPattern, which sets the
        /// indexed flag when it matches. Deduplication uses the caller's set and extends it, so an
        /// info resource whose reduced id equals a resource record name is skipped. The category
        /// comes only from the map, never from the record.
        /// </summary>
        private static void CollectInfoResources(IEnumerable<ResourceInfoGanttRecord> records, List<ResourceDescriptor> resources,
            Dictionary<string, string> resourceCategories, HashSet<string> knownResources)
        {
            foreach (ResourceInfoGanttRecord record in records)
            {
                bool isIndexed = false;
                string resourceId = record.ResourceId;
                if (resourceId != null && resourceId.EndsWith("]"))
                {
                    resourceId = resourceId.Substring(0, resourceId.IndexOf("["));
                    isIndexed = true;
                }
                if (resourceId != null)
                {
                    // The bracket strip runs first, so the pattern sees the id without a bracketed
                    // suffix.
                    Match idMatch = ResourceGanttView.InstanceSuffixPattern().Match(resourceId);
                    if (idMatch != null && idMatch.Success && idMatch.Groups.Count >= 2)
                    {
                        resourceId = idMatch.Groups[1].Value;
                        isIndexed = true;
                    }
                }
                if (resourceId != null && !knownResources.Contains(resourceId))
                {
                    knownResources.Add(resourceId);
                    string resourceName = record.ResourceName;
                    if (resourceName != null && resourceName.EndsWith("]"))
                        resourceName = resourceName.Substring(0, resourceName.IndexOf("["));
                    if (resourceName != null)
                    {
                        Match nameMatch = ResourceGanttView.InstanceSuffixPattern().Match(resourceName);
                        if (nameMatch != null && nameMatch.Success && nameMatch.Groups.Count >= 2)
                            resourceName = nameMatch.Groups[1].Value;
                    }
                    string category = string.Empty;
                    // TryGetValue sets category to null on a miss, hence the reassignment to
                    // empty; a null name keeps the empty default.
                    if (resourceName != null && !resourceCategories.TryGetValue(resourceName, out category))
                        category = string.Empty;
                    resources.Add(new ResourceDescriptor(resourceId, resourceName, category, isIndexed));
                }
            }
        }

        /// <summary>
        /// Reads resource records from the binary file, if there is one, and attaches to each
        /// record the day and general exceptions whose ResourceName equals its ObjectName. A
        /// resource with no exceptions of a kind, or a null exception array, gets null for that
        /// kind. A missing file adds no records.
        /// </summary>
        private static async Task LoadResourceRecordsAsync(FileInfoDTO resourceRecordsInfo, List<ResourceRecordAdapter> resourceRecords,
            DayExceptionDTO[] dayExceptions, GeneralExceptionDTO[] generalExceptions)
        {
            ResourceRecordList records = new ResourceRecordList();
            using (Stream stream = await (resourceRecordsInfo?.OpenReadAsync.Invoke() ?? Task.FromResult<Stream>(null)))
            {
                if (stream != null)
                {
                    using (BinaryReader reader = new BinaryReader(stream))
                        records.ReadFromBinary(reader);
                }
            }

            // Grouping first turns several exceptions for one resource into one array, found by
            // name instead of by a scan per record.
            Dictionary<string, DayExceptionDTO[]> dayExceptionsByResource = dayExceptions?
                .GroupBy(exception => exception.ResourceName)
                .ToDictionary(group => group.Key, group => group.ToArray());
            Dictionary<string, GeneralExceptionDTO[]> generalExceptionsByResource = generalExceptions?
                .GroupBy(exception => exception.ResourceName)
                .ToDictionary(group => group.Key, group => group.ToArray());

            foreach (ResourceRecord record in records)
            {
                DayExceptionDTO[] resourceDayExceptions = null;
                GeneralExceptionDTO[] resourceGeneralExceptions = null;
                dayExceptionsByResource?.TryGetValue(record.ObjectName, out resourceDayExceptions);
                generalExceptionsByResource?.TryGetValue(record.ObjectName, out resourceGeneralExceptions);
                resourceRecords.Add(new ResourceRecordAdapter(record, resourceDayExceptions, resourceGeneralExceptions));
            }
        }

        /// <summary>
        /// Yields the usage-derived descriptors while no resource records were loaded; otherwise it
        /// yields the resource records followed by the extra info resources. The lists are read
        /// again each time the sequence is enumerated.
        /// </summary>
        public IEnumerable<IScheduleObject> ExistingResourceObjects
        {
            get
            {
                if (_resourceRecords.Count == 0)
                {
                    foreach (ResourceDescriptor resource in _usageResources)
                        yield return resource;
                }
                else
                {
                    foreach (ResourceRecordAdapter record in _resourceRecords)
                        yield return record;
                    foreach (ResourceDescriptor resource in _infoResources)
                        yield return resource;
                }
            }
        }

        public IEnumerable<ITable> ExistingTables => Enumerable.Empty<ITable>();

        /// <summary>
        /// A missing end time is reported as DateTime.MaxValue, and ModelRunInfinite is true in
        /// exactly that case.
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

        public bool FilterResourceGanttToResourceInfoLog { get; private set; }

        public IEnumerable<IResultTarget> ResourceUsageLogTargetResults => _resourceUsageTargetResults;

        public IEnumerable<IResultTarget> TransporterUsageLogTargetResults => _transporterUsageTargetResults;

        public IEnumerable<IResultExpression> UsageLogExpressionsResource => _resourceUsageExpressions;

        public IEnumerable<IResultExpression> UsageLogExpressionsOwner => _ownerUsageExpressions;

        public int InteractiveResultsVersion => 1;

        public int PlanResultsVersion => 1;

        public int RiskResultsVersion => 1;

        public string ActiveOwnerGanttGroupingExpression => _ganttData.ActiveOwnerGanttGroupingExpressionName;

        /// <summary>
        /// Returns the name of the first active expression with the given purpose, or null when
        /// there is no array or no match; ActiveTaskLogExpressionFor does the same over the task
        /// log's active expressions.
        /// </summary>
        public string ActiveResourceUsageLogExpressionFor(string purpose)
        {
            ActiveExpressionDTO[] expressions = _ganttData.ActiveResourceUsageLogExpressions;
            if (expressions == null)
                return null;
            return expressions.FirstOrDefault(expression => expression.Purpose == purpose)?.ExpressionName;
        }

        public string ActiveTaskLogExpressionFor(string purpose)
        {
            ActiveExpressionDTO[] expressions = _ganttData.ActiveTaskLogExpressions;
            if (expressions == null)
                return null;
            return expressions.FirstOrDefault(expression => expression.Purpose == purpose)?.ExpressionName;
        }

        /// <summary>
        /// A null or empty name is ignored, so the current grouping expression cannot be cleared
        /// through this method.
        /// </summary>
        public void SetOwnerGroupingExpression(string expressionName)
        {
            if (!string.IsNullOrEmpty(expressionName))
                _ganttData.ActiveOwnerGanttGroupingExpressionName = expressionName;
        }

        /// <summary>
        /// Updates the name of the first entry with this purpose or appends a new entry, then
        /// stores the list back on the Gantt DTO as a new array. With no array yet, the stored
        /// array holds only this entry. A null expression name is stored as it is.
        /// </summary>
        public void SetResourceUsageLogExpression(string purpose, string expressionName)
        {
            List<ActiveExpressionDTO> expressions = _ganttData.ActiveResourceUsageLogExpressions?.ToList();
            if (expressions != null)
            {
                ActiveExpressionDTO active = expressions.FirstOrDefault(expression => expression.Purpose == purpose);
                if (active != null)
                {
                    active.ExpressionName = expressionName;
                }
                else
                {
                    active = new ActiveExpressionDTO { Purpose = purpose, ExpressionName = expressionName };
                    expressions.Add(active);
                }
                _ganttData.ActiveResourceUsageLogExpressions = expressions.ToArray();
                return;
            }
            _ganttData.ActiveResourceUsageLogExpressions = new[] { new ActiveExpressionDTO { Purpose = purpose, ExpressionName = expressionName } };
        }

        /// <summary>
        /// Same update-or-append logic as SetResourceUsageLogExpression, applied to the task log's
        /// active expressions.
        /// </summary>
        public void SetTaskLogExpression(string purpose, string expressionName)
        {
            List<ActiveExpressionDTO> expressions = _ganttData.ActiveTaskLogExpressions?.ToList();
            if (expressions != null)
            {
                ActiveExpressionDTO active = expressions.FirstOrDefault(expression => expression.Purpose == purpose);
                if (active != null)
                {
                    active.ExpressionName = expressionName;
                }
                else
                {
                    active = new ActiveExpressionDTO { Purpose = purpose, ExpressionName = expressionName };
                    expressions.Add(active);
                }
                _ganttData.ActiveTaskLogExpressions = expressions.ToArray();
                return;
            }
            _ganttData.ActiveTaskLogExpressions = new[] { new ActiveExpressionDTO { Purpose = purpose, ExpressionName = expressionName } };
        }

        public Color TargetLowRiskColor => Color.LightGreen;

        public bool UseCachedRecords => false;

        public bool CanUseAdvancedLogs => true;

        /// <summary>
        /// Records that are not UsageItem instances, and items without sub ranges, yield an empty
        /// array rather than null.
        /// </summary>
        public TimeRange[] GetNonProcessingTimesFor(IResourceUsageRecord record)
        {
            return ((object)record as UsageItem)?.GetSubRanges() ?? Array.Empty<TimeRange>();
        }

        /// <summary>
        /// Only ResourceUsageGanttRecord supplies a category here; other record types and a null
        /// category give the empty string.
        /// </summary>
        public string GetDisplayCategoryFor(IResourceUsageRecord record)
        {
            return (record as ResourceUsageGanttRecord)?.ResourceCategory ?? string.Empty;
        }

        /// <summary>
        /// Records that are not TaskGanttRecord instances, and missing state details, give an empty
        /// array.
        /// </summary>
        public ITaskStateRecord[] GetTaskStatesFor(ITaskRecord record)
        {
            ITaskStateRecord[] states = (record as TaskGanttRecord)?.StateDetails;
            return states ?? Array.Empty<ITaskStateRecord>();
        }

        /// <summary>
        /// A record's own display category takes precedence, then the state statistic map loaded
        /// during initialization; the result is null when neither has a category.
        /// </summary>
        public string GetStateStatisticCategoryPath(string statisticName, IStateObservationRecord record)
        {
            if (!string.IsNullOrWhiteSpace(record.DisplayCategory))
                return record.DisplayCategory;
            if (_stateStatisticCategories.TryGetValue(statisticName, out string category))
                return category;
            return null;
        }

        public IDisposable CreateReloadWaiter()
        {
            return null;
        }

        public DateTime GetTimeValueOfProperty(IProperty property)
        {
            return DateTime.MaxValue;
        }

        public string[] GetListContents(string listName, IResourceUsageRecord record)
        {
            return null;
        }

        /// <summary>
        /// Wraps the given list as the only source of the composite list;
        /// CreateWorkPeriodExceptionsDataSource below does the same for work period exceptions.
        /// </summary>
        public CompositeBindingList<object> CreateWorkDayExceptionsDataSource(IBindingList bindingList)
        {
            return new CompositeBindingList<object>(new IBindingList[] { bindingList });
        }

        public CompositeBindingList<object> CreateWorkPeriodExceptionsDataSource(IBindingList bindingList)
        {
            return new CompositeBindingList<object>(new IBindingList[] { bindingList });
        }

        public object CreateActualTimeIndexTableCellThing(ITable table, ITableColumn column, IProperty property)
        {
            return null;
        }

        public void NotifyExceptionsCreated(object[] exceptions)
        {
        }

        public int GetDisplayUnitsForType(DorvetecUnitType unitType)
        {
            return 0;
        }

        /// <summary>
        /// Builds tooltip columns from the expressions flagged ShowInTooltips, in their defined
        /// order. Each column is the expression name, the record's value for that name and an empty
        /// third string. The record must implement IRuntimeLogRecord or the cast throws, and the
        /// expression sequence must not be null.
        /// </summary>
        private static Tuple<string, object, string>[] GetCustomColumns(IEnumerable<LogExpressionDTO> expressions, object record)
        {
            return expressions
                .Where(expression => expression.ShowInTooltips)
                .Select(expression => Tuple.Create<string, object, string>(expression.Name, ((IRuntimeLogRecord)record).GetLogExpressionValue(expression.Name), string.Empty))
                .ToArray();
        }

        /// <summary>
        /// Each of these wrappers pairs one record kind with its expression definitions from the
        /// Gantt DTO.
        /// </summary>
        public Tuple<string, object, string>[] GetResourceLogCustomColumns(IResourceUsageRecord record)
        {
            return GetCustomColumns(_ganttData.ResourceUsageExpressions, record);
        }

        public Tuple<string, object, string>[] GetTaskLogCustomColumns(ITaskRecord record)
        {
            return GetCustomColumns(_ganttData.TaskLogExpressions, record);
        }

        public Tuple<string, object, string>[] GetResourceInfoLogCustomColumns(IResourceInfoRecord record)
        {
            return GetCustomColumns(_ganttData.ResourceInfoLogExpressions, record);
        }

        public Tuple<string, object, string>[] GetConstraintLogCustomColumns(IConstraintRecord record)
        {
            return GetCustomColumns(_ganttData.ConstraintLogExpressions, record);
        }

        public Tuple<string, object, string>[] GetResourceStateLogCustomColumns(IResourceStateRecord record)
        {
            return GetCustomColumns(_ganttData.ResourceStateLogExpressions, record);
        }

        public Tuple<string, object, string>[] GetResourceCapacityLogCustomColumns(IResourceCapacityRecord record)
        {
            return GetCustomColumns(_ganttData.ResourceCapacityLogExpressions, record);
        }

        public Tuple<string, object, string>[] GetTransporterUsageLogCustomColumns(ITransporterUsageRecord record)
        {
            return GetCustomColumns(_ganttData.TransporterUsageLogExpressions, record);
        }

        public Tuple<string, object, string>[] GetTaskStateLogCustomColumns(ITaskStateRecord record)
        {
            return GetCustomColumns(_ganttData.TaskStateLogExpressions, record);
        }

        public Tuple<string, object, string>[] GetStateObservationLogCustomColumns(IStateObservationRecord record)
        {
            return GetCustomColumns(_ganttData.StateObservationLogExpressions, record);
        }

        /// <summary>
        /// Holds the included and excluded sequences as object, so one type serves every record
        /// kind; consumers cast them back to IEnumerable. Excluded is null unless exclusions were
        /// requested for a record type that FilterRecords knows.
        /// </summary>
        public class FilteredRecordSet
        {
            public object Included { get; set; }

            public object Excluded { get; set; }
        }

        /// <summary>
        /// Plan values for one target cell. A null bound means the column has no bound expression,
        /// while NaN marks a value that could not be converted.
        /// </summary>
        private readonly record struct TablePlanInfo(double? Value, double? LowerBound, double? UpperBound, string Status)
        {
            public override string ToString() =>
                $"TableTargetPlanInfo {{ value = {Value}, lowerBound = {LowerBound}, upperBound = {UpperBound}, status = {Status} }}";
        }

        /// <summary>
        /// Risk values for one target cell; every field is a number, with NaN wherever the risk
        /// table did not supply a value.
        /// </summary>
        private readonly record struct TableRiskInfo(double RiskAverage, double LowerPercentile, double UpperPercentile,
            double WithinBoundsProbability, double AboveLowerBoundProbability, double BelowUpperBoundProbability)
        {
            public override string ToString() =>
                $"TableTargetRiskInfo {{ RiskAverage = {RiskAverage}, LowerPercentile = {LowerPercentile}, UpperPercentile = {UpperPercentile}, " +
                $"WithinBoundsProbability = {WithinBoundsProbability}, AboveLowerBoundProbability = {AboveLowerBoundProbability}, BelowUpperBoundProbability = {BelowUpperBoundProbability} }}";
        }

        /// <summary>
        /// Identifies one cell by table name, the row number as stored in the target entry, and
        /// column name; the readers are asked for RowNumber + 1.
        /// </summary>
        private readonly record struct TargetInfoLookup(string TableName, int RowNumber, string TargetName)
        {
            public override string ToString() =>
                $"TableTargetInfoLookup {{ TableName = {TableName}, RowNumber = {RowNumber}, TargetName = {TargetName} }}";
        }

        /// <summary>
        /// Cache key for the row readers; record struct value equality lets two keys with the same
        /// names find the same reader.
        /// </summary>
        private readonly record struct TargetKey(string TableName, string TargetName)
        {
            public override string ToString() =>
                $"TableTargetKey {{ TableName = {TableName}, TargetName = {TargetName} }}";
        }

        /// <summary>
        /// One table target reference read from a usage log. MergeTableTargetsAsync groups these by
        /// a tuple of the two names rather than by struct equality.
        /// </summary>
        private struct TargetEntry
        {
            public TargetEntry(string tableName, string targetName, int rowNumber)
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
