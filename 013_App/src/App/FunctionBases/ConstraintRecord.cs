/*
 * Holds one constraint wait of a simulated entity as a log row: entity, task, location, station,
 * constraint type and item, start and end time, a color and evaluated log expressions. The
 * run-time constructor reads all of this from the live entity and evaluates start-time
 * expressions, and TryEnd later sets the end and evaluates end-time expressions, so between the
 * two calls the record is open with its end at DateTime.MaxValue. The second constructor builds a
 * record from stored values, as ReadXml and WithStartTime do. The hour offsets read zero, and
 * GetLogExpressionValue cannot resolve names, until SetTimeOrigin supplies the log list. Records
 * can be written to XML or binary.
 */
namespace App.FunctionBases
{
    using App.Containers;
    using App.Definitions;
    using App.Diagnostics;
    using App.Elements;
    using App.Experimentation;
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
    using Dorvetec.Containers;
    using Dorvetec.DorvetecEnums;
    using Dorvetec.Utils;
    using ConstraintType = GalteZa.ConstraintType;
    using GalteZa;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Xml;
    using Properties;

    class ConstraintRecord : IConstraintRecord, IRuntimeLogRecord, IEntitySource, IExpressionEvaluator<ConstraintLogExpression>, ITimeWindow<ConstraintRecord>
    {
        private readonly string mConstraintName;
        private readonly string mConstrainedEntityName;
        private readonly int mTaskId;
        private readonly string mFacilityLocationName;
        private readonly string mStationName;
        private readonly string mConstraintType;
        private readonly string mConstraintItemId;
        private readonly string mConstraintItemName;
        private readonly string mConstraintDescription;
        private DateTime mStartTimeDisplay;
        /// <summary>
        /// DateTime.MaxValue marks an open record; HasEnded, EndTimeDisplay, WriteXml and
        /// EndTimeComparer all rely on that value.
        /// </summary>
        private DateTime mEndTime = DateTime.MaxValue;
        private readonly bool mShowEntityInGantt;
        /// <summary>
        /// Internal so that WithStartTime can give its copy its own array of these rules.
        /// </summary>
        internal RowRef[] colorRules;
        private readonly Color mConstrainedEntityColor;
        private readonly LogExpressionResultStore<ConstraintLogExpression, ConstraintExpressionList> mLogValues = new LogExpressionResultStore<ConstraintLogExpression, ConstraintExpressionList>();
        /// <summary>
        /// Set only by SetTimeOrigin; until then it is null.
        /// </summary>
        private ConstraintLogList mCachedTimeOffsetCreator;
        private const string ConstraintRecordXmlItem = "ConstraintRecord";

        public ConstraintRecord(TravelingEntity entity, int taskId, ObjectRunSpace facilityLocation, string stationName, string constraintType, string constraintItemId, string constraintItemName, string constraintDescription, DateTime startTime, ConstraintExpressionList logSyncTimeOffset, ConversionContext translator)
        {
            // Each text field goes through CsvEscaping.A with the translator, and the
            // ConstraintType getter applies CsvEscaping.a to the stored type before parsing it.
            mConstraintName = CsvEscaping.A(entity.HierarchicalName, translator);
            mConstrainedEntityName = CsvEscaping.A(((ElementRunSpace)entity).GetHierarchicalDisplayName(), translator);
            mTaskId = taskId;
            mFacilityLocationName = CsvEscaping.A(((ElementRunSpace)facilityLocation).GetHierarchicalDisplayName(), translator);
            // For the root location, the name from the definition replaces the display name and is
            // stored without passing through CsvEscaping.A.
            if (((ElementRunSpace)facilityLocation).IsRoot())
            {
                this.mFacilityLocationName = facilityLocation.Definition.dVy.Name;
            }
            mStationName = CsvEscaping.A(stationName, translator);
            mConstraintType = CsvEscaping.A(constraintType, translator);
            mConstraintItemId = CsvEscaping.A(constraintItemId, translator);
            mConstraintItemName = CsvEscaping.A(constraintItemName, translator);
            mConstraintDescription = CsvEscaping.A(constraintDescription, translator);
            mStartTimeDisplay = startTime;
            mEndTime = DateTime.MaxValue;

            VolumetricEntityElement entityElement = entity.Definition as VolumetricEntityElement;
            // The as cast is dereferenced at once, so the entity's definition has to be a
            // VolumetricEntityElement; the entity is shown in the Gantt only when the F result is
            // greater than zero.
            mShowEntityInGantt = entityElement.GetEndNodeRef().F(new ExecutionContextAdapter(facilityLocation, entity), facilityLocation) > 0;

            // This must come before GetConstrainedEntityColor, which reads colorRules first;
            // mConstrainedEntityName is already set for that method's last fallback.
            colorRules = entity.TableRows.d();

            mConstrainedEntityColor = GetConstrainedEntityColor((ObjectRunSpace)entity, facilityLocation);

            // Start-time expressions are evaluated now, against the root run space of the
            // location's context and the entity; end-time expressions wait for TryEnd.
            mLogValues.Evaluate(LogExpressionEvaluationType.StartTimeValue, logSyncTimeOffset, (ObjectRunSpace)((ElementRunSpace)facilityLocation).GetRunSpaceContext().GetRootRunSpace(), (ObjectRunSpace)entity, null, null, null);
        }

        public ConstraintRecord(string constrainedEntityId, string constrainedEntityName, int taskId,
            string facilityLocationName, string stationName, string constraintType, string constraintItemId, string constraintItemName, string constraintDescription,
            DateTime startTime, DateTime endTime, bool showEntityInGantt, ConversionContext translator, Color? constrainedEntityColor = null)
        {
            // No expressions are evaluated in this constructor, so mLogValues stays empty, and
            // colorRules stays null unless the caller sets it.
            mConstraintName = CsvEscaping.A(constrainedEntityId, translator);
            mConstrainedEntityName = CsvEscaping.A(constrainedEntityName, translator);
            mTaskId = taskId;
            mFacilityLocationName = CsvEscaping.A(facilityLocationName, translator);
            mStationName = CsvEscaping.A(stationName, translator);
            mConstraintType = CsvEscaping.A(constraintType, translator);
            mConstraintItemId = CsvEscaping.A(constraintItemId, translator);
            mConstraintItemName = CsvEscaping.A(constraintItemName, translator);
            mConstraintDescription = CsvEscaping.A(constraintDescription, translator);
            mStartTimeDisplay = startTime;
            mEndTime = endTime;
            mShowEntityInGantt = showEntityInGantt;
            // With no color given, the field keeps default(Color), which equals Color.Empty.
            if (constrainedEntityColor is not null)
            {
                mConstrainedEntityColor = constrainedEntityColor.Value;
            }
        }

        internal ConstraintRecord WithStartTime(DateTime startTime, ConversionContext translator)
        {
            // Returns an open copy that starts at startTime and keeps the names, task, Gantt flag
            // and color; the stored strings pass through CsvEscaping.A again, the rule array is
            // copied shallowly, and the copy gets its own empty expression store.
            return new ConstraintRecord(mConstraintName, mConstrainedEntityName, mTaskId, mFacilityLocationName, mStationName,
                mConstraintType, mConstraintItemId, mConstraintItemName, mConstraintDescription,
                startTime, DateTime.MaxValue, mShowEntityInGantt, translator, mConstrainedEntityColor)
            { colorRules = colorRules == null ? null : colorRules.Clone() as RowRef[] };
        }

        public bool TryEnd(DateTime endTimeValue, ConstraintExpressionList logSyncTimeOffset, ObjectRunSpace facilityLocation, ObjectRunSpace entity)
        {
            // A wait of zero length is refused: the method returns false, the record stays open
            // with no end values, and ConstraintRecorder.EndRecord then drops it from the log.
            if (mStartTimeDisplay == endTimeValue)
            {
                return false;
            }

            mEndTime = endTimeValue;
            // End-time expressions are evaluated against the same kind of root run space that was
            // used at the start.
            mLogValues.Evaluate(LogExpressionEvaluationType.EndTimeValue, logSyncTimeOffset, (ObjectRunSpace)((ElementRunSpace)facilityLocation).GetRunSpaceContext().GetRootRunSpace(), entity, null, null, null);
            return true;
        }

        internal void SetTimeOrigin(ConstraintLogList provider)
        {
            // The list supplies SimulationStart for the hour offsets and the facility model whose
            // expressions GetLogExpressionValue searches.
            mCachedTimeOffsetCreator = provider;
        }

        [DisplayName("Entity Id")]
        [Obfuscation(Exclude = true)]
        public string ConstrainedEntityId => mConstraintName;

        [DisplayName("Entity")]
        [Obfuscation(Exclude = true)]
        public string EntityName => mConstrainedEntityName;

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public string ConstrainedEntityName => mConstrainedEntityName;

        [DisplayName("Task Id")]
        [Obfuscation(Exclude = true)]
        public int TaskId => mTaskId;

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public bool ShowEntityInGantt => mShowEntityInGantt;

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public Color ConstrainedEntityColor => mConstrainedEntityColor;

        [DisplayName("Facility Location")]
        [Obfuscation(Exclude = true)]
        public string FacilityLocationName => mFacilityLocationName;

        /// <summary>
        /// A null station shows as [None] here, while WriteBinary writes an empty string for it.
        /// </summary>
        [DisplayName("Station")]
        [Obfuscation(Exclude = true)]
        public string StationName => mStationName ?? "[None]";

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public ConstraintType ConstraintType
        {
            get
            {
                // Any stored text that does not parse as a ConstraintType becomes Custom, while
                // ConstraintTypeString keeps the exact text.
                if (Enum.TryParse(CsvEscaping.a(mConstraintType), out ConstraintType constraintType))
                {
                    return constraintType;
                }

                return ConstraintType.Custom;
            }
        }

        [DisplayName("Constraint Type")]
        [Obfuscation(Exclude = true)]
        public string ConstraintTypeString => mConstraintType;

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public string ConstraintTypeId => ConstraintTypeString;

        [DisplayName("Constraint Item Id")]
        [Obfuscation(Exclude = true)]
        public string ConstraintItemId => mConstraintItemId;

        [DisplayName("Constraint Item")]
        [Obfuscation(Exclude = true)]
        public string ConstraintItem => mConstraintItemName;

        /// <summary>
        /// Derived from the item name on every read, not stored.
        /// </summary>
        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public Color ConstraintItemColor => ResourceUsageRecord.ColorForName(mConstraintItemName);

        [DisplayName("Constraint Description")]
        [Obfuscation(Exclude = true)]
        public string ConstraintDescription => mConstraintDescription;

        [DisplayName("Start Time")]
        [Obfuscation(Exclude = true)]
        public DateTime StartTimeDisplay => mStartTimeDisplay;

        [DisplayName("End Time")]
        [Comparer(typeof(EndTimeComparer), null)]
        [Obfuscation(Exclude = true)]
        public DateTime? EndTimeDisplay => this.mEndTime != DateTime.MaxValue ? this.mEndTime : null;

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public DateTime StartTime => mStartTimeDisplay;

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public DateTime EndTime => mEndTime;

        [Browsable(false)]
        public bool HasEnded => this.mEndTime != DateTime.MaxValue;

        /// <summary>
        /// For an open record this is DateTime.MaxValue minus the start, so it is a real duration
        /// only once HasEnded is true.
        /// </summary>
        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public TimeSpan WaitTime => this.mEndTime - mStartTimeDisplay;

        /// <summary>
        /// Hours from the simulation start to the record start; for example, a start at 08:00 with
        /// a simulation start at 06:30 gives 1.5. The value is zero when no origin list is set or
        /// its start is DateTime.MinValue.
        /// </summary>
        [ColumnOptions(Visible = false)]
        [Obfuscation(Exclude = true)]
        public double StartTimeOffset => this.mCachedTimeOffsetCreator == null || this.mCachedTimeOffsetCreator.SimulationStart() == DateTime.MinValue ? 0d : (mStartTimeDisplay - this.mCachedTimeOffsetCreator.SimulationStart()).TotalHours;

        /// <summary>
        /// Same rule for the end; an open record measures up to DateTime.MaxValue.
        /// </summary>
        [ColumnOptions(Visible = false)]
        [Obfuscation(Exclude = true)]
        public double EndTimeOffset => this.mCachedTimeOffsetCreator == null || this.mCachedTimeOffsetCreator.SimulationStart() == DateTime.MinValue ? 0d : (this.mEndTime - this.mCachedTimeOffsetCreator.SimulationStart()).TotalHours;

        /// <summary>
        /// Gets the wait time in the model's time units, or in hours when no model is given.
        /// </summary>
        public double GetDurationInUnits(IUnitContext model)
        {
            // Hours are the base unit here: a 90-minute wait gives 1.5, which is then converted to
            // the model's time unit, and without a model the 1.5 is returned unchanged.
            double constraintWaitTime = (this.mEndTime - mStartTimeDisplay).TotalHours;
            return model != null
                ? UnitConverter.ConvertFromBase(UnitType.Time, model.GetUnitsFor(UnitType.Time), (IUnitFilterSource)model.UnitConversions, constraintWaitTime)
                : constraintWaitTime;
        }

        private Color GetConstrainedEntityColor(ObjectRunSpace entity, ObjectRunSpace facilityLocation)
        {
            // The first non-empty color wins, tried in three steps: the entity's table color rules
            // evaluated for the location, then each color property of the type's facility model
            // whose value for this type is an IRideLogItemColorSource, then a color derived from
            // the entity name.
            if (colorRules != null)
            {
                foreach (RowRef t in colorRules)
                {
                    Color colorLabel = t.Table.A(t.Row, facilityLocation);
                    if (!colorLabel.IsEmpty)
                    {
                        return colorLabel;
                    }
                }
            }

            var entityType = entity.Definition as AttachedObjectType;
            foreach (PropertyDefinition property in (entityType.dVy as FacilityModel).Bw())
            {
                if (property is ColorProperty colorProperty && entityType.dVz[colorProperty.dup] is IRideLogItemColorSource cc)
                {
                    var color = cc.A(null, entity);
                    if (!color.IsEmpty)
                    {
                        return color;
                    }
                }
            }

            return ResourceUsageRecord.ColorForName(mConstrainedEntityName);
        }

        [Browsable(false)]
        public LogExpressionResultStore<ConstraintLogExpression, ConstraintExpressionList> ExpressionLog => mLogValues;

        public object GetExpressionValue(ConstraintLogExpression key, IUnitContext model)
        {
            // Reads from values stored by the constructor and TryEnd, passing HasEnded along with
            // the key and model.
            return mLogValues.GetValue(key, model, HasEnded);
        }

        object IRuntimeLogRecord.GetLogExpressionValue(string columnName)
        {
            if (columnName == null)
            {
                throw new ArgumentNullException(nameof(columnName));
            }

            // Column names match expression names ignoring case, the first match is used, and an
            // unknown name gives null; the lookup goes through mCachedTimeOffsetCreator, so
            // SetTimeOrigin must have been called.
            ConstraintLogExpression k = this.mCachedTimeOffsetCreator.Source().GetFacilityModel().GetConstraintExpressions().Find(x => string.Compare(x.GetName(), columnName, true) == 0);

            return k == null ? null : mLogValues.GetValue(k, null, HasEnded);
        }

        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(ConstraintRecordXmlItem);
            // Times use the round-trip o format in the invariant culture; the end is written only
            // for an ended record, and ReadXml turns a missing end back into an open record.
            XmlHelper.a(writer, "StartTime", mStartTimeDisplay.ToString("o", CultureInfo.InvariantCulture));
            if (mEndTime != DateTime.MaxValue)
            {
                XmlHelper.a(writer, "EndTime", mEndTime.ToString("o", CultureInfo.InvariantCulture));
            }

            // The entity id, task id, item id and Gantt flag are not written.
            XmlHelper.B(writer, "ConstrainedEntity", mConstrainedEntityName);
            XmlHelper.B(writer, "FacilityLocation", mFacilityLocationName);
            XmlHelper.B(writer, "Station", mStationName);
            XmlHelper.B(writer, "ConstraintType", mConstraintType);
            XmlHelper.B(writer, "ConstraintItem", mConstraintItemName);
            XmlHelper.B(writer, "ConstraintDescription", mConstraintDescription);
            XmlHelper.A(writer, "ConstrainedEntityColor", mConstrainedEntityColor);
            writer.WriteEndElement();
        }

        internal static ConstraintRecord ReadXml(XmlReader reader, ConversionContext translator)
        {
            DateTime? startTime = null;
            DateTime? endTime = null;
            string constrainedEntityName = null;
            string facilityLocationName = null;
            string stationName = null;
            string constraintType = null;
            string constraintItemName = null;
            string constraintDescription = null;
            Color? constrainedEntityColor = null;
            // Returns null unless the reader is on a ConstraintRecord element, the helper reports
            // success, and entity, location, item, type and start were all found; station,
            // description, end and color may be absent.
            if (reader.Name == ConstraintRecordXmlItem)
            {
                if (XmlHelper.A(reader, ConstraintRecordXmlItem, c =>
                    {
                        XmlHelper.A(reader, "StartTime", v => startTime = v);
                        XmlHelper.A(reader, "EndTime", v => endTime = v);
                        XmlHelper.A(reader, "ConstrainedEntity", v => constrainedEntityName = v);
                        XmlHelper.A(reader, "FacilityLocation", v => facilityLocationName = v);
                        XmlHelper.A(reader, "Station", v => stationName = v);
                        XmlHelper.A(reader, "ConstraintType", v => constraintType = v);
                        XmlHelper.A(reader, "ConstraintItem", v => constraintItemName = v);
                        XmlHelper.A(reader, "ConstraintDescription", v => constraintDescription = v);
                        XmlHelper.A(reader, "ConstrainedEntityColor", v => constrainedEntityColor = v);
                    }, null)
                    && constrainedEntityName != null
                    && facilityLocationName != null
                    && constraintItemName != null
                    && constraintType != null
                    && startTime.HasValue)
                {
                    // The entity name serves as its id and the item name as the item id, the task
                    // id is 0 and the Gantt flag is true, since the XML holds none of these.
                    return new ConstraintRecord(constrainedEntityName, constrainedEntityName, 0,
                        facilityLocationName, stationName, constraintType, constraintItemName, constraintItemName, constraintDescription,
                        startTime.Value, endTime ?? DateTime.MaxValue, true, translator, constrainedEntityColor);
                }
            }

            return null;
        }

        internal void WriteBinary(BinaryWriter writer, ConstraintExpressionList translator)
        {
            // The write order below is the binary layout, led by a fixed integer, and a reader
            // must follow the same order; ToBinary keeps each time's DateTimeKind.
            writer.Write(257);
            writer.Write(mStartTimeDisplay.ToBinary());
            writer.Write(mEndTime.ToBinary());
            writer.Write(mConstraintName);
            writer.Write(mConstrainedEntityName);
            writer.Write(mTaskId);
            writer.Write(mFacilityLocationName);
            // BinaryWriter.Write(string) throws on null, and only the station has a fallback here.
            writer.Write(mStationName ?? string.Empty);
            writer.Write(mConstraintType);
            writer.Write(mConstraintItemId);
            writer.Write(mConstraintItemName);
            writer.Write(mConstraintDescription);
            writer.Write(mConstrainedEntityColor.ToArgb());
            writer.Write(mShowEntityInGantt);
            // Expression results follow the fixed fields and are written through the supplied
            // expression list.
            mLogValues.WriteBinary(writer, translator);
        }

        public ConstraintRecord WithStartEndTime(DateTime newStartTime, DateTime newEndTime)
        {
            // MemberwiseClone is shallow, so the copy shares mLogValues and the colorRules array
            // with this record and only the two times differ; unlike WithStartTime, this also sets
            // the end, so the copy can be closed.
            var clone = (ConstraintRecord)this.MemberwiseClone();
            clone.mStartTimeDisplay = newStartTime;
            clone.mEndTime = newEndTime;
            return clone;
        }

        public class EndTimeComparer : System.Collections.IComparer
        {
            public int Compare(object x, object y)
            {
                var one = x as ConstraintRecord;
                var two = y as ConstraintRecord;
                // Ascending order by raw EndTime puts open records, which end at
                // DateTime.MaxValue, last.
                return one.EndTime.CompareTo(two.EndTime);
            }
        }
    }
}
