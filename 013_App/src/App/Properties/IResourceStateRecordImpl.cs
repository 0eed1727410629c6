using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using App.Bindings;
using App.Diagnostics;
using App.Expressions2;
using App.Expressions3;
using App.ResourceLocations;
using Csv;
using Logs;
using Parsing;
using ValueProviders;
using Dorvetec.DorvetecEnums;

namespace App.Properties
{
    /// <summary>
    /// One record of the resource state log: a resource held a state (and its automatic state)
    /// from its start time to its end time.
    /// </summary>
    internal class IResourceStateRecordImpl : GalteZa.IResourceStateRecord, GalteZa.IRuntimeLogRecord, IResourceSource, IExpressionEvaluator<ResourceStateLogExpression>, ITimeWindow<IResourceStateRecordImpl>
    {
        private readonly string resourceId;
        private readonly string resourceName;
        private readonly string resourceCategory;
        private readonly string stateName;
        private readonly string autoStateName;
        private readonly int stateValue;
        private DateTime startTime;
        private DateTime endTime;
        private readonly ExpressionValueStore expressionValues = new ExpressionValueStore();
        private ResourceStateLog log;

        private const string RecordElementName = "ResourceStateRecord";

        public IResourceStateRecordImpl(string resourceId, string resourceName, string resourceCategory, string stateName, string autoStateName, int stateValue, DateTime start, DateTime end)
            : this(resourceId, resourceName, resourceCategory, stateName, autoStateName, stateValue, start, end, new ConversionContext())
        {
        }

        public IResourceStateRecordImpl(string resourceId, string resourceName, string resourceCategory, string stateName, string autoStateName, int stateValue, DateTime start, DateTime end, ConversionContext context)
        {
            // Id and name are CSV-escaped once here, as in the other log records.
            this.resourceId = CsvEscaping.Escape(resourceId, context);
            this.resourceName = CsvEscaping.Escape(resourceName, context);
            this.resourceCategory = resourceCategory;
            this.stateName = stateName;
            this.autoStateName = autoStateName;
            this.stateValue = stateValue;
            this.startTime = start;
            this.endTime = end;
        }

        internal void A(ResourceStateLog owner)
        {
            log = owner;
        }

        /// <summary>
        /// Closes the record: its end-time expressions are evaluated while it is still open, then
        /// the end time is set.
        /// </summary>
        internal void SetEndTime(DateTime end, ResourceStateExpressionList expressions, App.Facility.ObjectRunSpace source, App.Facility.ObjectRunSpace resource)
        {
            expressionValues.Evaluate(GalteZa.LogExpressionEvaluationType.EndTimeValue, expressions, source, resource, null, null, null);
            endTime = end;
        }

        #region Public properties

        [DisplayName("Resource Id")]
        [Obfuscation(Exclude = true)]
        public string ResourceId => resourceId;

        [DisplayName("Resource")]
        [Obfuscation(Exclude = true)]
        public string ResourceName => resourceName;

        [DisplayName("Category")]
        [Obfuscation(Exclude = true)]
        public string ResourceCategory => resourceCategory;

        [DisplayName("State")]
        [Obfuscation(Exclude = true)]
        public string StateName => stateName;

        [DisplayName("Auto State")]
        [Obfuscation(Exclude = true)]
        public string AutoStateName => autoStateName;

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public int StateValue => stateValue;

        [DisplayName("Start Time")]
        [Obfuscation(Exclude = true)]
        public DateTime StartTime => startTime;

        [DisplayName("End Time")]
        [Obfuscation(Exclude = true)]
        public DateTime? DisplayableEndTime => endTime == DateTime.MaxValue ? null : endTime;

        [Browsable(false)]
        [Obfuscation(Exclude = true)]
        public DateTime EndTime => endTime;

        /// <summary>
        /// Whether the record is closed (an open record ends at DateTime.MaxValue).
        /// </summary>
        [Browsable(false)]
        public bool HXs => endTime != DateTime.MaxValue;

        [Browsable(false)]
        public ExpressionValueStore HXT => expressionValues;

        #endregion

        /// <summary>
        /// The duration in base hours, converted into the time unit of the context when one is given.
        /// </summary>
        public double A(IUnitContext units)
        {
            double hours = (endTime - startTime).TotalHours;

            if (units != null)
                hours = UnitConverter.ConvertFromBase(UnitType.Time, units.GetUnitsFor(UnitType.Time), units.UnitConversions, hours);

            return hours;
        }

        object GalteZa.IRuntimeLogRecord.GetLogExpressionValue(string columnName)
        {
            if (columnName == null)
                throw new System.ArgumentNullException(nameof(columnName));

            // Names match case-insensitively; the record must have been added to a log.
            var expression = log.GetHost().GetFacilityModel().GetResourceStateExpressions().Find(e => String.Compare(e.GetName(), columnName, true) == 0);

            return expression == null ? null : GetExpressionValue(expression, null);
        }

        /// <summary>
        /// HXs is passed so the store can tell open records from closed ones.
        /// </summary>
        public object GetExpressionValue(ResourceStateLogExpression expression, IUnitContext context) => expressionValues.GetValue(expression, context, HXs);

        #region Common XML Serialization Methods

        internal void A(XmlWriter writer)
        {
            writer.WriteStartElement(RecordElementName);

            //Serialize start and end times to ISO 8601 "round trip" format (allows ticks precision)
            XmlHelper.WriteValueElement(writer, "StartTime", startTime.ToString("o", CultureInfo.InvariantCulture));

            // An open record writes no EndTime, and reading it back gives an open record again.
            if (this.endTime != DateTime.MaxValue)
                XmlHelper.WriteValueElement(writer, "EndTime", endTime.ToString("o", CultureInfo.InvariantCulture));

            XmlHelper.WriteStringElement(writer, "ResourceId", resourceId);
            XmlHelper.WriteStringElement(writer, "Resource", resourceName);
            XmlHelper.WriteStringElement(writer, "ResourceCategory", resourceCategory);
            XmlHelper.WriteStringElement(writer, "State", stateName);
            XmlHelper.WriteStringElement(writer, "AutoState", autoStateName);
            XmlHelper.WriteValueElement(writer, "StateValue", stateValue.ToString(CultureInfo.InvariantCulture));

            writer.WriteEndElement();
        }

        internal static IResourceStateRecordImpl A(XmlReader reader, ConversionContext context)
        {
            string id = null, resource = null, category = null, state = null, autoState = null;
            int? value = null;
            DateTime? start = null, end = null;

            if (reader.Name == RecordElementName &&
                XmlHelper.ReadElement(reader, RecordElementName, elementReader =>
                {
                    XmlHelper.ReadValueElement(reader, "StartTime", v => { start = v; });
                    XmlHelper.ReadValueElement(reader, "EndTime", v => { end = v; });
                    XmlHelper.ReadValueElement(reader, "ResourceId", v => id = v);
                    XmlHelper.ReadValueElement(reader, "Resource", v => resource = v);
                    XmlHelper.ReadValueElement(reader, "ResourceCategory", v => category = v);
                    XmlHelper.ReadValueElement(reader, "State", v => state = v);
                    XmlHelper.ReadValueElement(reader, "AutoState", v => autoState = v);
                    XmlHelper.ReadValueElement(reader, "StateValue", (string v) => { if (int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed)) value = parsed; });
                }, null) &&
                    resource != null && start != null)
            {
                return new IResourceStateRecordImpl(id ?? resource, resource, category ?? string.Empty, state, autoState, value ?? 0, start.Value, end ?? DateTime.MaxValue, context);
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Writes the record and its expression values in binary form: a 257 marker, start and end
        /// (DateTime.ToBinary; an open record stores DateTime.MaxValue), resource id, name and
        /// category, state and automatic state names, the state value, then the expression values.
        /// </summary>
        internal void A(BinaryWriter writer, ResourceStateExpressionList expressions)
        {
            writer.Write(257);
            writer.Write(startTime.ToBinary());
            writer.Write(endTime.ToBinary());
            writer.Write(resourceId);
            writer.Write(resourceName);
            writer.Write(resourceCategory ?? string.Empty);
            writer.Write(stateName ?? string.Empty);
            writer.Write(autoStateName ?? string.Empty);
            writer.Write(stateValue);

            this.expressionValues.WriteBinary(writer, expressions);
        }

        public IResourceStateRecordImpl WithStartEndTime(DateTime start, DateTime end)
        {
            // The shallow copy shares the expression store and the owning log with the original.
            var copy = (IResourceStateRecordImpl) MemberwiseClone();
            copy.startTime = start;
            copy.endTime = end;
            return copy;
        }

        /// <summary>
        /// The record's expression values, under the names the state log calls.
        /// </summary>
        internal class ExpressionValueStore : LogExpressionResultStore<ResourceStateLogExpression, ResourceStateExpressionList>
        {
            public void A(ResourceStateLogExpression expression, LogExpressionBase.IExpressionValue value) => SetResult(expression, value);

            public void A(ResourceStateLogExpression expression, object value) => SetResultFromObject(expression, value);

            public void A(ResourceStateLogExpression expression, string propertyName) => RemoveMatching(expression, propertyName);

            public bool A(ResourceStateLogExpression expression, out LogExpressionBase.IExpressionValue value) => TryGetResult(expression, out value);

            public void A(ResourceStateLogExpression expression) => Remove(expression);
        }
    }
}
