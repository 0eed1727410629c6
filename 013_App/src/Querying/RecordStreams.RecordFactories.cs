/*
 * Turns values read through a BinaryReader into record DTOs. Small per-record-type classes each
 * hold a scenario start time, usually a ConversionContext, and an optional filter. Their Create
 * methods send the string arguments through StringTranslator.A and add ScenarioStartTime before
 * calling the DTO constructor, and their Matches methods apply the filter. EnumeratorCache holds
 * one shared instance whose overloads append expression values or state details to a record, plus
 * static slots that cache delegates bound to it. ConstraintRecordStream feeds a ConstraintFactory
 * and the cached ConstraintSelector into BinaryLogIO.A over a reader and writer it is handed.
 * PagedConstraintRecords opens its own reader and writer over raw streams, runs
 * ReadConstraintRecords on them and closes them at the end.
 */
namespace Querying
{
    internal static partial class RecordStreams
    {
        private sealed partial class EnumeratorCache
        {
            // The one shared instance whose methods the cached delegates below are bound to; each
            // slot is filled on first use and reused afterwards.
            internal static readonly EnumeratorCache Instance = new EnumeratorCache();
            /// <summary>
            /// Cached delegate slots, one per record type, bound to methods of Instance. As static
            /// fields they start null. ConstraintRecordStream shows the pattern: read the slot,
            /// build the delegate from the method group if it is null, store it, and reuse it on
            /// later enumerations.
            /// </summary>
            internal static global::Resources.BinaryLogIO.TaskRecordLookup<BrideLin.DTO.TaskRecordDTO> TaskSelector;
            /// <summary>
            /// Task records have two slots of different delegate types, TaskRecordLookup above and
            /// RecordBuffer here, so each kind of delegate is cached separately.
            /// </summary>
            internal static global::Resources.BinaryLogIO.RecordBuffer<BrideLin.DTO.TaskRecordDTO> TaskRecordSelector;
            internal static global::Resources.BinaryLogIO.RecordBuffer<BrideLin.DTO.TaskStateRecordDTO> TaskStateSelector;
            internal static global::Resources.BinaryLogIO.RecordBuffer<BrideLin.DTO.TransporterUsageRecordDTO> TransporterUsageSelector;
            /// <summary>
            /// Filled by ConstraintRecordStream on its first enumeration with the
            /// ConstraintRecordDTO overload of AppendExpressionValues.
            /// </summary>
            internal static global::Resources.BinaryLogIO.RecordBuffer<BrideLin.DTO.ConstraintRecordDTO> ConstraintSelector;
            internal static global::Resources.BinaryLogIO.RecordBuffer<BrideLin.DTO.ResourceCapacityRecordDTO> ResourceCapacitySelector;
            internal static global::Resources.BinaryLogIO.RecordBuffer<BrideLin.DTO.PeriodicTallyStatisticRecordDTO> PeriodicTallySelector;
            internal static global::Resources.BinaryLogIO.RecordBuffer<BrideLin.DTO.PeriodicStateStatisticRecordDTO> PeriodicStateSelector;

            /// <summary>
            /// The table rows of a resource usage record are collected in a fresh list, one pair per
            /// stored row, and handed to the record as an array once all are read.
            /// </summary>
            internal System.Collections.Generic.List<BrideLin.DTO.TableRowPairDTO> CreateTableRowList(BrideLin.DTO.ResourceUsageRecordDTO record)
                => new System.Collections.Generic.List<BrideLin.DTO.TableRowPairDTO>();
            /// <summary>
            /// Adds one pair per call, in call order, and keeps duplicates. Nothing reaches the
            /// record until SetTableRowPairs runs.
            /// </summary>
            internal void AddTableRow(BrideLin.DTO.ResourceUsageRecordDTO record, System.Collections.Generic.List<BrideLin.DTO.TableRowPairDTO> rows, string tableName, int row)
                => rows.Add(new BrideLin.DTO.TableRowPairDTO { TableName = tableName, Row = row });
            /// <summary>
            /// Snapshots the list into an array, so pairs added to the list afterwards do not reach
            /// the record. An empty list gives an empty array, not null.
            /// </summary>
            internal void SetTableRowPairs(BrideLin.DTO.ResourceUsageRecordDTO record, System.Collections.Generic.List<BrideLin.DTO.TableRowPairDTO> rows)
                => record.TableNameRowPair = rows.ToArray();
            /// <summary>
            /// Builds one LogExpressionValueDTO through CreateLogValue from the name, the format
            /// and all three value slots. It passes that value with the record's current
            /// ExpressionValues to AppendItem and stores the result back on the record. Each
            /// AppendExpressionValues overload does the same for its own record type. When a
            /// delegate is built from the method group, the overload whose first parameter matches
            /// the delegate's record type is picked.
            /// </summary>
            internal void AppendExpressionValues(
                BrideLin.DTO.ResourceUsageRecordDTO record,
                string expressionName,
                GalteZa.ExpressionDataFormat format,
                double numericValue,
                long integerValue,
                string textValue)
                => record.ExpressionValues = RecordStreams.AppendItem<BrideLin.DTO.LogExpressionValueDTO>(record.ExpressionValues, RecordStreams.CreateLogValue(expressionName, format, numericValue, integerValue, textValue));
            /// <summary>
            /// For resource state records. numericValue, integerValue and textValue are all
            /// forwarded, whatever the format.
            /// </summary>
            internal void AppendExpressionValues(
                BrideLin.DTO.ResourceStateRecordDTO record,
                string expressionName,
                GalteZa.ExpressionDataFormat format,
                double numericValue,
                long integerValue,
                string textValue)
                => record.ExpressionValues = RecordStreams.AppendItem<BrideLin.DTO.LogExpressionValueDTO>(record.ExpressionValues, RecordStreams.CreateLogValue(expressionName, format, numericValue, integerValue, textValue));
            internal void AppendExpressionValues(
                BrideLin.DTO.ResourceCapacityRecordDTO record,
                string expressionName,
                GalteZa.ExpressionDataFormat format,
                double numericValue,
                long integerValue,
                string textValue)
                => record.ExpressionValues = RecordStreams.AppendItem<BrideLin.DTO.LogExpressionValueDTO>(record.ExpressionValues, RecordStreams.CreateLogValue(expressionName, format, numericValue, integerValue, textValue));
            internal void AppendExpressionValues(
                BrideLin.DTO.TransporterUsageRecordDTO record,
                string expressionName,
                GalteZa.ExpressionDataFormat format,
                double numericValue,
                long integerValue,
                string textValue)
                => record.ExpressionValues = RecordStreams.AppendItem<BrideLin.DTO.LogExpressionValueDTO>(record.ExpressionValues, RecordStreams.CreateLogValue(expressionName, format, numericValue, integerValue, textValue));
            /// <summary>
            /// This overload is bound into EnumeratorCache.ConstraintSelector the first time
            /// ConstraintRecordStream builds that delegate.
            /// </summary>
            internal void AppendExpressionValues(
                BrideLin.DTO.ConstraintRecordDTO record,
                string expressionName,
                GalteZa.ExpressionDataFormat format,
                double numericValue,
                long integerValue,
                string textValue)
                => record.ExpressionValues = RecordStreams.AppendItem<BrideLin.DTO.LogExpressionValueDTO>(record.ExpressionValues, RecordStreams.CreateLogValue(expressionName, format, numericValue, integerValue, textValue));
            internal void AppendExpressionValues(
                BrideLin.DTO.StateObservationRecordDTO record,
                string expressionName,
                GalteZa.ExpressionDataFormat format,
                double numericValue,
                long integerValue,
                string textValue)
                => record.ExpressionValues = RecordStreams.AppendItem<BrideLin.DTO.LogExpressionValueDTO>(record.ExpressionValues, RecordStreams.CreateLogValue(expressionName, format, numericValue, integerValue, textValue));
            internal void AppendExpressionValues(
                BrideLin.DTO.TallyObservationRecordDTO record,
                string expressionName,
                GalteZa.ExpressionDataFormat format,
                double numericValue,
                long integerValue,
                string textValue)
                => record.ExpressionValues = RecordStreams.AppendItem<BrideLin.DTO.LogExpressionValueDTO>(record.ExpressionValues, RecordStreams.CreateLogValue(expressionName, format, numericValue, integerValue, textValue));
            internal void AppendExpressionValues(
                BrideLin.DTO.MaterialUsageRecordDTO record,
                string expressionName,
                GalteZa.ExpressionDataFormat format,
                double numericValue,
                long integerValue,
                string textValue)
                => record.ExpressionValues = RecordStreams.AppendItem<BrideLin.DTO.LogExpressionValueDTO>(record.ExpressionValues, RecordStreams.CreateLogValue(expressionName, format, numericValue, integerValue, textValue));
            internal void AppendExpressionValues(
                BrideLin.DTO.InventoryReviewRecordDTO record,
                string expressionName,
                GalteZa.ExpressionDataFormat format,
                double numericValue,
                long integerValue,
                string textValue)
                => record.ExpressionValues = RecordStreams.AppendItem<BrideLin.DTO.LogExpressionValueDTO>(record.ExpressionValues, RecordStreams.CreateLogValue(expressionName, format, numericValue, integerValue, textValue));
            /// <summary>
            /// Appends a TaskRecordStateDetailsDTO that takes ScenarioPlanResultSetStartTime and
            /// TaskId from the record itself, so both must be set before this is called. Example: a
            /// record with TaskId 7 and a state named "Busy" gets a detail carrying the record's
            /// plan start time, the given start and end times, 7 and "Busy". The returned
            /// collection replaces StateDetails, as with ExpressionValues.
            /// </summary>
            internal void AssignStateDetails(
                BrideLin.DTO.TaskRecordDTO record,
                System.DateTime startTime,
                System.DateTime endTime,
                string stateName)
                => record.StateDetails = RecordStreams.AppendItem<BrideLin.DTO.TaskRecordStateDetailsDTO>(record.StateDetails, new BrideLin.DTO.TaskRecordStateDetailsDTO(record.ScenarioPlanResultSetStartTime, startTime, endTime, record.TaskId, stateName));
            /// <summary>
            /// Task records carry both StateDetails, filled by AssignStateDetails above, and
            /// ExpressionValues, filled here. The two collections are independent.
            /// </summary>
            internal void AppendExpressionValues(
                BrideLin.DTO.TaskRecordDTO record,
                string expressionName,
                GalteZa.ExpressionDataFormat format,
                double numericValue,
                long integerValue,
                string textValue)
                => record.ExpressionValues = RecordStreams.AppendItem<BrideLin.DTO.LogExpressionValueDTO>(record.ExpressionValues, RecordStreams.CreateLogValue(expressionName, format, numericValue, integerValue, textValue));
            internal void AppendExpressionValues(
                BrideLin.DTO.TaskStateRecordDTO record,
                string expressionName,
                GalteZa.ExpressionDataFormat format,
                double numericValue,
                long integerValue,
                string textValue)
                => record.ExpressionValues = RecordStreams.AppendItem<BrideLin.DTO.LogExpressionValueDTO>(record.ExpressionValues, RecordStreams.CreateLogValue(expressionName, format, numericValue, integerValue, textValue));
            /// <summary>
            /// Unlike the factory classes below, this passes objectName, objectType and dataSource
            /// to the constructor unchanged. It adds no scenario start time and makes no
            /// StringTranslator.A call. The overload below then adds the record's expression
            /// values.
            /// </summary>
            internal BrideLin.DTO.ResourceInfoRecordDTO CreateResourceInfoRecord(string objectName, string objectType, string dataSource)
                => new BrideLin.DTO.ResourceInfoRecordDTO(objectName, objectType, dataSource);
            internal void AppendExpressionValues(
                BrideLin.DTO.ResourceInfoRecordDTO record,
                string expressionName,
                GalteZa.ExpressionDataFormat format,
                double numericValue,
                long integerValue,
                string textValue)
                => record.ExpressionValues = RecordStreams.AppendItem<BrideLin.DTO.LogExpressionValueDTO>(record.ExpressionValues, RecordStreams.CreateLogValue(expressionName, format, numericValue, integerValue, textValue));
            /// <summary>
            /// The three periodic statistic overloads differ only in record type. Each replaces
            /// ExpressionValues with what AppendItem returns.
            /// </summary>
            internal void AppendExpressionValues(
                BrideLin.DTO.PeriodicOutputStatisticRecordDTO record,
                string expressionName,
                GalteZa.ExpressionDataFormat format,
                double numericValue,
                long integerValue,
                string textValue)
                => record.ExpressionValues = RecordStreams.AppendItem<BrideLin.DTO.LogExpressionValueDTO>(record.ExpressionValues, RecordStreams.CreateLogValue(expressionName, format, numericValue, integerValue, textValue));
            internal void AppendExpressionValues(
                BrideLin.DTO.PeriodicStateStatisticRecordDTO record,
                string expressionName,
                GalteZa.ExpressionDataFormat format,
                double numericValue,
                long integerValue,
                string textValue)
                => record.ExpressionValues = RecordStreams.AppendItem<BrideLin.DTO.LogExpressionValueDTO>(record.ExpressionValues, RecordStreams.CreateLogValue(expressionName, format, numericValue, integerValue, textValue));
            internal void AppendExpressionValues(
                BrideLin.DTO.PeriodicTallyStatisticRecordDTO record,
                string expressionName,
                GalteZa.ExpressionDataFormat format,
                double numericValue,
                long integerValue,
                string textValue)
                => record.ExpressionValues = RecordStreams.AppendItem<BrideLin.DTO.LogExpressionValueDTO>(record.ExpressionValues, RecordStreams.CreateLogValue(expressionName, format, numericValue, integerValue, textValue));
        }
        /// <summary>
        /// Holds the settings for building transporter usage records. Set all three fields before
        /// either method runs, because both read them on every call.
        /// </summary>
        private sealed class TransporterFilterContext
        {
            /// <summary>
            /// Passed into every record built here, beside the record's own times.
            /// </summary>
            public System.DateTime ScenarioStartTime;
            /// <summary>
            /// Each string argument goes through this context's A method before it reaches the DTO.
            /// </summary>
            public global::Csv.ConversionContext StringTranslator;
            public System.Func <BrideLin.DTO.TransporterUsageRecordDTO, bool> Filter;
            /// <summary>
            /// Reorders the arguments for the DTO constructor: requestTime comes first and
            /// ScenarioStartTime second. Each color goes in twice, once as
            /// ColorConverter.ToDisplayString text and once as the Color value. The int capacity
            /// and the isLoaded and isComplete flags pass through unchanged.
            /// </summary>
            internal BrideLin.DTO.TransporterUsageRecordDTO CreateTransporterUsageRecord(
                string transporterName,
                string transporterType,
                string entityName,
                string entityType,
                int capacity,
                string fromLocation,
                string toLocation,
                System.DateTime requestTime,
                System.DateTime loadTime,
                System.DateTime travelTime,
                System.DateTime unloadTime,
                bool isLoaded,
                bool isComplete,
                System.Drawing.Color transporterColor,
                System.Drawing.Color entityColor)
                => new BrideLin.DTO.TransporterUsageRecordDTO(requestTime, ScenarioStartTime, loadTime, travelTime, unloadTime, StringTranslator.A(transporterName), StringTranslator.A(transporterType), global::Csv.ColorConverter.ToDisplayString(transporterColor), transporterColor, isLoaded, StringTranslator.A(entityName), StringTranslator.A(entityType), global::Csv.ColorConverter.ToDisplayString(entityColor), entityColor, capacity, StringTranslator.A(fromLocation), StringTranslator.A(toLocation), isComplete);
            /// <summary>
            /// With Filter null, every record passes; otherwise the filter's answer decides. Each
            /// Matches method below follows this same rule.
            /// </summary>
            internal bool Matches(BrideLin.DTO.TransporterUsageRecordDTO record)
                => Filter?.Invoke(record) ?? true;
        }
        /// <summary>
        /// ConstraintRecordStream creates a new one for each enumeration, with its own
        /// ConversionContext, so no translator state is shared between enumerations.
        /// </summary>
        private sealed class ConstraintFactory
        {
            public System.DateTime ScenarioStartTime;
            public global::Csv.ConversionContext StringTranslator;
            public System.Func <BrideLin.DTO.ConstraintRecordDTO, bool> Filter;
            internal BrideLin.DTO.ConstraintRecordDTO CreateConstraintRecord(
                string ownerName,
                string ownerType,
                int taskId,
                string taskName,
                string constraintType,
                string constraintName,
                string constraintDescription,
                string constraintColorText,
                string details,
                System.DateTime startTime,
                System.DateTime endTime,
                bool isBlocking,
                System.Drawing.Color ownerColor)
            {
                // The record's color comes from ColorConverter.A applied to constraintColorText.
                // The record then carries the text through StringTranslator.A, this Color, and its
                // ToDisplayString form, so all three stem from the same input.
                System.Drawing.Color constraintColor = global::Csv.ColorConverter.A(constraintColorText);
                // ownerColor also goes in both as a Color and as display text. taskId and
                // isBlocking pass through unchanged.
                return new BrideLin.DTO.ConstraintRecordDTO(ScenarioStartTime, startTime, endTime, StringTranslator.A(ownerName), StringTranslator.A(ownerType), taskId, ownerColor, global::Csv.ColorConverter.ToDisplayString(ownerColor), StringTranslator.A(taskName), StringTranslator.A(constraintType), StringTranslator.A(constraintName), StringTranslator.A(constraintDescription), StringTranslator.A(constraintColorText), constraintColor, global::Csv.ColorConverter.ToDisplayString(constraintColor), StringTranslator.A(details), isBlocking);
            }
            internal bool Matches(BrideLin.DTO.ConstraintRecordDTO record)
                => Filter?.Invoke(record) ?? true;
        }
        private sealed class StateObservationFactory
        {
            public System.DateTime ScenarioStartTime;
            public global::Csv.ConversionContext StringTranslator;
            public System.Func <BrideLin.DTO.StateObservationRecordDTO, bool> Filter;
            /// <summary>
            /// Makes three unit strings. The value's comes from unitType, the rate's from the
            /// one-argument UnitConverter.A of unitType, and the acceleration's from
            /// GetSquaredType(unitType). Each then goes through the two-argument UnitConverter.A
            /// with 0 and through StringTranslator.A. In the constructor each unit string sits
            /// right after the number it belongs to.
            /// </summary>
            internal BrideLin.DTO.StateObservationRecordDTO CreateStateObservationRecord(
                System.DateTime startTime,
                System.DateTime endTime,
                string objectName,
                string objectType,
                string dataSource,
                string category,
                string dataItem,
                double value,
                double rate,
                double acceleration,
                Dorvetec.DorvetecEnums.UnitType unitType,
                string stateName,
                string stateType)
                => new BrideLin.DTO.StateObservationRecordDTO(ScenarioStartTime, startTime, endTime, StringTranslator.A(objectName), StringTranslator.A(objectType), StringTranslator.A(dataSource), StringTranslator.A(category), StringTranslator.A(dataItem), value, StringTranslator.A(global::Csv.UnitConverter.A(unitType, 0)), rate, StringTranslator.A(global::Csv.UnitConverter.A(global::Csv.UnitConverter.A(unitType), 0)), acceleration, StringTranslator.A(global::Csv.UnitConverter.A(global::Csv.UnitConverter.GetSquaredType(unitType), 0)), StringTranslator.A(stateName), StringTranslator.A(stateType));
            internal bool Matches(BrideLin.DTO.StateObservationRecordDTO record)
                => Filter?.Invoke(record) ?? true;
        }
        private sealed class TallyObservationFactory
        {
            public System.DateTime ScenarioStartTime;
            public global::Csv.ConversionContext StringTranslator;
            public System.Func <BrideLin.DTO.TallyObservationRecordDTO, bool> Filter;
            /// <summary>
            /// Has a single observation time beside ScenarioStartTime. Only value gets a unit
            /// string, built from unitType with 0 as in the state observation factory.
            /// </summary>
            internal BrideLin.DTO.TallyObservationRecordDTO CreateTallyObservationRecord(
                System.DateTime observationTime,
                string objectName,
                string objectType,
                string dataSource,
                string category,
                string dataItem,
                double value,
                Dorvetec.DorvetecEnums.UnitType unitType)
                => new BrideLin.DTO.TallyObservationRecordDTO(ScenarioStartTime, observationTime, StringTranslator.A(objectName), StringTranslator.A(objectType), StringTranslator.A(dataSource), StringTranslator.A(category), StringTranslator.A(dataItem), value, StringTranslator.A(global::Csv.UnitConverter.A(unitType, 0)));
            internal bool Matches(BrideLin.DTO.TallyObservationRecordDTO record)
                => Filter?.Invoke(record) ?? true;
        }
        private sealed class MaterialUsageFactory
        {
            public System.DateTime ScenarioStartTime;
            public global::Csv.ConversionContext StringTranslator;
            public System.Func <BrideLin.DTO.MaterialUsageRecordDTO, bool> Filter;
            /// <summary>
            /// quantity, quantityBefore and quantityAfter pass through as given; nothing here
            /// relates them. taskId is the only identifier not sent through StringTranslator.A.
            /// </summary>
            internal BrideLin.DTO.MaterialUsageRecordDTO CreateMaterialUsageRecord(
                System.DateTime usageTime,
                string materialName,
                string materialType,
                string inventorySite,
                string consumerName,
                string consumerType,
                string lotId,
                int taskId,
                string taskName,
                string action,
                string details,
                double quantity,
                double quantityBefore,
                double quantityAfter)
                => new BrideLin.DTO.MaterialUsageRecordDTO(ScenarioStartTime, usageTime, StringTranslator.A(materialName), StringTranslator.A(materialType), StringTranslator.A(inventorySite), StringTranslator.A(consumerName), StringTranslator.A(consumerType), StringTranslator.A(lotId), taskId, StringTranslator.A(taskName), StringTranslator.A(action), StringTranslator.A(details), quantity, quantityBefore, quantityAfter);
            internal bool Matches(BrideLin.DTO.MaterialUsageRecordDTO record)
                => Filter?.Invoke(record) ?? true;
        }
        private sealed class InventoryReviewFactory
        {
            public System.DateTime ScenarioStartTime;
            public global::Csv.ConversionContext StringTranslator;
            public System.Func <BrideLin.DTO.InventoryReviewRecordDTO, bool> Filter;
            /// <summary>
            /// The five nullable policy values, reorderPoint through orderQuantity, are forwarded
            /// as nullable, so a missing value reaches the DTO as null rather than zero. Only the
            /// three names go through StringTranslator.A.
            /// </summary>
            internal BrideLin.DTO.InventoryReviewRecordDTO CreateInventoryReviewRecord(
                System.DateTime reviewTime,
                string inventoryName,
                string materialName,
                string siteName,
                double onHand,
                double onOrder,
                double backordered,
                double inventoryPosition,
                double demand,
                System.Nullable <double> reorderPoint,
                System.Nullable <double> reorderQuantity,
                System.Nullable <double> orderUpToLevel,
                System.Nullable <double> safetyStock,
                System.Nullable <double> orderQuantity,
                double cost)
                => new BrideLin.DTO.InventoryReviewRecordDTO(ScenarioStartTime, reviewTime, StringTranslator.A(inventoryName), StringTranslator.A(materialName), StringTranslator.A(siteName), onHand, onOrder, backordered, inventoryPosition, demand, reorderPoint, reorderQuantity, orderUpToLevel, safetyStock, orderQuantity, cost);
            internal bool Matches(BrideLin.DTO.InventoryReviewRecordDTO record)
                => Filter?.Invoke(record) ?? true;
        }
        private sealed class RecordFilterContext
        {
            public System.DateTime ScenarioStartTime;
            public global::Csv.ConversionContext StringTranslator;
            public System.Func <BrideLin.DTO.TaskRecordDTO, bool> Filter;
            /// <summary>
            /// Every string goes through StringTranslator.A, sequence included, since it is a
            /// string here. Times, taskId and isComplete pass through unchanged.
            /// </summary>
            internal BrideLin.DTO.TaskRecordDTO CreateTaskRecord(
                System.DateTime startTime,
                System.DateTime endTime,
                int taskId,
                string ownerName,
                string ownerType,
                string taskName,
                string sequence,
                string processName,
                string resourceName,
                string details,
                bool isComplete)
                => new BrideLin.DTO.TaskRecordDTO(ScenarioStartTime, startTime, endTime, taskId, StringTranslator.A(ownerName), StringTranslator.A(ownerType), StringTranslator.A(taskName), StringTranslator.A(sequence), StringTranslator.A(processName), StringTranslator.A(resourceName), StringTranslator.A(details), isComplete);
            internal bool Matches(BrideLin.DTO.TaskRecordDTO record)
                => Filter?.Invoke(record) ?? true;
        }
        /// <summary>
        /// Has no ConversionContext, so ownerName, taskName and stateName reach TaskStateRecordDTO
        /// exactly as given.
        /// </summary>
        private sealed class StateFilterContext
        {
            public System.DateTime ScenarioStartTime;
            public System.Func <BrideLin.DTO.TaskStateRecordDTO, bool> Filter;
            internal BrideLin.DTO.TaskStateRecordDTO CreateTaskStateRecord(
                System.DateTime startTime,
                System.DateTime endTime,
                int taskId,
                string ownerName,
                string taskName,
                string stateName)
                => new BrideLin.DTO.TaskStateRecordDTO(ScenarioStartTime, startTime, endTime, taskId, ownerName, taskName, stateName);
            internal bool Matches(BrideLin.DTO.TaskStateRecordDTO record)
                => Filter?.Invoke(record) ?? true;
        }
        /// <summary>
        /// Filters only and builds no records. EnumeratorCache.CreateResourceInfoRecord constructs
        /// records of this type.
        /// </summary>
        private sealed class CapacityFilterContext
        {
            public System.Func <BrideLin.DTO.ResourceInfoRecordDTO, bool> Filter;
            internal bool Matches(BrideLin.DTO.ResourceInfoRecordDTO record)
                => Filter?.Invoke(record) ?? true;
        }
        private sealed class ResourceUsageFactory
        {
            /// <summary>
            /// Optional map from the translated resource name to a display name, used when the
            /// record gives none. When this is null the fallback is skipped.
            /// </summary>
            public System.Collections.Generic.Dictionary <string, string> DefaultResourceNames;
            public global::Csv.ConversionContext StringTranslator;
            public System.DateTime ScenarioStartTime;
            public System.Func <BrideLin.DTO.ResourceUsageRecordDTO, bool> Filter;
            internal BrideLin.DTO.ResourceUsageRecordDTO CreateResourceUsageRecord(
                string ownerName,
                string resourceName,
                string resourceDisplayName,
                string entityName,
                string entityType,
                int taskId,
                bool isScheduled,
                bool isCritical,
                System.DateTime startTime,
                System.DateTime endTime,
                System.Drawing.Color entityColor,
                System.Drawing.Color resourceColor,
                string description,
                double capacity,
                double usage,
                double cost,
                System.Drawing.Color stateColor,
                int sequence,
                double duration,
                System.DateTime timestamp,
                string taskName,
                string ownerType,
                string resourceType,
                string taskType,
                bool isHighlighted)
            {
                // Worked case: resourceDisplayName is "  " and the map holds the key
                // StringTranslator.A(resourceName) with value "Press 1", so displayName becomes
                // "Press 1".
                string displayName = resourceDisplayName;
                // A non-blank display name always wins over the map. If the map is null, a blank
                // name stays blank.
                if (string.IsNullOrWhiteSpace(displayName) && DefaultResourceNames != null)
                {
                    // If the key is missing, TryGetValue sets displayName to null, and that null
                    // is what goes through StringTranslator.A below.
                    DefaultResourceNames.TryGetValue(StringTranslator.A(resourceName), out displayName);
                }
                // The constructor order differs from the parameters: cost comes before usage. The
                // colors appear first as display strings, in the order state, entity, resource,
                // then as Color values in the same order. The description, the highlight flag, the
                // display name and isCritical close the list.
                return new BrideLin.DTO.ResourceUsageRecordDTO(ScenarioStartTime, startTime, endTime, StringTranslator.A(ownerName), StringTranslator.A(resourceName), StringTranslator.A(ownerType), StringTranslator.A(resourceType), StringTranslator.A(taskName), StringTranslator.A(taskType), StringTranslator.A(entityName), StringTranslator.A(entityType), taskId, isScheduled, capacity, cost, usage, global::Csv.ColorConverter.ToDisplayString(stateColor), global::Csv.ColorConverter.ToDisplayString(entityColor), global::Csv.ColorConverter.ToDisplayString(resourceColor), StringTranslator.A(description), stateColor, entityColor, resourceColor, isHighlighted, StringTranslator.A(displayName), isCritical);
            }
            internal bool Matches(BrideLin.DTO.ResourceUsageRecordDTO record)
                => Filter?.Invoke(record) ?? true;
        }
        private sealed class PeriodicOutputFactory
        {
            public System.DateTime ScenarioStartTime;
            public global::Csv.ConversionContext StringTranslator;
            public System.Func <BrideLin.DTO.PeriodicOutputStatisticRecordDTO, bool> Filter;
            /// <summary>
            /// periodName is translated and placed right after ScenarioStartTime. value and total
            /// pass through unchanged, followed by one unit string built from unitType with 0.
            /// </summary>
            internal BrideLin.DTO.PeriodicOutputStatisticRecordDTO CreatePeriodicOutputRecord(
                string periodName,
                System.DateTime periodStart,
                System.DateTime periodEnd,
                string objectName,
                string objectType,
                string dataSource,
                string category,
                string dataItem,
                double value,
                double total,
                Dorvetec.DorvetecEnums.UnitType unitType)
                => new BrideLin.DTO.PeriodicOutputStatisticRecordDTO(ScenarioStartTime, StringTranslator.A(periodName), periodStart, periodEnd, StringTranslator.A(objectName), StringTranslator.A(objectType), StringTranslator.A(dataSource), StringTranslator.A(category), StringTranslator.A(dataItem), value, total, StringTranslator.A(global::Csv.UnitConverter.A(unitType, 0)));
            internal bool Matches(BrideLin.DTO.PeriodicOutputStatisticRecordDTO record)
                => Filter?.Invoke(record) ?? true;
        }
        private sealed class PeriodicStateContext
        {
            public System.DateTime ScenarioStartTime;
            public global::Csv.ConversionContext StringTranslator;
            public System.Func <BrideLin.DTO.PeriodicStateStatisticRecordDTO, bool> Filter;
            /// <summary>
            /// average, minimum, maximum, finalValue and totalTime are forwarded in that order,
            /// then one unit string built from unitType.
            /// </summary>
            internal BrideLin.DTO.PeriodicStateStatisticRecordDTO CreatePeriodicStateRecord(
                string periodName,
                System.DateTime periodStart,
                System.DateTime periodEnd,
                string objectName,
                string objectType,
                string dataSource,
                string category,
                string dataItem,
                double average,
                double minimum,
                double maximum,
                double finalValue,
                double totalTime,
                Dorvetec.DorvetecEnums.UnitType unitType)
                => new BrideLin.DTO.PeriodicStateStatisticRecordDTO(ScenarioStartTime, StringTranslator.A(periodName), periodStart, periodEnd, StringTranslator.A(objectName), StringTranslator.A(objectType), StringTranslator.A(dataSource), StringTranslator.A(category), StringTranslator.A(dataItem), average, minimum, maximum, finalValue, totalTime, StringTranslator.A(global::Csv.UnitConverter.A(unitType, 0)));
            internal bool Matches(BrideLin.DTO.PeriodicStateStatisticRecordDTO record)
                => Filter?.Invoke(record) ?? true;
        }
        private sealed class PeriodicTallyFactory
        {
            public System.DateTime ScenarioStartTime;
            public global::Csv.ConversionContext StringTranslator;
            public System.Func <BrideLin.DTO.PeriodicTallyStatisticRecordDTO, bool> Filter;
            /// <summary>
            /// observationCount stays an int and comes before the average, minimum and maximum. The
            /// unit string is built as in the other periodic factories.
            /// </summary>
            internal BrideLin.DTO.PeriodicTallyStatisticRecordDTO CreatePeriodicTallyRecord(
                string periodName,
                System.DateTime periodStart,
                System.DateTime periodEnd,
                string objectName,
                string objectType,
                string dataSource,
                string category,
                string dataItem,
                int observationCount,
                double average,
                double minimum,
                double maximum,
                Dorvetec.DorvetecEnums.UnitType unitType)
                => new BrideLin.DTO.PeriodicTallyStatisticRecordDTO(ScenarioStartTime, StringTranslator.A(periodName), periodStart, periodEnd, StringTranslator.A(objectName), StringTranslator.A(objectType), StringTranslator.A(dataSource), StringTranslator.A(category), StringTranslator.A(dataItem), observationCount, average, minimum, maximum, StringTranslator.A(global::Csv.UnitConverter.A(unitType, 0)));
            internal bool Matches(BrideLin.DTO.PeriodicTallyStatisticRecordDTO record)
                => Filter?.Invoke(record) ?? true;
        }
        private sealed class ResourceStateFactory
        {
            public System.DateTime ScenarioStartTime;
            public global::Csv.ConversionContext StringTranslator;
            public System.Func <BrideLin.DTO.ResourceStateRecordDTO, bool> Filter;
            /// <summary>
            /// In this constructor startTime comes before ScenarioStartTime, unlike most factories
            /// here. stateColorText is passed only as translated text, with no Color derived from
            /// it.
            /// </summary>
            internal BrideLin.DTO.ResourceStateRecordDTO CreateResourceStateRecord(
                System.DateTime startTime,
                System.DateTime endTime,
                string resourceName,
                string resourceType,
                string stateName,
                string stateDescription,
                string stateColorText,
                int stateNumber)
                => new BrideLin.DTO.ResourceStateRecordDTO(startTime, ScenarioStartTime, endTime, StringTranslator.A(resourceName), StringTranslator.A(resourceType), StringTranslator.A(stateName), StringTranslator.A(stateDescription), StringTranslator.A(stateColorText));
            internal bool Matches(BrideLin.DTO.ResourceStateRecordDTO record)
                => Filter?.Invoke(record) ?? true;
        }
        private sealed class ResourceCapacityContext
        {
            public System.DateTime ScenarioStartTime;
            public global::Csv.ConversionContext StringTranslator;
            public System.Func <BrideLin.DTO.ResourceCapacityRecordDTO, bool> Filter;
            /// <summary>
            /// Uses the same time order as ResourceStateFactory: startTime, ScenarioStartTime,
            /// endTime. capacity, allocated and utilization pass through unchanged.
            /// </summary>
            internal BrideLin.DTO.ResourceCapacityRecordDTO CreateResourceCapacityRecord(
                System.DateTime startTime,
                System.DateTime endTime,
                string resourceName,
                string resourceType,
                double capacity,
                double allocated,
                double utilization)
                => new BrideLin.DTO.ResourceCapacityRecordDTO(startTime, ScenarioStartTime, endTime, StringTranslator.A(resourceName), StringTranslator.A(resourceType), capacity, allocated, utilization);
            internal bool Matches(BrideLin.DTO.ResourceCapacityRecordDTO record)
                => Filter?.Invoke(record) ?? true;
        }
        /// <summary>
        /// One object serves as both the enumerable and the enumerator of constraint records read
        /// from ReadStreamSource. States: -2 created as an enumerable, 0 ready to start, 1
        /// suspended after yielding, -1 running or finished. -3, -4 and -5 mean the writer, then
        /// the reader, then the inner enumerator are open.
        /// </summary>
        private sealed class PagedConstraintRecords
            : System.Collections.Generic.IEnumerable <BrideLin.DTO.ConstraintRecordDTO>,
              System.Collections.IEnumerable,
              System.Collections.Generic.IEnumerator <BrideLin.DTO.ConstraintRecordDTO>,
              System.Collections.IEnumerator,
              System.IDisposable
        {
            /// <summary>
            /// Drives MoveNext and Dispose. Its value alone tells Dispose which resources are open.
            /// </summary>
            private int state;
            private BrideLin.DTO.ConstraintRecordDTO current;
            /// <summary>
            /// The thread that created the object. Only that thread may reuse this instance as its
            /// own first enumerator.
            /// </summary>
            private int threadId;
            /// <summary>
            /// Working copy of WriteStreamSource. If it is null, no BinaryWriter is made and null
            /// goes to ReadConstraintRecords.
            /// </summary>
            private System.IO.Stream writeStream;
            /// <summary>
            /// The public ...Source fields and StartTime and Filter are what the creator sets.
            /// GetEnumerator copies them into the private fields of the enumerator it returns, so
            /// later changes affect only enumerators obtained afterwards.
            /// </summary>
            public System.IO.Stream WriteStreamSource;
            /// <summary>
            /// Working copy of ReadStreamSource. BinaryReader's constructor throws on a null or
            /// unreadable stream, so that shows up on the first MoveNext.
            /// </summary>
            private System.IO.Stream readStream;
            public System.IO.Stream ReadStreamSource;
            private System.DateTime startTime;
            public System.DateTime StartTime;
            private System.Func <BrideLin.DTO.ConstraintRecordDTO, bool> filter;
            public System.Func <BrideLin.DTO.ConstraintRecordDTO, bool> Filter;
            /// <summary>
            /// This enumerator owns the writer and reader. Both are built with the one-argument
            /// constructors, so disposing them at the end or in Dispose also closes the streams
            /// under them.
            /// </summary>
            private System.IO.BinaryWriter writer;
            private System.IO.BinaryReader reader;
            /// <summary>
            /// The inner enumerator over the sequence ReadConstraintRecords returns. Each record it
            /// yields is passed on unchanged.
            /// </summary>
            private System.Collections.Generic.IEnumerator <BrideLin.DTO.ConstraintRecordDTO> records;
            /// <summary>
            /// GetEnumerator reuses an object only when its state is -2, and creates any other
            /// enumerator with 0.
            /// </summary>
            [System.Diagnostics.DebuggerHidden]
            public PagedConstraintRecords(int initialState)
            {
                state = initialState;
                threadId = System.Environment.CurrentManagedThreadId;
            }
            /// <summary>
            /// Releases only what the current state says is open, innermost first. From -5 or 1 it
            /// closes the inner enumerator, reader and writer. From -4 it closes the reader and
            /// writer, and from -3 only the writer. The nested finally blocks close the outer
            /// resources even if an inner Dispose throws.
            /// </summary>
            [System.Diagnostics.DebuggerHidden]
            void System.IDisposable.Dispose()
            {
                int disposingState = state;
                if (disposingState == -5 || disposingState == -4 || disposingState == -3 || disposingState == 1)
                {
                    try
                    {
                        if (disposingState == -5 || disposingState == -4 || disposingState == 1)
                        {
                            try
                            {
                                if (disposingState == -5 || disposingState == 1)
                                {
                                    DisposeRecords();
                                }
                            }
                            finally
                            {
                                DisposeReader();
                            }
                        }
                    }
                    finally
                    {
                        DisposeWriter();
                    }
                }
                // Fields are cleared and state becomes -2 whatever state Dispose started in, so a
                // later MoveNext falls to the default case and returns false.
                writer = null;
                reader = null;
                records = null;
                state = -2;
            }
            bool System.Collections.IEnumerator.MoveNext()
            {
                bool completed = false;
                try
                {
                    switch (state)
                    {
                        // First call: opens the writer if a write stream was given, then the
                        // reader, then the inner enumerator. State advances after each step, so a
                        // failure leaves a state naming exactly what Dispose must close.
                        case 0:
                            state = -1;
                            new global::Csv.ConversionContext();
                            System.IO.BinaryWriter binaryWriter = null;
                            if (writeStream != null)
                            {
                                binaryWriter = new System.IO.BinaryWriter(writeStream);
                            }
                            writer = binaryWriter;
                            state = -3;
                            reader = new System.IO.BinaryReader(readStream);
                            state = -4;
                            // The reader, start time, filter and the possibly null writer all go
                            // to ReadConstraintRecords.
                            records = RecordStreams.ReadConstraintRecords(reader, startTime, filter, binaryWriter).GetEnumerator();
                            state = -5;
                            break;
                        // Resumed after a yielded record, so state returns to -5 while the inner
                        // enumerator runs.
                        case 1:
                            state = -5;
                            break;
                        // Finished, disposed and running states all yield nothing more.
                        default:
                            completed = true;
                            return false;
                    }
                    // State 1 marks the point where the next MoveNext resumes and tells Dispose
                    // that everything is still open.
                    if (records.MoveNext())
                    {
                        current = records.Current;
                        state = 1;
                        completed = true;
                        return true;
                    }
                    // When the inner sequence ends, resources close innermost first. DisposeWriter
                    // leaves state at -1, so later calls return false.
                    DisposeRecords();
                    records = null;
                    DisposeReader();
                    reader = null;
                    DisposeWriter();
                    writer = null;
                    completed = true;
                    return false;
                }
                finally
                {
                    // completed stays false only when an exception escapes. Dispose then releases
                    // whatever was opened so far before the exception propagates.
                    if (!completed)
                    {
                        ((System.IDisposable) this).Dispose();
                    }
                }
            }
            /// <summary>
            /// Each helper first steps state out to the enclosing level (-1, -3 or -4). If its
            /// Dispose call throws, the cleanup in Dispose then still matches what remains open and
            /// does not retry this resource.
            /// </summary>
            private void DisposeWriter()
            {
                state = -1;
                if (writer != null)
                {
                    writer.Dispose();
                }
            }
            private void DisposeReader()
            {
                state = -3;
                if (reader != null)
                {
                    reader.Dispose();
                }
            }
            private void DisposeRecords()
            {
                state = -4;
                if (records != null)
                {
                    records.Dispose();
                }
            }
            /// <summary>
            /// Holds the last record yielded by MoveNext.
            /// </summary>
            BrideLin.DTO.ConstraintRecordDTO System.Collections.Generic.IEnumerator
            <BrideLin.DTO.ConstraintRecordDTO>.Current
            {
                [System.Diagnostics.DebuggerHidden]
                get => current;
            }
            /// <summary>
            /// Restarting is not supported; get a new enumerator through GetEnumerator instead.
            /// </summary>
            [System.Diagnostics.DebuggerHidden]
            void System.Collections.IEnumerator.Reset()
                => throw new System.NotSupportedException();
            object System.Collections.IEnumerator.Current
            {
                [System.Diagnostics.DebuggerHidden]
                get => current;
            }
            /// <summary>
            /// The first call on the creating thread, while state is still -2, turns this object
            /// into the enumerator. Any other call, from another thread or after enumeration has
            /// begun, gets a new instance at state 0. Either way the parameters are copied in
            /// before it is returned.
            /// </summary>
            [System.Diagnostics.DebuggerHidden]
            System.Collections.Generic.IEnumerator <BrideLin.DTO.ConstraintRecordDTO> System.Collections
            .Generic.IEnumerable <BrideLin.DTO.ConstraintRecordDTO>.GetEnumerator()
            {
                PagedConstraintRecords enumerator;
                if (state == -2 && threadId == System.Environment.CurrentManagedThreadId)
                {
                    state = 0;
                    enumerator = this;
                }
                else
                {
                    enumerator = new PagedConstraintRecords(0);
                }
                enumerator.readStream = ReadStreamSource;
                enumerator.startTime = StartTime;
                enumerator.filter = Filter;
                enumerator.writeStream = WriteStreamSource;
                return enumerator;
            }
            /// <summary>
            /// Forwards to the generic version, so both interfaces follow the same reuse rule.
            /// </summary>
            [System.Diagnostics.DebuggerHidden]
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
                => ((System.Collections.Generic.IEnumerable <BrideLin.DTO.ConstraintRecordDTO>) this).GetEnumerator();
        }
        /// <summary>
        /// Uses the same enumerable-and-enumerator pattern over a BinaryReader and BinaryWriter
        /// handed in by the caller, which this class never disposes. States: -2 created, 0 ready,
        /// -1 running or finished, -3 inner enumerator open, 1 suspended after a yield.
        /// </summary>
        private sealed class ConstraintRecordStream
            : System.Collections.Generic.IEnumerable <BrideLin.DTO.ConstraintRecordDTO>,
              System.Collections.IEnumerable,
              System.Collections.Generic.IEnumerator <BrideLin.DTO.ConstraintRecordDTO>,
              System.Collections.IEnumerator,
              System.IDisposable
        {
            private int state;
            private BrideLin.DTO.ConstraintRecordDTO current;
            private int threadId;
            private System.DateTime startTime;
            public System.DateTime StartTime;
            private System.Func <BrideLin.DTO.ConstraintRecordDTO, bool> filter;
            public System.Func <BrideLin.DTO.ConstraintRecordDTO, bool> Filter;
            /// <summary>
            /// Working copies of ReaderSource and WriterSource, passed to BinaryLogIO.A as they
            /// are.
            /// </summary>
            private System.IO.BinaryReader reader;
            public System.IO.BinaryReader ReaderSource;
            private System.IO.BinaryWriter writer;
            public System.IO.BinaryWriter WriterSource;
            /// <summary>
            /// The only resource this class disposes.
            /// </summary>
            private System.Collections.Generic.IEnumerator <BrideLin.DTO.ConstraintRecordDTO> records;
            [System.Diagnostics.DebuggerHidden]
            public ConstraintRecordStream(int initialState)
            {
                state = initialState;
                threadId = System.Environment.CurrentManagedThreadId;
            }
            /// <summary>
            /// Disposes the inner enumerator only while it is open, in state -3 or 1. The reader
            /// and writer stay open for their owner.
            /// </summary>
            [System.Diagnostics.DebuggerHidden]
            void System.IDisposable.Dispose()
            {
                int disposingState = state;
                if (disposingState == -3 || disposingState == 1)
                {
                    DisposeRecords();
                }
                records = null;
                state = -2;
            }
            bool System.Collections.IEnumerator.MoveNext()
            {
                bool completed = false;
                try
                {
                    switch (state)
                    {
                        // A new ConstraintFactory with its own ConversionContext captures this
                        // enumeration's start time and filter. Its CreateConstraintRecord and
                        // Matches become the RecordFactory and RecordWriter delegates passed to
                        // BinaryLogIO.A, along with the reader, a null Action<DateTime>, the
                        // cached selector and the writer.
                        case 0:
                            state = -1;
                            ConstraintFactory factory = new ConstraintFactory();
                            factory.ScenarioStartTime = startTime;
                            factory.Filter = filter;
                            factory.StringTranslator = new global::Csv.ConversionContext();
                            // Reuses the cached ConstraintSelector. It is built only when the slot
                            // is still null, from the ConstraintRecordDTO overload of
                            // AppendExpressionValues on EnumeratorCache.Instance.
                            global::Resources.BinaryLogIO.RecordBuffer<BrideLin.DTO.ConstraintRecordDTO> selector = EnumeratorCache.ConstraintSelector;
                            if (selector == null)
                            {
                                selector = new global::Resources.BinaryLogIO.RecordBuffer<BrideLin.DTO.ConstraintRecordDTO>(EnumeratorCache.Instance.AppendExpressionValues);
                                EnumeratorCache.ConstraintSelector = selector;
                            }
                            System.Collections.Generic.IEnumerable <BrideLin.DTO.ConstraintRecordDTO> source = global::Resources.BinaryLogIO.A<BrideLin.DTO.ConstraintRecordDTO>(
                                reader,
                                (System.Action<System.DateTime>) null,
                                new global::Resources.BinaryLogIO.RecordFactory<BrideLin.DTO.ConstraintRecordDTO>(factory.CreateConstraintRecord),
                                selector,
                                new global::Resources.BinaryLogIO.RecordWriter<BrideLin.DTO.ConstraintRecordDTO>(factory.Matches),
                                writer);
                            // Taking the enumerator is the last setup step, and only then does
                            // state become -3, so Dispose never touches a null records.
                            records = source.GetEnumerator();
                            state = -3;
                            break;
                        // Resumed after a yield, so state returns to -3 while the inner enumerator
                        // runs.
                        case 1:
                            state = -3;
                            break;
                        default:
                            completed = true;
                            return false;
                    }
                    // Each record from the inner sequence is yielded unchanged, and state 1 marks
                    // where to resume.
                    if (records.MoveNext())
                    {
                        current = records.Current;
                        state = 1;
                        completed = true;
                        return true;
                    }
                    // At the end only the inner enumerator is closed. DisposeRecords leaves state
                    // at -1, so further MoveNext calls return false.
                    DisposeRecords();
                    records = null;
                    completed = true;
                    return false;
                }
                finally
                {
                    // Reached with completed false only when an exception escapes. Dispose then
                    // closes the inner enumerator if it is open.
                    if (!completed)
                    {
                        ((System.IDisposable) this).Dispose();
                    }
                }
            }
            /// <summary>
            /// Sets state to -1 before disposing. If the inner Dispose throws, the Dispose call
            /// from MoveNext's finally block then sees -1 and does not dispose again.
            /// </summary>
            private void DisposeRecords()
            {
                state = -1;
                if (records != null)
                {
                    records.Dispose();
                }
            }
            BrideLin.DTO.ConstraintRecordDTO System.Collections.Generic.IEnumerator
            <BrideLin.DTO.ConstraintRecordDTO>.Current
            {
                [System.Diagnostics.DebuggerHidden]
                get => current;
            }
            /// <summary>
            /// Restarting is not supported; call GetEnumerator for a new pass.
            /// </summary>
            [System.Diagnostics.DebuggerHidden]
            void System.Collections.IEnumerator.Reset()
                => throw new System.NotSupportedException();
            object System.Collections.IEnumerator.Current
            {
                [System.Diagnostics.DebuggerHidden]
                get => current;
            }
            /// <summary>
            /// Same reuse rule as PagedConstraintRecords: the creating thread reuses this object
            /// while state is -2, and every other call gets a new instance at 0. ReaderSource,
            /// StartTime, Filter and WriterSource are copied into the enumerator returned.
            /// </summary>
            [System.Diagnostics.DebuggerHidden]
            System.Collections.Generic.IEnumerator <BrideLin.DTO.ConstraintRecordDTO> System.Collections
            .Generic.IEnumerable <BrideLin.DTO.ConstraintRecordDTO>.GetEnumerator()
            {
                ConstraintRecordStream enumerator;
                if (state == -2 && threadId == System.Environment.CurrentManagedThreadId)
                {
                    state = 0;
                    enumerator = this;
                }
                else
                {
                    enumerator = new ConstraintRecordStream(0);
                }
                enumerator.reader = ReaderSource;
                enumerator.startTime = StartTime;
                enumerator.filter = Filter;
                enumerator.writer = WriterSource;
                return enumerator;
            }
            /// <summary>
            /// Forwards to the generic version, so both interfaces share its reuse rule.
            /// </summary>
            [System.Diagnostics.DebuggerHidden]
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
                => ((System.Collections.Generic.IEnumerable <BrideLin.DTO.ConstraintRecordDTO>) this).GetEnumerator();
        }
    }
}
