/*
 * Represents one tally observation in a run log: its time, five descriptive strings, a numeric
 * value with its unit type, and a store of log expression results. The runtime constructor
 * evaluates the model's tally expressions into that store when the record is created, while the
 * plain constructor used for loading leaves it empty for the loader to fill. The owning
 * TallyObservationLog is attached on insertion and is needed for TimeOffset and for name-based
 * expression lookup. WriteTo writes the record for TallyObservationLog.Save.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using App.Elements;
using App.Experimentation;
using App.Expressions2;
using App.Expressions3;
using App.Facility;
using App.ResourceLocations;
using App.Storage;
using App.Tokens;
using AutoCompleteProviders;
using Csv;
using Dorvetec.DorvetecEnums;
using Dorvetec.Utils;
using GalteZa;

namespace Logs
{
    #region Source
#pragma warning disable 1591

    internal class TallyObservationRecord : ITallyObservationRecord, IRuntimeLogRecord, IExpressionEvaluator<TallyObservationLogExpression>
    {
        #region Constructors
        public TallyObservationRecord(DateTime time, string objectType, string objectName, string dataSource, string category, string dataItem, double value, UnitType unitType, ConversionContext sequence)
        {
            _observationTime = time;
            // Every string field goes through CsvEscaping.Intern with the caller's shared
            // ConversionContext.
            _objectType = CsvEscaping.Intern( objectType, sequence );
            _objectName = CsvEscaping.Intern( objectName, sequence );
            _dataSource = CsvEscaping.Intern( dataSource, sequence );
            _category = CsvEscaping.Intern( category, sequence );
            _dataItem = CsvEscaping.Intern( dataItem, sequence );
            _value = value;
            _unitType = unitType;
        }

        internal TallyObservationRecord(TokenRunSpace token, StatisticRunSpace statistic, DateTime time, string objectType, string objectName, string dataSource, string category, string dataItem, double value, UnitType unitType, TallyObservationLogExpressionList logExpressions, ObjectRunSpace runSpace, ConversionContext sequence)
            : this(time, objectType, objectName, dataSource, category, dataItem, value, unitType, sequence)
        {
            // The token is dropped when the run space context does not concern the object type,
            // and the statistic is dropped when it does not concern the object name. A null
            // runSpace makes both tests null, which does not equal false, so nothing is dropped.
            if (((ElementRunSpace)runSpace)?.GetRunSpaceContext().ConcernsObjectType() == false)
            {
                token = null;
            }
            if (((ElementRunSpace)runSpace)?.GetRunSpaceContext().ConcernsObjectName() == false)
            {
                statistic = null;
            }
            // Expressions are evaluated once, as StartTimeValue, against the token and statistic
            // after any clearing; the explicit casts throw InvalidCastException for objects of
            // other types.
            _expressionValueCaches.Evaluate(LogExpressionEvaluationType.StartTimeValue, logExpressions, runSpace, null, null, (IRunSpaceContext)token, (ElementRunSpace)statistic);
        }
        #endregion // Constructors
        /// <summary>
        /// Called from TallyObservationLog.InsertItem; a record that was never added to a log keeps
        /// a null owner.
        /// </summary>
        internal void SetOwner(TallyObservationLog owner)
        {
            _owner = owner;
        }

        [DisplayName("Time")]
        [Obfuscation(Exclude=true)]
        public DateTime Time
        {
            get { return _observationTime; }
        }

        [DisplayName("ObjectType")]
        [Obfuscation(Exclude = true)]
        public string ObjectType
        {
            get { return _objectType; }
        }

        [DisplayName("ObjectName")]
        [Obfuscation(Exclude = true)]
        public string ObjectName
        {
            get { return _objectName; }
        }

        [DisplayName("DataSource")]
        [Obfuscation(Exclude = true)]
        public string DataSource
        {
            get { return _dataSource; }
        }

        [DisplayName("Category")]
        [Obfuscation(Exclude = true)]
        public string Category
        {
            get { return _category; }
        }

        [DisplayName("DataItem")]
        [Obfuscation(Exclude = true)]
        public string DataItem
        {
            get { return _dataItem; }
        }

        /// <summary>
        /// Hours since the log's cached run start; for example, a start of 08:00 and an observation
        /// at 09:30 give 1.5. Returns 0 when there is no owner or the start time is still
        /// DateTime.MinValue.
        /// </summary>
        [ColumnOptions( Visible = false )]
        [Obfuscation( Exclude = true )]
        public double TimeOffset
        {
            get
            {
                if (( _owner == null )||( _owner.GetStartTime() == DateTime.MinValue ))
                {
                    return 0.0;
                }
                return ( _observationTime - _owner.GetStartTime() ).TotalHours;
            }
        }
        [Browsable( false )]
        public double TallyValue
        {
            get { return _value; }
        }
        [Browsable( false )]
        public UnitType Unit
        {
            get { return _unitType; }
        }
        [Browsable( false )]
        public LogExpressionResultStore<TallyObservationLogExpression, TallyObservationLogExpressionList> ExpressionValues
        {
            get
            {
                return _expressionValueCaches;
            }
        }
        public object GetExpressionValue(TallyObservationLogExpression expression, IUnitContext unitContext)
        {
            return _expressionValueCaches.GetValue(expression, unitContext, true);
        }
        /// <summary>
        /// Finds the column among the model's tally expressions by name, ignoring case, and returns
        /// null for unknown names. It needs an owner whose source runner has a model, and unlike
        /// GetExpressionValue it passes a null unit context.
        /// </summary>
        object IRuntimeLogRecord.GetLogExpressionValue(string columnName)
        {
            if (columnName == null)
                throw new ArgumentNullException("columnName");
            var logExpression = _owner.GetSource().GetModel().GetTallyObservationLogExpressions().Find(expr => String.Compare(expr.GetName(), columnName, true) == 0);
            if (logExpression == null)
            {
                return null;
            }
            return _expressionValueCaches.GetValue(logExpression, null, true);
        }

        /// <summary>
        /// This field order is the record layout inside TallyObservationLog.Save and must match
        /// what Load reads back. The unit type is written as Int32, and the expression values come
        /// last, written against the given expression list.
        /// </summary>
        internal void WriteTo(BinaryWriter logStreamWriter, TallyObservationLogExpressionList logExpressions)
        {
            logStreamWriter.Write(257);
            logStreamWriter.Write(_observationTime.ToBinary());
            logStreamWriter.Write(_objectType);
            logStreamWriter.Write(_objectName);
            logStreamWriter.Write(_dataSource);
            logStreamWriter.Write(_category);
            logStreamWriter.Write(_dataItem);
            logStreamWriter.Write(_value);
            logStreamWriter.Write((Int32)_unitType);
            _expressionValueCaches.WriteBinary(logStreamWriter, logExpressions);
        }

        /// <summary>
        /// Interface view of TallyValue, the raw value before any unit conversion.
        /// </summary>
        double ITallyObservationRecord.Value
        {
            get { return TallyValue; }
        }

        #region Source data
        private readonly DateTime _observationTime;
        private readonly string _objectType;
        private readonly string _objectName;
        private readonly string _dataSource;
        private readonly string _category;
        private readonly string _dataItem;
        private readonly double _value;
        private readonly UnitType _unitType;
        /// <summary>
        /// Created empty with each record and filled either by evaluation in the runtime
        /// constructor or by the loader.
        /// </summary>
        private readonly LogExpressionResultStore<TallyObservationLogExpression, TallyObservationLogExpressionList> _expressionValueCaches = new LogExpressionResultStore<TallyObservationLogExpression, TallyObservationLogExpressionList>();
        /// <summary>
        /// Not readonly because SetOwner assigns it after construction.
        /// </summary>
        private        TallyObservationLog _owner;
        #endregion // Source data
    } // class TallyObservationRecord
#pragma warning restore 1591

} // namespace Logs
#endregion
