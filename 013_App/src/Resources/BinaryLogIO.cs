using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Dorvetec.DorvetecEnums;
using GalteZa;

namespace Resources
{
    /// <summary>
    /// Reads back the binary logs that the logs' own WriteBinary/Save methods write:
    /// <list type="bullet">
    /// <item>the log: a 257 marker, the run's start time (DateTime.ToBinary; the resource
    /// information log has none), the count of expression names as Int16, the names, the record
    /// count, then the records;</item>
    /// <item>each record: a 257 marker, its fixed fields in the order its writer gives them, then
    /// its expression values: a marker, the entry count as Int16, and per entry the expression's
    /// index as Int16 with its data format byte and value, or 0xFF when it has no value.</item>
    /// </list>
    /// The callers turn the fixed fields into their record type and apply each expression value.
    /// A record the filter refuses is skipped; a record it takes is also copied, byte for byte, to
    /// the writer when one is given (this needs a seekable stream). Records are read lazily as the
    /// result is enumerated.
    /// </summary>
    internal static class BinaryLogIO
    {
        /// <summary>Applies one stored expression value (by expression name) to a record.</summary>
        public delegate void RecordBuffer<T>(T record, string expressionName, ExpressionDataFormat dataFormat, double numericValue, long integerValue, string textValue);

        /// <summary>Whether a record read is kept (and copied to the writer).</summary>
        public delegate bool RecordWriter<T>(T record);

        public delegate T PeriodicRecordReadHandler<T>(string timePeriod, DateTime startTime, DateTime endTime, string objectType, string objectName, string dataSource, string category, string dataItem, double startValue, double endValue, UnitType units);

        public delegate T TallyRecordSource<T>(string timePeriod, DateTime startTime, DateTime endTime, string objectType, string objectName, string dataSource, string category, string dataItem, int observations, double average, double minimum, double maximum, UnitType units);

        public delegate T FilteredRecordSource<T>(string timePeriod, DateTime startTime, DateTime endTime, string objectType, string objectName, string dataSource, string category, string dataItem, double startValue, double endValue, double average, double minimum, double maximum, UnitType units);

        public delegate T ResourceRecordSource<T>(DateTime startTime, DateTime endTime, string resourceId, string resourceName, double capacityScheduled, double capacityAllocated, double capacityUtilized);

        public delegate T RecordFactory<T>(string constrainedEntityId, string constrainedEntityName, int taskId, string facilityLocationName, string stationName, string constraintType, string constraintItemId, string constraintItemName, string constraintDescription, DateTime startTime, DateTime endTime, bool showEntityInGantt, Color constrainedEntityColor);

        public delegate T TaskRecordSource<T>(DateTime startTime, DateTime endTime, int taskId, string entityId, string entityName, string facilityLocationId, string facilityLocationName, string stationName, string taskSequenceName, string taskName, bool showEntityInGantt);

        /// <summary>Adds one stored state change of a task to its record.</summary>
        public delegate void TaskRecordLookup<T>(T record, DateTime startTime, DateTime endTime, string stateName);

        public delegate T TaskStateSource<T>(DateTime startTime, DateTime endTime, int taskId, string stateName, string entityId, string entityName);

        public delegate T TransporterUsageSource<T>(string transporterId, string transporterName, string riderId, string riderName, int taskId, string fromNodeName, string toNodeName, DateTime startTime, DateTime startRideTime, DateTime endRideTime, DateTime endTime, bool resourceLogic, bool showRiderInGantt, Color transporterColor, Color riderColor);

        public delegate T ResourceUsageSource<T>(string resourceId, string resourceName, string displayCategory, string ownerId, string ownerName, int taskId, bool showInGantt, bool showOwnerInGantt, DateTime startTime, DateTime endTime, Color ownerColor, Color ownerBorderColor, string ownerItemText, double averageUnitsOwned, double maximumUnitsOwned, double minimumUnitsOwned, Color resourceColor, int currentUnitsOwned, double timeWeightedCumulativeUnits, DateTime lastUpdateTime, string resourceListName, string nodeListName, string routingGroupName, string seizeLocationName, bool includeInPlanResourceConstraints);

        /// <summary>Makes the list a record's table rows are collected in.</summary>
        public delegate TRows TableRowsFactory<T, TRows>(T record);

        /// <summary>Adds one stored table row (table name and row number) to the record's list.</summary>
        public delegate void TableRowAdder<T, TRows>(T record, TRows rows, string tableName, int row);

        /// <summary>Hands the record its collected rows.</summary>
        public delegate void TableRowsSetter<T, TRows>(T record, TRows rows);

        private const byte NoValue = 0xFF;

        #region Tally and state observations

        public static IEnumerable<T> DeserializeBinaryReader<T>(BinaryReader reader, Action<DateTime> onStartTime, Func<DateTime, string, string, string, string, string, double, UnitType, T> createRecord, RecordBuffer<T> onExpressionValue, RecordWriter<T> filter, BinaryWriter copyTo)
        {
            return A(reader, onStartTime, createRecord, onExpressionValue, filter, copyTo);
        }

        public static IEnumerable<T> A<T>(BinaryReader reader, Action<DateTime> onStartTime, Func<DateTime, string, string, string, string, string, double, UnitType, T> createRecord, RecordBuffer<T> onExpressionValue, RecordWriter<T> filter, BinaryWriter copyTo)
        {
            return ReadLog(reader, onStartTime, r => createRecord(ReadTime(r), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadDouble(), (UnitType)r.ReadInt32()), null, onExpressionValue, filter, copyTo);
        }

        public static IEnumerable<T> ReadRecords<T>(BinaryReader reader, Action<DateTime> onStartTime, Func<DateTime, DateTime, string, string, string, string, string, double, double, double, UnitType, string, string, T> createRecord, RecordBuffer<T> onExpressionValue, RecordWriter<T> filter, BinaryWriter copyTo)
        {
            return A(reader, onStartTime, createRecord, onExpressionValue, filter, copyTo);
        }

        public static IEnumerable<T> A<T>(BinaryReader reader, Action<DateTime> onStartTime, Func<DateTime, DateTime, string, string, string, string, string, double, double, double, UnitType, string, string, T> createRecord, RecordBuffer<T> onExpressionValue, RecordWriter<T> filter, BinaryWriter copyTo)
        {
            return ReadLog(reader, onStartTime, r => createRecord(ReadTime(r), ReadTime(r), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadDouble(), r.ReadDouble(), r.ReadDouble(), (UnitType)r.ReadInt32(), ReadOptionalString(r), ReadOptionalString(r)), null, onExpressionValue, filter, copyTo);
        }

        #endregion

        #region Periodic statistics

        public static IEnumerable<T> A<T>(BinaryReader reader, Action<DateTime> onStartTime, PeriodicRecordReadHandler<T> createRecord, RecordBuffer<T> onExpressionValue, RecordWriter<T> filter, BinaryWriter copyTo)
        {
            return ReadLog(reader, onStartTime, r => createRecord(r.ReadString(), ReadTime(r), ReadTime(r), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadDouble(), r.ReadDouble(), (UnitType)r.ReadInt32()), null, onExpressionValue, filter, copyTo);
        }

        public static IEnumerable<T> A<T>(BinaryReader reader, Action<DateTime> onStartTime, TallyRecordSource<T> createRecord, RecordBuffer<T> onExpressionValue, RecordWriter<T> filter, BinaryWriter copyTo)
        {
            return ReadLog(reader, onStartTime, r => createRecord(r.ReadString(), ReadTime(r), ReadTime(r), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadInt32(), r.ReadDouble(), r.ReadDouble(), r.ReadDouble(), (UnitType)r.ReadInt32()), null, onExpressionValue, filter, copyTo);
        }

        public static IEnumerable<T> A<T>(BinaryReader reader, Action<DateTime> onStartTime, FilteredRecordSource<T> createRecord, RecordBuffer<T> onExpressionValue, RecordWriter<T> filter, BinaryWriter copyTo)
        {
            return ReadLog(reader, onStartTime, r => createRecord(r.ReadString(), ReadTime(r), ReadTime(r), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadDouble(), r.ReadDouble(), r.ReadDouble(), r.ReadDouble(), r.ReadDouble(), (UnitType)r.ReadInt32()), null, onExpressionValue, filter, copyTo);
        }

        #endregion

        #region Tasks, task states, constraints

        public static IEnumerable<T> ReadRecords<T>(BinaryReader reader, Action<DateTime> onStartTime, TaskRecordSource<T> createRecord, TaskRecordLookup<T> onStateChange, RecordBuffer<T> onExpressionValue, RecordWriter<T> filter, BinaryWriter copyTo)
        {
            return A(reader, onStartTime, createRecord, onStateChange, onExpressionValue, filter, copyTo);
        }

        /// <summary>
        /// Task records carry their state changes after the fixed fields: a marker, the count, and
        /// per change a marker, its start and end, and the state's name.
        /// </summary>
        public static IEnumerable<T> A<T>(BinaryReader reader, Action<DateTime> onStartTime, TaskRecordSource<T> createRecord, TaskRecordLookup<T> onStateChange, RecordBuffer<T> onExpressionValue, RecordWriter<T> filter, BinaryWriter copyTo)
        {
            return ReadLog(reader, onStartTime,
                r => createRecord(ReadTime(r), ReadTime(r), r.ReadInt32(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadBoolean()),
                (r, record) =>
                {
                    r.ReadInt32();
                    int count = r.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        r.ReadInt32();
                        DateTime start = ReadTime(r);
                        DateTime end = ReadTime(r);
                        string stateName = r.ReadString();
                        onStateChange?.Invoke(record, start, end, stateName);
                    }
                },
                onExpressionValue, filter, copyTo);
        }

        public static IEnumerable<T> A<T>(BinaryReader reader, Action<DateTime> onStartTime, TaskStateSource<T> createRecord, RecordBuffer<T> onExpressionValue, RecordWriter<T> filter, BinaryWriter copyTo)
        {
            return ReadLog(reader, onStartTime, r => createRecord(ReadTime(r), ReadTime(r), r.ReadInt32(), r.ReadString(), r.ReadString(), r.ReadString()), null, onExpressionValue, filter, copyTo);
        }

        /// <summary>
        /// Constraint records are stored as start, end, entity id and name, task id, location,
        /// station, constraint type, item id and name, description, the entity's colour (ARGB) and
        /// whether the entity shows in the Gantt.
        /// </summary>
        public static IEnumerable<T> A<T>(BinaryReader reader, Action<DateTime> onStartTime, RecordFactory<T> createRecord, RecordBuffer<T> onExpressionValue, RecordWriter<T> filter, BinaryWriter copyTo)
        {
            return ReadLog(reader, onStartTime, r =>
            {
                DateTime start = ReadTime(r);
                DateTime end = ReadTime(r);
                string entityId = r.ReadString();
                string entityName = r.ReadString();
                int taskId = r.ReadInt32();
                string facilityLocationName = r.ReadString();
                string stationName = r.ReadString();
                string constraintType = r.ReadString();
                string itemId = r.ReadString();
                string itemName = r.ReadString();
                string description = r.ReadString();
                Color color = Color.FromArgb(r.ReadInt32());
                bool showEntityInGantt = r.ReadBoolean();
                return createRecord(entityId, entityName, taskId, facilityLocationName, stationName, constraintType, itemId, itemName, description, start, end, showEntityInGantt, color);
            }, null, onExpressionValue, filter, copyTo);
        }

        #endregion

        #region Materials, inventory, resources

        public static IEnumerable<T> ReadRecords<T>(BinaryReader reader, Action<DateTime> onStartTime, Func<DateTime, string, string, string, string, string, string, int, string, string, string, double, double, double, T> createRecord, RecordBuffer<T> onExpressionValue, RecordWriter<T> filter, BinaryWriter copyTo)
        {
            return ReadLog(reader, onStartTime, r => createRecord(ReadTime(r), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadInt32(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadDouble(), r.ReadDouble(), r.ReadDouble()), null, onExpressionValue, filter, copyTo);
        }

        /// <summary>Inventory records: the five optional values are each a presence flag, then the value when present.</summary>
        public static IEnumerable<T> ReadRecords<T>(BinaryReader reader, Action<DateTime> onStartTime, Func<DateTime, string, string, string, double, double, double, double, double, double?, double?, double?, double?, double?, double, T> createRecord, RecordBuffer<T> onExpressionValue, RecordWriter<T> filter, BinaryWriter copyTo)
        {
            return ReadLog(reader, onStartTime, r => createRecord(ReadTime(r), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadDouble(), r.ReadDouble(), r.ReadDouble(), r.ReadDouble(), r.ReadDouble(), ReadOptionalDouble(r), ReadOptionalDouble(r), ReadOptionalDouble(r), ReadOptionalDouble(r), ReadOptionalDouble(r), r.ReadDouble()), null, onExpressionValue, filter, copyTo);
        }

        public static IEnumerable<T> ReadRecords<T>(BinaryReader reader, Action<DateTime> onStartTime, ResourceRecordSource<T> createRecord, RecordBuffer<T> onExpressionValue, RecordWriter<T> filter, BinaryWriter copyTo)
        {
            return A(reader, onStartTime, createRecord, onExpressionValue, filter, copyTo);
        }

        public static IEnumerable<T> A<T>(BinaryReader reader, Action<DateTime> onStartTime, ResourceRecordSource<T> createRecord, RecordBuffer<T> onExpressionValue, RecordWriter<T> filter, BinaryWriter copyTo)
        {
            return ReadLog(reader, onStartTime, r => createRecord(ReadTime(r), ReadTime(r), r.ReadString(), r.ReadString(), r.ReadDouble(), r.ReadDouble(), r.ReadDouble()), null, onExpressionValue, filter, copyTo);
        }

        /// <summary>
        /// Resource state records: start, end, resource id, name and category, state and automatic
        /// state names, then the state value.
        /// </summary>
        public static IEnumerable<T> A<T>(BinaryReader reader, Action<DateTime> onStartTime, Func<DateTime, DateTime, string, string, string, string, string, int, T> createRecord, RecordBuffer<T> onExpressionValue, RecordWriter<T> filter, BinaryWriter copyTo)
        {
            return ReadLog(reader, onStartTime, r => createRecord(ReadTime(r), ReadTime(r), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadString(), r.ReadInt32()), null, onExpressionValue, filter, copyTo);
        }

        /// <summary>The resource information log: its header has no start time; each record holds the resource's id, name and display category.</summary>
        public static IEnumerable<T> A<T>(BinaryReader reader, Func<string, string, string, T> createRecord, RecordBuffer<T> onExpressionValue, RecordWriter<T> filter, BinaryWriter copyTo)
        {
            return ReadRecordsAfterHeader(reader, false, null, r => createRecord(r.ReadString(), r.ReadString(), r.ReadString()), null, onExpressionValue, filter, copyTo);
        }

        #endregion

        #region Resource usage and transporter rides, with their table rows

        public static IEnumerable<T> Read<T, TRows>(BinaryReader reader, Action<DateTime> onStartTime, ResourceUsageSource<T> createRecord, Action<T, DateTime, DateTime, string, string, int> onStateChange, TableRowsFactory<T, TRows> createRows, TableRowAdder<T, TRows> addRow, TableRowsSetter<T, TRows> setRows, RecordBuffer<T> onExpressionValue, RecordWriter<T> filter, BinaryWriter copyTo)
        {
            return A(reader, onStartTime, createRecord, onStateChange, createRows, addRow, setRows, onExpressionValue, filter, copyTo);
        }

        public static IEnumerable<T> ReadRecords<T, TRows>(BinaryReader reader, Action<DateTime> onStartTime, ResourceUsageSource<T> createRecord, Action<T, DateTime, DateTime, string, string, int> onStateChange, TableRowsFactory<T, TRows> createRows, TableRowAdder<T, TRows> addRow, TableRowsSetter<T, TRows> setRows, RecordBuffer<T> onExpressionValue, RecordWriter<T> filter, BinaryWriter copyTo)
        {
            return A(reader, onStartTime, createRecord, onStateChange, createRows, addRow, setRows, onExpressionValue, filter, copyTo);
        }

        /// <summary>
        /// Resource usage records: their times, resource, owner and unit fields, the five optional
        /// names (a presence flag, then the name), the state intervals (a marker, the count, and per
        /// interval a marker, start, end, state, automatic state and state value), then the table
        /// rows (a marker, the count, and per row the table name and row number).
        /// </summary>
        public static IEnumerable<T> A<T, TRows>(BinaryReader reader, Action<DateTime> onStartTime, ResourceUsageSource<T> createRecord, Action<T, DateTime, DateTime, string, string, int> onStateChange, TableRowsFactory<T, TRows> createRows, TableRowAdder<T, TRows> addRow, TableRowsSetter<T, TRows> setRows, RecordBuffer<T> onExpressionValue, RecordWriter<T> filter, BinaryWriter copyTo)
        {
            return ReadLog(reader, onStartTime, r =>
            {
                DateTime start = ReadTime(r);
                DateTime end = ReadTime(r);
                DateTime lastUpdate = ReadTime(r);
                string resourceId = r.ReadString();
                string resourceName = r.ReadString();
                string displayCategory = r.ReadString();
                Color resourceColor = Color.FromArgb(r.ReadInt32());
                int taskId = r.ReadInt32();
                string ownerId = r.ReadString();
                string ownerName = r.ReadString();
                Color ownerColor = Color.FromArgb(r.ReadInt32());
                Color ownerBorderColor = Color.FromArgb(r.ReadInt32());
                int currentUnitsOwned = r.ReadInt32();
                double averageUnitsOwned = r.ReadDouble();
                double minimumUnitsOwned = r.ReadDouble();
                double maximumUnitsOwned = r.ReadDouble();
                double timeWeightedCumulativeUnits = r.ReadDouble();
                bool showInGantt = r.ReadBoolean();
                bool showOwnerInGantt = r.ReadBoolean();
                bool includeInPlanResourceConstraints = r.ReadBoolean();
                string resourceListName = ReadOptionalString(r);
                string nodeListName = ReadOptionalString(r);
                string routingGroupName = ReadOptionalString(r);
                string seizeLocationName = ReadOptionalString(r);
                string ownerItemText = ReadOptionalString(r);
                return createRecord(resourceId, resourceName, displayCategory, ownerId, ownerName, taskId, showInGantt, showOwnerInGantt, start, end, ownerColor, ownerBorderColor, ownerItemText, averageUnitsOwned, maximumUnitsOwned, minimumUnitsOwned, resourceColor, currentUnitsOwned, timeWeightedCumulativeUnits, lastUpdate, resourceListName, nodeListName, routingGroupName, seizeLocationName, includeInPlanResourceConstraints);
            },
            (r, record) =>
            {
                r.ReadInt32();
                int count = r.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    r.ReadInt32();
                    DateTime start = ReadTime(r);
                    DateTime end = ReadTime(r);
                    string state = r.ReadString();
                    string autoState = r.ReadString();
                    int stateValue = r.ReadInt32();
                    onStateChange?.Invoke(record, start, end, state, autoState, stateValue);
                }
                ReadRows(r, record, createRows, addRow, setRows);
            },
            onExpressionValue, filter, copyTo);
        }

        public static IEnumerable<T> ReadRecords<T, TRows>(BinaryReader reader, Action<DateTime> onStartTime, TransporterUsageSource<T> createRecord, TableRowsFactory<T, TRows> createRows, TableRowAdder<T, TRows> addRow, TableRowsSetter<T, TRows> setRows, RecordBuffer<T> onExpressionValue, RecordWriter<T> filter, BinaryWriter copyTo)
        {
            return A(reader, onStartTime, createRecord, createRows, addRow, setRows, onExpressionValue, filter, copyTo);
        }

        /// <summary>
        /// Transporter ride records: the four times, transporter and rider with their colours, task,
        /// resource logic, from and to nodes and the Gantt flag, then the table rows.
        /// </summary>
        public static IEnumerable<T> A<T, TRows>(BinaryReader reader, Action<DateTime> onStartTime, TransporterUsageSource<T> createRecord, TableRowsFactory<T, TRows> createRows, TableRowAdder<T, TRows> addRow, TableRowsSetter<T, TRows> setRows, RecordBuffer<T> onExpressionValue, RecordWriter<T> filter, BinaryWriter copyTo)
        {
            return ReadLog(reader, onStartTime, r =>
            {
                DateTime start = ReadTime(r);
                DateTime startRide = ReadTime(r);
                DateTime endRide = ReadTime(r);
                DateTime end = ReadTime(r);
                string transporterId = r.ReadString();
                string transporterName = r.ReadString();
                Color transporterColor = Color.FromArgb(r.ReadInt32());
                string riderId = r.ReadString();
                string riderName = r.ReadString();
                Color riderColor = Color.FromArgb(r.ReadInt32());
                int taskId = r.ReadInt32();
                bool resourceLogic = r.ReadBoolean();
                string fromNodeName = r.ReadString();
                string toNodeName = r.ReadString();
                bool showRiderInGantt = r.ReadBoolean();
                return createRecord(transporterId, transporterName, riderId, riderName, taskId, fromNodeName, toNodeName, start, startRide, endRide, end, resourceLogic, showRiderInGantt, transporterColor, riderColor);
            },
            (r, record) => ReadRows(r, record, createRows, addRow, setRows),
            onExpressionValue, filter, copyTo);
        }

        /// <summary>A marker, the row count, then per row its table name and row number.</summary>
        private static void ReadRows<T, TRows>(BinaryReader reader, T record, TableRowsFactory<T, TRows> createRows, TableRowAdder<T, TRows> addRow, TableRowsSetter<T, TRows> setRows)
        {
            reader.ReadInt32();
            int count = reader.ReadInt32();
            TRows rows = createRows != null ? createRows(record) : default(TRows);
            for (int i = 0; i < count; i++)
            {
                string tableName = reader.ReadString();
                int row = reader.ReadInt32();
                addRow?.Invoke(record, rows, tableName, row);
            }
            setRows?.Invoke(record, rows);
        }

        #endregion

        #region Reading

        private static IEnumerable<T> ReadLog<T>(BinaryReader reader, Action<DateTime> onStartTime, Func<BinaryReader, T> readFields, Action<BinaryReader, T> readDetails, RecordBuffer<T> onExpressionValue, RecordWriter<T> filter, BinaryWriter copyTo)
        {
            return ReadRecordsAfterHeader(reader, true, onStartTime, readFields, readDetails, onExpressionValue, filter, copyTo);
        }

        private static IEnumerable<T> ReadRecordsAfterHeader<T>(BinaryReader reader, bool hasStartTime, Action<DateTime> onStartTime, Func<BinaryReader, T> readFields, Action<BinaryReader, T> readDetails, RecordBuffer<T> onExpressionValue, RecordWriter<T> filter, BinaryWriter copyTo)
        {
            reader.ReadInt32();
            if (hasStartTime)
            {
                DateTime startTime = ReadTime(reader);
                onStartTime?.Invoke(startTime);
            }
            int nameCount = reader.ReadInt16();
            string[] expressionNames = new string[nameCount];
            for (int i = 0; i < nameCount; i++)
            {
                expressionNames[i] = reader.ReadString();
            }
            int recordCount = reader.ReadInt32();
            for (int i = 0; i < recordCount; i++)
            {
                long recordStart = copyTo != null ? reader.BaseStream.Position : 0;
                reader.ReadInt32();
                T record = readFields(reader);
                readDetails?.Invoke(reader, record);
                ReadExpressionValues(reader, record, expressionNames, onExpressionValue);
                if (filter != null && !filter(record))
                {
                    continue;
                }
                if (copyTo != null)
                {
                    CopyRecord(reader, recordStart, copyTo);
                }
                yield return record;
            }
        }

        private static void ReadExpressionValues<T>(BinaryReader reader, T record, string[] expressionNames, RecordBuffer<T> onExpressionValue)
        {
            reader.ReadInt32();
            int count = reader.ReadInt16();
            for (int i = 0; i < count; i++)
            {
                int index = reader.ReadInt16();
                byte format = reader.ReadByte();
                if (format == NoValue)
                {
                    continue;
                }
                double numericValue = 0.0;
                long integerValue = 0;
                string textValue = null;
                switch ((ExpressionDataFormat)format)
                {
                    case ExpressionDataFormat.Real:
                        numericValue = reader.ReadDouble();
                        break;
                    case ExpressionDataFormat.Integer:
                    case ExpressionDataFormat.Color:
                        integerValue = reader.ReadInt32();
                        break;
                    case ExpressionDataFormat.Boolean:
                        integerValue = reader.ReadBoolean() ? 1 : 0;
                        break;
                    case ExpressionDataFormat.DateTime:
                    case ExpressionDataFormat.TimeSpan:
                        integerValue = reader.ReadInt64();
                        break;
                    case ExpressionDataFormat.String:
                        textValue = reader.ReadString();
                        break;
                    default:
                        throw new InvalidDataException("Unknown expression data format " + format + " in the log.");
                }
                onExpressionValue?.Invoke(record, expressionNames[index], (ExpressionDataFormat)format, numericValue, integerValue, textValue);
            }
        }

        /// <summary>Writes the bytes the record was read from to the writer.</summary>
        private static void CopyRecord(BinaryReader reader, long recordStart, BinaryWriter copyTo)
        {
            Stream stream = reader.BaseStream;
            long recordEnd = stream.Position;
            stream.Position = recordStart;
            copyTo.Write(reader.ReadBytes(checked((int)(recordEnd - recordStart))));
        }

        private static DateTime ReadTime(BinaryReader reader)
        {
            return DateTime.FromBinary(reader.ReadInt64());
        }

        private static string ReadOptionalString(BinaryReader reader)
        {
            return reader.ReadBoolean() ? reader.ReadString() : null;
        }

        private static double? ReadOptionalDouble(BinaryReader reader)
        {
            return reader.ReadBoolean() ? reader.ReadDouble() : (double?)null;
        }

        #endregion
    }
}
