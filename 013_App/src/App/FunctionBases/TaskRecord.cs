/*
 * Holds one task's run-log row: the names of its entity, facility location, station, task sequence
 * and task, a start/end time window, a timeline of named task states, and computed custom column
 * values. A record is built either from live runtime objects or from stored strings. RecordState
 * then adds state entries as the task moves between states, and UpdateEndTime closes both the
 * window and the last state. Throughout, DateTime.MaxValue as an end time marks a record or state
 * that is still open. SetTimeBase attaches the owning log, which the offset properties and the
 * by-name custom column lookups read. Records and their states are saved to XML and to a binary
 * stream, and the nested StateChangeList exposes the states as a bindable list that includes a
 * computed duration column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dorvetec;
using Dorvetec.Utils;
using Dorvetec.DorvetecEnums;
using System.Reflection;
using App.Bindings;
using App.Containers;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Expressions3;
using App.Facility;
using App.Model;
using App.Properties;
using App.ResourceLocations;
using App.Storage;
using Csv;
using Logs;
using Parsing;
using Helpers;

namespace App.FunctionBases
{
    /// <summary>
    /// Only the time window, the state list and the log link change after construction; the name
    /// fields are fixed in the constructors.
    /// </summary>
    class TaskRecord : GalteZa.ITaskRecord, GalteZa.IRuntimeLogRecord, IEntitySource, IExpressionEvaluator<TaskLogExpression>, ITimeWindow<TaskRecord>
    {
        private readonly int taskId;

        /// <summary>
        /// Each constructor passes these names through CsvEscaping.A once, while taskName is stored
        /// exactly as given.
        /// </summary>
        private readonly string entityId;
        private readonly string entityName;
        private readonly string facilityLocationId;
        private readonly string facilityLocationName;
        private readonly string stationName;
        private readonly string taskSequenceName;
        private readonly string taskName;

        /// <summary>
        /// Set once at construction; in the live constructor it depends on the entity's end-node
        /// value, and in the stored-values constructor it is copied from the argument.
        /// </summary>
        private readonly bool showEntityInGantt;

        /// <summary>
        /// Null until SetTimeBase is called; the offsets and the by-name custom column lookups
        /// depend on it.
        /// </summary>
        private TaskLog taskLog;

        /// <summary>
        /// States in the order recorded; the last entry stays open, with a MaxValue end, until
        /// RecordState or UpdateEndTime sets its end.
        /// </summary>
        internal readonly StateChangeList stateChanges;

        /// <summary>
        /// Custom column results for this record; GetExpressionValue and the by-name lookups read
        /// them, and WriteBinary writes them after the states.
        /// </summary>
        private readonly LogExpressionResultStore<TaskLogExpression, TaskLogExpressionCollection> customColumnValues = new LogExpressionResultStore<TaskLogExpression, TaskLogExpressionCollection>();

        /// <summary>
        /// The facility must be non-null because its names are read without a null check, while
        /// entity, currentStation and taskSequence may be null and then give null names. EndTime
        /// keeps its MaxValue default, so the record starts open.
        /// </summary>
        public TaskRecord(
            int taskId,
            TravelingEntity entity,
            ObjectRunSpace facility,
            Station2 currentStation,
            TaskSequenceRunSpace taskSequence,
            string taskName, 
            DateTime startTime,
            IUnitContext currentUnitConversions,
            ConversionContext timeAlgorithms
            )
        {
            this.taskId = taskId;

            entityId = CsvEscaping.A(entity?.HierarchicalName, timeAlgorithms);
            entityName = CsvEscaping.A(entity != null ? ((ElementRunSpace)entity).GetHierarchicalDisplayName() : null, timeAlgorithms);
            facilityLocationId = CsvEscaping.A(facility.HierarchicalName, timeAlgorithms);
            facilityLocationName = CsvEscaping.A(((ElementRunSpace)facility).GetHierarchicalDisplayName(), timeAlgorithms);
            stationName = CsvEscaping.A(currentStation?.DisplayName, timeAlgorithms);
            taskSequenceName = CsvEscaping.A(taskSequence?.DisplayName, timeAlgorithms);
            this.taskName = taskName;
            StartTime = startTime;

            // A null entity, a definition that is not a VolumetricEntityElement, or a null
            // end-node value all leave endNodeAmount null, and the lifted comparison null > 0 is
            // false. For example, a value of 3 gives true and a value of 0 gives false.
            object definition = entity?.Definition;
            var volumetricElement = definition as VolumetricEntityElement;
            var endNodeValue = volumetricElement?.GetEndNodeRef().F(new ExecutionContextAdapter(facility, entity), facility);
            double? endNodeAmount = endNodeValue.HasValue ? (double)endNodeValue.Value : (double?)null;
            showEntityInGantt = endNodeAmount > 0;

            // The state list starts empty, and the first RecordState call adds its first entry.
            this.stateChanges = new StateChangeList(currentUnitConversions);
        }

        /// <summary>
        /// Used by ReadXml and CloneWithStart. A null facilityLocationId becomes an empty string
        /// before escaping, unlike the other names, which may stay null.
        /// </summary>
        public TaskRecord(
            int taskId,
            string entityId,
            string entityName,
            string facilityLocationId,
            string facilityLocationName,
            string stationName,
            string taskSequenceName,
            string taskName,
            DateTime startTime,
            DateTime endTime,
            IUnitContext currentUnitConversions,
            bool showEntityInGantt,
            ConversionContext timeAlgorithms
            )
        {
            this.taskId = taskId;

            this.entityId = CsvEscaping.A(entityId, timeAlgorithms);
            this.entityName = CsvEscaping.A(entityName, timeAlgorithms);
            this.facilityLocationId = CsvEscaping.A(facilityLocationId ?? string.Empty, timeAlgorithms);
            this.facilityLocationName = CsvEscaping.A(facilityLocationName, timeAlgorithms);
            this.stationName = CsvEscaping.A(stationName, timeAlgorithms);
            this.taskSequenceName = CsvEscaping.A(taskSequenceName, timeAlgorithms);
            this.taskName = taskName;
            StartTime = startTime;
            this.EndTime = endTime;
            this.showEntityInGantt = showEntityInGantt;

            this.stateChanges = new StateChangeList(currentUnitConversions);
        }

        /// <summary>
        /// Starts a new open-ended record for the same task and names at startTime, with an empty
        /// state list and an empty custom column store; none of this record's states or values
        /// carry over.
        /// </summary>
        internal TaskRecord CloneWithStart(DateTime startTime, IUnitContext currentUnitConversions, ConversionContext timeAlgorithms)
        {
            return new TaskRecord(taskId, entityId, entityName, facilityLocationId, facilityLocationName,
                stationName, taskSequenceName, taskName, startTime, DateTime.MaxValue, currentUnitConversions, showEntityInGantt, timeAlgorithms);
        }

        /// <summary>
        /// Must be called before the offsets or the by-name custom column methods are used, because
        /// those methods dereference the log.
        /// </summary>
        internal void SetTimeBase(TaskLog log)
        {
            taskLog = log;
        }

        /// <summary>
        /// Closes the record at endTime and returns true, or returns false and changes nothing when
        /// endTime equals StartTime.
        /// </summary>
        internal bool UpdateEndTime(DateTime endTime)
        {
            if (StartTime == endTime)
                return false;

            EndTime = endTime;
            // A last state that starts exactly at the new end would have zero length, so it is
            // dropped, but only if another state remains. For example, Waiting at 10:00 and
            // Running at 10:30 with an end of 10:30 leaves Waiting alone, ended at 10:30.
            if (stateChanges.Count > 1 && stateChanges[stateChanges.Count - 1].StartTime == EndTime)
            {
                stateChanges.RemoveAt(stateChanges.Count - 1);
            }
            if (stateChanges.Count > 0)
            {
                // Whichever state is now last gets the record's end time, which closes the
                // timeline.
                stateChanges[stateChanges.Count - 1].SetEndTime(EndTime);
            }
            return true;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. The copy has its own start and end but shares the
        /// state list, the custom column store and the log reference with this record, so a state
        /// change made through either one is seen by both.
        /// </summary>
        public TaskRecord WithStartEndTime(DateTime startTime, DateTime endTime)
        {
            var copy = (TaskRecord)MemberwiseClone();
            copy.StartTime = startTime;
            copy.EndTime = endTime;
            return copy;
        }

        private const string TAG_ConstraintRecord = "ConstraintRecord";
        /// <summary>
        /// Times use the round-trip "o" format with invariant culture. An open EndTime is left out,
        /// and ReadXml turns its absence back into MaxValue. Custom column values are not written
        /// to XML.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(TAG_ConstraintRecord);
            XmlHelper.a(writer, "StartTime", StartTime.ToString("o", CultureInfo.InvariantCulture));
            if(EndTime!=DateTime.MaxValue)
                XmlHelper.a(writer, "EndTime", EndTime.ToString("o", CultureInfo.InvariantCulture));

            XmlHelper.A(writer, "TaskId", taskId, 0);
            XmlHelper.B(writer, "EntityId", entityId);
            XmlHelper.B(writer, "EntityName", entityName);
            XmlHelper.B(writer, "FacilityLocationId", facilityLocationId);
            XmlHelper.B(writer, "FacilityLocation", facilityLocationName);
            XmlHelper.B(writer, "Station", stationName);
            XmlHelper.B(writer, "TaskSequence", taskSequenceName);
            XmlHelper.B(writer, "Task", taskName);
            XmlHelper.A(writer, "ShowEntityInGantt", showEntityInGantt);

            if (stateChanges.Count > 0)
                stateChanges.WriteXml(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Returns null unless the reader is on a ConstraintRecord element and entityId,
        /// entityName, facilityLocationName, taskSequenceName, taskName and StartTime were all
        /// read; stationName and facilityLocationId may be missing. The values go through the
        /// stored-values constructor with a null ConversionContext.
        /// </summary>
        internal static TaskRecord ReadXml(XmlReader reader, IUnitContext currentUnitConversions, ConversionContext timeAlgorithms)
        {
            if (reader.Name == TAG_ConstraintRecord)
            {
                DateTime? startTime = null, endTime = null;
                int taskId = 0;
                string entityId = null, entityName = null, facilityLocationId = null,
                    facilityLocationName = null, stationName = null, taskSequenceName = null,
                    taskName = null;
                bool showEntityInGantt = false;
                // States are read into this separate list first because the constructor builds its
                // own empty list; they are copied into the new record once it exists.
                var states = new StateChangeList(currentUnitConversions);

                if (XmlHelper.A(reader, TAG_ConstraintRecord,
                    (rr) =>
                    {
                        XmlHelper.A(reader, "StartTime", (DateTime v) => startTime = v);
                        XmlHelper.A(reader, "EndTime", (DateTime v) => endTime = v);
                        XmlHelper.A(reader, "TaskId", (int v) => taskId = v);
                        XmlHelper.A(reader, "EntityId", (string v) => entityId = v);
                        XmlHelper.A(reader, "EntityName", (string v) => entityName = v);
                        XmlHelper.A(reader, "FacilityLocationId", (string v) => facilityLocationId = v);
                        XmlHelper.A(reader, "FacilityLocation", (string v) => facilityLocationName = v);
                        XmlHelper.A(reader, "Station", (string v) => stationName = v);
                        XmlHelper.A(reader, "TaskSequence", (string v) => taskSequenceName = v);
                        XmlHelper.A(reader, "Task", (string v) => taskName = v);
                        XmlHelper.A(reader, "ShowEntityInGantt", (bool v) => showEntityInGantt = v);
                    },
                    (rr) => states.ReadXml(rr))
                    )
                {
                    if (entityId != null && entityName != null
                        && facilityLocationName != null && taskSequenceName != null
                        && taskName != null && startTime != null)
                    {
                        var ret = new TaskRecord(
                            taskId, entityId, entityName,
                            facilityLocationId, facilityLocationName,
                            stationName, taskSequenceName, taskName, startTime.Value, endTime ?? DateTime.MaxValue, currentUnitConversions, showEntityInGantt, null);
                        // Copy over the captured states
                        foreach (TaskStateEntry state in states)
                            ret.stateChanges.Add(state);
                        return ret;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The order of the writes is the layout: the fixed int 257, start and end as
        /// DateTime.ToBinary longs, taskId, the six name strings, taskName, the Gantt flag, the
        /// state list, and finally the custom column values for the given expressions. An open
        /// record writes MaxValue's binary form as its end.
        /// </summary>
        internal void WriteBinary(BinaryWriter writer, TaskLogExpressionCollection expressions)
        {
            writer.Write(257);
            writer.Write(StartTime.ToBinary());
            writer.Write(EndTime.ToBinary());
            writer.Write(taskId);
            writer.Write(entityId ?? string.Empty);
            writer.Write(entityName ?? string.Empty);
            writer.Write(facilityLocationId ?? string.Empty);
            writer.Write(facilityLocationName ?? string.Empty);
            writer.Write(stationName ?? string.Empty);
            // Like the fields above, these two fall back to an empty string, as
            // BinaryWriter.Write(string) throws on null.
            writer.Write(taskSequenceName ?? string.Empty);
            writer.Write(taskName ?? string.Empty);
            writer.Write(showEntityInGantt);
            stateChanges.WriteBinary(writer);
            customColumnValues.WriteBinary(writer, expressions);
        }

        /// <summary>
        /// Closes the current last state at changeTime and appends an open entry named after
        /// newState. A changeTime equal to the last entry's start is handled as a special case.
        /// </summary>
        internal void RecordState(Dorvetec.Engine.TaskSequences.TaskState newState, DateTime changeTime)
        {
            var name = TaskStateNames.GetStateName(newState);
            if(stateChanges.Count > 0)
            {
                int lastIndex = stateChanges.Count - 1;
                if (stateChanges[lastIndex].StartTime == changeTime)
                {
                    // Same timestamp as the last entry: the new state replaces it instead of
                    // adding a zero-length entry. The replacement starts at changeTime, the same
                    // start as the entry it replaces.
                    stateChanges[lastIndex] = new TaskStateEntry(name, changeTime);
                    // If the replacement has the same name as the entry before it, the replacement
                    // is dropped, so that state continues in the earlier entry. For example,
                    // Waiting at 10:00 and Running at 11:00, followed by Waiting at 11:00,
                    // replaces Running and then removes it, leaving Waiting at 10:00 as the last
                    // entry.
                    if (stateChanges.Count > 1 && stateChanges[lastIndex - 1].StateName == name)
                    {
                        stateChanges.RemoveAt(lastIndex);
                    }
                    return;
                }
            }
            if (stateChanges.Count > 0)
            {
                // In the normal case, with a last entry Running from 10:00 and a changeTime of
                // 11:00, Running gets an end of 11:00 and a new open entry starts at 11:00.
                stateChanges[stateChanges.Count - 1].SetEndTime(changeTime);
            }
            stateChanges.Add(new TaskStateEntry(name, changeTime));
        }

        #region ITaskRecord Members

        [DisplayName("Task Id")]
        [System.Reflection.Obfuscation(Exclude = true)]
        public int TaskId => taskId;

        [DisplayName("Entity Id")]
        [System.Reflection.Obfuscation(Exclude = true)]
        public string EntityId => entityId;

        [DisplayName("Entity")]
        [System.Reflection.Obfuscation(Exclude = true)]
        public string EntityName => entityName;

        [Browsable(false)]
        [System.Reflection.Obfuscation(Exclude = true)]
        public bool ShowEntityInGantt => showEntityInGantt;

        [DisplayName("Facility Location Id")]
        [System.Reflection.Obfuscation(Exclude = true)]
        public string FacilityLocationId => facilityLocationId;

        [DisplayName("Facility Location")]
        [System.Reflection.Obfuscation(Exclude = true)]
        public string FacilityLocationName => facilityLocationName;

        /// <summary>
        /// A null station shows as "[None]" here, while the field itself is left unchanged.
        /// </summary>
        [DisplayName("Station")]
        [System.Reflection.Obfuscation(Exclude = true)]
        public string StationName => stationName ?? "[None]";

        [DisplayName("Task Sequence")]
        [System.Reflection.Obfuscation(Exclude = true)]
        public string TaskSequenceName => taskSequenceName;

        [DisplayName("Task")]
        [System.Reflection.Obfuscation(Exclude = true)]
        public string TaskName => taskName;

        [DisplayName("Start Time")]
        [System.Reflection.Obfuscation(Exclude = true)]
        public DateTime StartTime { get; private set; } = DateTime.MaxValue;

        /// <summary>
        /// Null for an open record, so displays show a blank instead of DateTime.MaxValue.
        /// </summary>
        [DisplayName("End Time")]
        [System.Reflection.Obfuscation(Exclude = true)]
        public DateTime? DisplayableEndTime => EndTime == DateTime.MaxValue ? (DateTime?)null : EndTime;

        [Browsable(false)]
        [System.Reflection.Obfuscation(Exclude = true)]
        public DateTime EndTime { get; private set; } = DateTime.MaxValue;

        /// <summary>
        /// A MaxValue end means the task is still running; this is the test every HasEnded caller
        /// in the record relies on.
        /// </summary>
        [Browsable(false)]
        public bool HasEnded => EndTime != DateTime.MaxValue;

        [ColumnOptions(Visible = false)]
        [System.Reflection.Obfuscation(Exclude = true)]
        public double StartTimeOffset => (taskLog == null || taskLog.GetLastChangeTime() == DateTime.MinValue)
            ? 0
            : ((StartTime - taskLog.GetLastChangeTime()).TotalHours);

        [ColumnOptions(Visible = false)]
        [System.Reflection.Obfuscation(Exclude = true)]
        public double EndTimeOffset => (taskLog == null || taskLog.GetLastChangeTime() == DateTime.MinValue)
            ? 0
            : ((EndTime - taskLog.GetLastChangeTime()).TotalHours);

        /// <summary>
        /// Computes the duration in hours and treats that as the base time unit, converting it to
        /// the context's time unit when unitConv is given. An open record ends at MaxValue, so its
        /// result is very large. For example, 09:00 to 10:30 gives 1.5 before conversion.
        /// </summary>
        public double GetDuration(IUnitContext unitConv)
        {
            var ret = (EndTime - StartTime).TotalHours;
            if (unitConv != null)
            {
                ret = UnitConverter.ConvertFromBase(
                    UnitType.Time,
                    unitConv.GetUnitsFor(UnitType.Time),
                    (IUnitFilterSource)unitConv.UnitConversions,
                    ret);
            }
            return ret;
        }

        [DisplayName("Task State Details")]
        [System.Reflection.Obfuscation(Exclude = true)]
        public StateChangeList StateChanges => stateChanges;

        [Browsable(false)]
        public LogExpressionResultStore<TaskLogExpression, TaskLogExpressionCollection> CustomColumnValues => customColumnValues;

        /// <summary>
        /// Reads from this record's own store, passing the given units and whether the record has
        /// ended.
        /// </summary>
        public object GetExpressionValue(TaskLogExpression expression, IUnitContext units)
        {
            return customColumnValues.GetValue(expression, units, HasEnded);
        }

        /// <summary>
        /// The name lookup is case-insensitive over the facility model's task log expressions. It
        /// throws ArgumentNullException for a null name and ArgumentException when no expression
        /// matches. No unit context is passed.
        /// </summary>
        object GalteZa.ITaskRecord.GetCustomColumnValue(string columnName)
        {
            if (columnName == null)
                throw new ArgumentNullException(nameof(columnName));

            TaskLogExpression expression = taskLog.GetOwner().GetFacilityModel().GetTaskLogExpressions().Find(
                e => string.Compare(e.GetName(), columnName, true) == 0);
            if (expression == null)
                throw new ArgumentException("Custom column not found", nameof(columnName));

            return customColumnValues.GetValue(expression, null, HasEnded);
        }

        /// <summary>
        /// Uses the same lookup as GetCustomColumnValue, but an unknown column name returns null
        /// instead of throwing.
        /// </summary>
        object GalteZa.IRuntimeLogRecord.GetLogExpressionValue(string columnName)
        {
            if (columnName == null)
                throw new ArgumentNullException(nameof(columnName));

            TaskLogExpression expression = taskLog.GetOwner().GetFacilityModel().GetTaskLogExpressions().Find(
                e => string.Compare(e.GetName(), columnName, true) == 0);
            if (expression == null)
                return null;

            return customColumnValues.GetValue(expression, null, HasEnded);
        }

        #endregion

        /// <summary>
        /// One named state interval in a task's timeline; the name and start are fixed, and only
        /// the end changes, through SetEndTime.
        /// </summary>
        public class TaskStateEntry : GalteZa.ITaskStateRecord, GalteZa.IRuntimeLogRecord, INotifyPropertyChanged
        {
            private const string TAG_StateDetail = "StateDetail";
            private readonly string stateName;
            private readonly DateTime startTime;
            private DateTime endTime;

            internal TaskStateEntry(string stateName, DateTime startTime)
                : this(stateName, startTime, DateTime.MaxValue)
            {
            }

            internal TaskStateEntry(string stateName, DateTime startTime, DateTime endTime)
            {
                this.stateName = stateName;
                this.startTime = startTime;
                this.endTime = endTime;
            }

            #region ITaskStateRecord Members

            [DisplayName("State")]
            [System.Reflection.Obfuscation(Exclude = true)]
            public string StateName => stateName;

            [DisplayName("Start Time")]
            [System.Reflection.Obfuscation(Exclude = true)]
            public string StartTimeString => startTime.ToString(CultureInfo.CurrentCulture);

            [Browsable(false)]
            [System.Reflection.Obfuscation(Exclude = true)]
            public DateTime StartTime => startTime;

            /// <summary>
            /// Raises PropertyChanged for EndTime only, so bound views refresh that property.
            /// </summary>
            public void SetEndTime(DateTime endTime)
            {
                this.endTime = endTime;
                NotifyPropertyChanged(nameof(EndTime));
            }

            [DisplayName("End Time")]
            [System.Reflection.Obfuscation(Exclude = true)]
            public string EndTimeString => (EndTime == DateTime.MaxValue)
                ? null
                : EndTime.ToString(CultureInfo.CurrentCulture);

            [Browsable(false)]
            [System.Reflection.Obfuscation(Exclude = true)]
            public DateTime EndTime => endTime;

            /// <summary>
            /// For an open entry this measures up to MaxValue.
            /// </summary>
            [Browsable(false)]
            [System.Reflection.Obfuscation(Exclude = true)]
            public TimeSpan ActualDuration => endTime - startTime;

            /// <summary>
            /// These fixed values exist because a state entry has no task or entity identity of its
            /// own.
            /// </summary>
            [Browsable(false)]
            [System.Reflection.Obfuscation(Exclude = true)]
            public int TaskId => 0;

            [Browsable(false)]
            [System.Reflection.Obfuscation(Exclude = true)]
            public string EntityId => null;

            [Browsable(false)]
            [System.Reflection.Obfuscation(Exclude = true)]
            public string EntityName => null;

            public bool HasEnded() => endTime != DateTime.MaxValue;

            /// <summary>
            /// Uses the same hours-then-convert method as TaskRecord.GetDuration, applied to this
            /// entry's interval; the duration column calls it only for entries that have ended.
            /// </summary>
            internal double GetDuration(IUnitContext unitConv)
            {
                var ts = endTime - startTime;
                var ret = ts.TotalHours;
                if (unitConv != null)
                {
                    ret = UnitConverter.ConvertFromBase(
                        UnitType.Time,
                        unitConv.GetUnitsFor(UnitType.Time),
                        (IUnitFilterSource)unitConv.UnitConversions,
                        ret);
                }
                return ret;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged(string property)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            }

            /// <summary>
            /// As with the record, an open end is left out and is read back as MaxValue.
            /// </summary>
            internal void WriteXml(XmlWriter writer)
            {
                writer.WriteStartElement(TAG_StateDetail);
                XmlHelper.a(writer, "StartTime", startTime.ToString("o", CultureInfo.InvariantCulture));
                if (endTime != DateTime.MaxValue)
                    XmlHelper.a(writer, "EndTime", endTime.ToString("o", CultureInfo.InvariantCulture));
                XmlHelper.B(writer, "State", stateName);
                writer.WriteEndElement();
            }

            /// <summary>
            /// Returns null unless the reader is on a StateDetail element that has both a state
            /// name and a start time.
            /// </summary>
            internal static TaskStateEntry ReadXml(XmlReader reader)
            {
                if (reader.Name == TAG_StateDetail)
                {
                    string stateName = null;
                    DateTime? startTime = null, endTime = null;
                    if (XmlHelper.A(reader, TAG_StateDetail,
                        (rr) =>
                        {
                            XmlHelper.A(reader, "StartTime", (DateTime v) => startTime = v);
                            XmlHelper.A(reader, "EndTime", (DateTime v) => endTime = v);
                            XmlHelper.A(reader, "State", (string v) => stateName = v);
                        },
                        null)
                        )
                    {
                        if (stateName != null && startTime != null)
                        {
                            var result = new TaskStateEntry(stateName, startTime.Value, endTime == null ? DateTime.MaxValue : endTime.Value);
                            return result;
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// State entries have no custom columns, so every name returns null.
            /// </summary>
            public object GetLogExpressionValue(string columnName)
            {
                return null;
            }

            /// <summary>
            /// Layout: the fixed int 257, start and end as ToBinary longs, then the state name.
            /// </summary>
            internal void WriteBinary(BinaryWriter writer)
            {
                writer.Write(257);
                writer.Write(startTime.ToBinary());
                writer.Write(endTime.ToBinary());
                writer.Write(stateName);
            }

            #endregion
        }

        #region StateChangeList Class
        /// <summary>
        /// A binding list of state entries whose ITypedList implementation gives bound views the
        /// entry's own properties plus a computed duration column.
        /// </summary>
        public class StateChangeList : BindingList<TaskStateEntry>, ITypedList
        {
            /// <summary>
            /// The property set of TaskStateEntry is read once and shared by all lists.
            /// </summary>
            private static readonly PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(TaskStateEntry));
            private const string TAG_StateDetails = "StateDetails";

            private readonly IUnitContext units;

            /// <summary>
            /// The duration column returns null for entries that are still open; otherwise it
            /// returns GetDuration using the base class's UnitContext.
            /// </summary>
            private class StateDurationDescriptor : DurationDescriptorBase
            {
                public StateDurationDescriptor(IUnitContext units) : base(units) { }
                public override Type ComponentType
                {
                    get
                    {
                        return typeof(TaskStateEntry);
                    }
                }

                public override Object GetValue(Object component)
                {
                    var entry = component as TaskStateEntry;
                    if (entry != null && entry.HasEnded())
                    {
                        return entry.GetDuration(UnitContext);
                    }
                    return null;
                }
            }

            public StateChangeList(IUnitContext units) { this.units = units; }
            internal IUnitContext GetUnits() => units;

            public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
            {
                return GetDescriptors(units);
            }
            /// <summary>
            /// Copies the TaskStateEntry properties and inserts the duration column right after
            /// EndTimeString. If that property were not found, FindIndex would return -1 and the
            /// column would go first. For example, with EndTimeString at index 3, the duration
            /// column lands at index 4.
            /// </summary>
            public static PropertyDescriptorCollection GetDescriptors(IUnitContext units)
            {
                var col = new List<PropertyDescriptor>();
                foreach (PropertyDescriptor pd in properties)
                {
                    col.Add(pd);
                }
                // Add Calculated columns
                var tx = col.FindIndex(p => p.Name == nameof(TaskStateEntry.EndTimeString));
                col.Insert(tx+1, new StateDurationDescriptor(units));
                return new PropertyDescriptorCollection(col.ToArray());
            }

            public string GetListName(PropertyDescriptor[] listAccessors)
            {
                return null;
            }

            /// <summary>
            /// An empty list writes nothing, not even the StateDetails wrapper.
            /// </summary>
            internal void WriteXml(XmlWriter writer)
            {
                if (Count == 0)
                    return;

                writer.WriteStartElement(TAG_StateDetails);
                foreach(TaskStateEntry sc in this.Items)
                    sc.WriteXml(writer);
                writer.WriteEndElement();
            }
            
            /// <summary>
            /// Each StateDetail child is parsed by TaskStateEntry.ReadXml and appended in document
            /// order; the callback returns false for a child it could not parse.
            /// </summary>
            internal bool ReadXml(XmlReader reader)
            {
                return XmlHelper.A(reader, TAG_StateDetails, null,
                        (rr) =>
                        {
                            TaskStateEntry sd = TaskStateEntry.ReadXml(reader);
                            if (sd != null)
                            {
                                Add(sd);
                                return true;
                            }
                            return false;
                        }
                        );
            }

            /// <summary>
            /// Layout: the fixed int 257, the entry count, then each entry's own binary form in
            /// list order. An empty list still writes the int and a zero count.
            /// </summary>
            internal void WriteBinary(BinaryWriter writer)
            {
                writer.Write(257);
                writer.Write(Count);
                foreach (TaskStateEntry sc in this.Items)
                    sc.WriteBinary(writer);
            }
        }
        #endregion
    }
}
