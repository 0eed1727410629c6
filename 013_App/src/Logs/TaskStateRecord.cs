/*
 * Records one interval in which a task was in a named state for an entity, with a start, an
 * optional end, and log expression results evaluated at the start and end. An end of
 * DateTime.MaxValue marks a still-open interval, and helpers make shifted copies or close, reopen
 * or rename it. Time offsets are hours from the owning TaskStateLog's origin. The record
 * round-trips through XML and through a binary format that appends its expression values.
 */
namespace Logs
{
    using GalteZa;
    using System;
    using App.Expressions2;
    using App.Expressions3;
    using System.Xml;
    using App.Elements;
    using Csv;
    using System.ComponentModel;
    using App.Facility;
    using App.ResourceLocations;
    using Constraints;
    using Parsing;
    using Dorvetec.DorvetecEnums;
    using TaskStateExpressionCollection = Constraints.TaskStateLogExpressionCollection;

    class TaskStateRecord :
        ITaskStateRecord,
        IRuntimeLogRecord,
        IExpressionEvaluator<ProcessCollection>,
        ITimeWindow<TaskStateRecord>
    {
        private readonly int myTaskId;
        private string myStateName;
        private readonly string myEntityId;
        private DateTime myStartTime;
        private readonly string myEntityName;
        /// <summary>
        /// The parent state record; only the first constructor sets one.
        /// </summary>
        private TaskStateRecord myParent;
        /// <summary>
        /// Set through SetOwnerLog; needed for offsets and for looking up named expressions.
        /// </summary>
        private TaskStateLog myOwner;

        /// <summary>
        /// DateTime.MaxValue means the state has not ended; HasEndTime, DisplayableEndTime and the
        /// XML output all test for this sentinel.
        /// </summary>
        private DateTime myEndTime = DateTime.MaxValue;
        private readonly LogExpressionResultStore<ProcessCollection, TaskStateExpressionCollection> myExpressionHandler = new LogExpressionResultStore<ProcessCollection, TaskStateExpressionCollection>();

        private const string ourXmlName = "TaskStateRecord";

        public TaskStateRecord(int taskId, string stateName, string entityId, string entityName, DateTime startTime,
            TaskStateRecord parent, ConversionContext context)
        {
            myTaskId = taskId;
            // Strings are interned through the conversion context, and a null entity id or name
            // becomes an empty string.
            myStateName = CsvEscaping.Intern(stateName, context);
            myEntityId = CsvEscaping.Intern(entityId ?? string.Empty, context);
            myEntityName = CsvEscaping.Intern(entityName ?? string.Empty, context);
            myStartTime = startTime;
            myParent = parent;
        }

        public TaskStateRecord(int taskId, string stateName, string entityId, string entityName, DateTime startTime, DateTime endTime, ConversionContext context)
        {
            myTaskId = taskId;
            myStateName = CsvEscaping.Intern(stateName, context);
            myEntityId = CsvEscaping.Intern(entityId ?? string.Empty, context);
            myEntityName = CsvEscaping.Intern(entityName ?? string.Empty, context);
            myStartTime = startTime;
            myEndTime = endTime;
            myParent = null;
        }

        /// <summary>
        /// A non-null entity must be an ElementRunSpace, or the cast throws InvalidCastException.
        /// Start-time expression values are evaluated once the fields are set.
        /// </summary>
        internal TaskStateRecord(int taskId, string stateName, ObjectRunSpace entity, DateTime startTime, TaskStateExpressionCollection expressions, ObjectRunSpace owner, TaskStateRecord parent, ConversionContext context)
            : this(taskId, stateName, entity != null ? entity.HierarchicalName : null, entity != null ? ((ElementRunSpace)entity).GetHierarchicalDisplayName() : null, startTime, parent, context)
        {
            myExpressionHandler.Evaluate(LogExpressionEvaluationType.StartTimeValue, expressions, owner, entity, null, null, null);
        }

        internal TaskStateRecord WithStartTime(DateTime startTime)
        {
            // The copy is open, has no parent, owner or expression values, and interns with a null
            // context.
            return new TaskStateRecord(myTaskId, myStateName, myEntityId, myEntityName, startTime, DateTime.MaxValue, null);
        }

        internal void SetOwnerLog(TaskStateLog owner)
        {
            myOwner = owner;
        }

        internal bool TrySetEndTime(DateTime endTime)
        {
            // A zero-length interval is refused and leaves the end time unchanged; for example,
            // start 10:00 with end 10:00 returns false.
            if (myStartTime == endTime)
            {
                return false;
            }

            myEndTime = endTime;
            return true;
        }

        /// <summary>
        /// Display names become the column headers in grids and export.
        /// </summary>
        [DisplayName("Task Id")]
        [System.Reflection.Obfuscation(Exclude = true)] // used by excel export
        public int TaskId { get { return myTaskId; } }

        [DisplayName("State")]
        [System.Reflection.Obfuscation(Exclude = true)] // used by excel export
        public string StateName { get { return myStateName; } }

        [DisplayName("Entity Id")]
        [System.Reflection.Obfuscation(Exclude = true)] // used by excel export
        public string EntityId { get { return myEntityId; } }

        [DisplayName("Entity")]
        [System.Reflection.Obfuscation(Exclude = true)] // used by excel export
        public string EntityName { get { return myEntityName; } }

        [DisplayName("Start Time")]
        [System.Reflection.Obfuscation(Exclude = true)] // used by excel export
        public DateTime StartTime { get { return myStartTime; } }

        // DevExpress' report designer requires:
        //      the property to be nullable in order to recognize it as a date type.
        [DisplayName("End Time")]
        [System.Reflection.Obfuscation(Exclude = true)] // used by excel export
        public DateTime? DisplayableEndTime { get { return myEndTime == DateTime.MaxValue ? (DateTime?)null : myEndTime; } }

        /// <summary>
        /// The raw end time, including the MaxValue sentinel for open states.
        /// </summary>
        [Browsable(false)] // Normally not attached to grids
        [System.Reflection.Obfuscation(Exclude = true)] // used by excel export
        public DateTime EndTime { get { return myEndTime; } }

        // True if the task state ended
        [Browsable(false)]
        public bool HasEndTime { get { return myEndTime != DateTime.MaxValue; } }

        [Dorvetec.Utils.ColumnOptions(Visible = false)]
        [System.Reflection.Obfuscation(Exclude = true)] // used by excel export
        public double StartTimeOffset
        {
            // Hours from the owner's origin, or 0 when there is no owner or the origin is unset;
            // for example, origin 08:00 and start 10:30 give 2.5.
            get { return myOwner == null || myOwner.GetLastChangeTime() == DateTime.MinValue ? 0 : (myStartTime - myOwner.GetLastChangeTime()).TotalHours; }
        }

        [Dorvetec.Utils.ColumnOptions(Visible = false)]
        [System.Reflection.Obfuscation(Exclude = true)] // used by excel export
        public double EndTimeOffset
        {
            get { return myOwner == null || myOwner.GetLastChangeTime() == DateTime.MinValue ? 0 : (myEndTime - myOwner.GetLastChangeTime()).TotalHours; }
        }

        public double GetDurationHours(IUnitContext units)
        {
            double hours = (myEndTime - myStartTime).TotalHours;
            // Raw hours are returned when units is null; otherwise they are converted to the
            // configured time unit.
            return units == null ? hours : UnitConverter.ConvertTo(UnitType.Time, units.GetUnitsFor(UnitType.Time), units.UnitConversions, hours);
        }

        [Browsable(false)]
        public TaskStateRecord ParentRecord
        {
            get { return myParent; }
        }

        internal void Finish(DateTime endTime, TaskStateExpressionCollection expressions, ObjectRunSpace owner, ObjectRunSpace entity)
        {
            // Unlike TrySetEndTime, this accepts any end time, including one equal to the start,
            // and then evaluates the end-time expression values.
            myEndTime = endTime;
            myExpressionHandler.Evaluate(LogExpressionEvaluationType.EndTimeValue, expressions, owner, entity, null, null, null);
        }

        internal void ClearEndTime()
        {
            myEndTime = DateTime.MaxValue;
        }

        internal void SetStateName(string stateName)
        {
            // The new name is stored as given, without interning.
            myStateName = stateName;
        }

        [Browsable(false)]
        public LogExpressionResultStore<ProcessCollection, TaskStateExpressionCollection> ExpressionValues { get { return myExpressionHandler; } }

        public object GetExpressionValue(ProcessCollection expression, IUnitContext units)
        {
            return myExpressionHandler.GetValue(expression, units, HasEndTime);
        }

        object IRuntimeLogRecord.GetLogExpressionValue(string columnName)
        {
            if (columnName == null)
            {
                throw new ArgumentNullException("columnName");
            }

            // Column names match expression names without regard to case. The lookup needs an
            // owner log with a facility, and unknown names return null.
            var logExpression = myOwner.GetOwner().GetFacility().GetTaskStateLogExpressions().Find(a => string.Compare(a.GetName(), columnName, true) == 0);
            if (logExpression == null)
            {
                return null;
            }

            return myExpressionHandler.GetValue(logExpression, null, HasEndTime);
        }

        #region XML_IO
        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(ourXmlName);
            XmlHelper.WriteText(writer, "StartTime", myStartTime.ToString("o", System.Globalization.CultureInfo.InvariantCulture));
            // Open states omit EndTime, and ReadXml restores them as open. Times use the
            // round-trip "o" format with the invariant culture.
            if (myEndTime != DateTime.MaxValue)
            {
                XmlHelper.WriteText(writer, "EndTime", myEndTime.ToString("o", System.Globalization.CultureInfo.InvariantCulture));
            }
            XmlHelper.WriteValue(writer, "TaskId", myTaskId, 0);
            XmlHelper.WriteString(writer, "State", myStateName);
            XmlHelper.WriteString(writer, "EntityId", myEntityId);
            XmlHelper.WriteString(writer, "EntityName", myEntityName);
            writer.WriteEndElement();
        }

        internal static TaskStateRecord ReadXml(XmlReader reader, ConversionContext context)
        {
            if (reader.Name == ourXmlName)
            {
                DateTime? starttime = null;
                DateTime? endtime = null;
                int taskid = 0;
                string state = null;
                string entityid = null;
                string entityname = null;
                bool success = XmlHelper.ReadBlock(reader, ourXmlName,
                    x =>
                    {
                        XmlHelper.ReadValue(reader, "StartTime", y => starttime = y);
                        XmlHelper.ReadValue(reader, "EndTime", y => endtime = y);
                        XmlHelper.ReadValue(reader, "TaskId", y => taskid = y);
                        XmlHelper.ReadValue(reader, "State", y => state = y);
                        XmlHelper.ReadValue(reader, "EntityId", y => entityid = y);
                        XmlHelper.ReadValue(reader, "EntityName", y => entityname = y);
                    }, null);

                // A record needs a state and a start time; the task id defaults to 0, and a
                // missing end means the state is open.
                if (success && state != null && starttime.HasValue)
                {
                    // Loaded records have no parent, owner or expression values.
                    return new TaskStateRecord(taskid, state, entityid, entityname, starttime.Value, endtime ?? DateTime.MaxValue, null);
                }
            }
            return null;
        }
        #endregion

        #region BINARY_IO
        internal void WriteBinary(System.IO.BinaryWriter writer, TaskStateExpressionCollection expressions)
        {
            // The layout is an int version, start and end as DateTime.ToBinary (open states write
            // MaxValue), the task id, state, entity id and entity name, then the expression values
            // for the given collection.
            writer.Write(257); //Version
            writer.Write(myStartTime.ToBinary());
            writer.Write(myEndTime.ToBinary());
            writer.Write(myTaskId);
            writer.Write(myStateName);
            writer.Write(myEntityId);
            writer.Write(myEntityName);

            myExpressionHandler.WriteBinary(writer, expressions);
        }
        #endregion

        /// <summary>
        /// Returns a copy of this instance with Start and End time changed. All other properties are copied as is. 
        /// </summary>
        /// <param name="starttime"> The new start time. </param>
        /// <param name="endtime"> The new end time. </param>
        public TaskStateRecord WithStartEndTime(DateTime starttime, DateTime endtime)
        {
            // MemberwiseClone is shallow, so the copy shares the expression result store, parent
            // and owner with this record, and changes to stored values show in both.
            var clone = (TaskStateRecord)MemberwiseClone();
            clone.myStartTime = starttime;
            clone.myEndTime = endtime;
            return clone;
        }
    }
}
