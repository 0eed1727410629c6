/*
 * Receives tally observations during a run and turns each one into a TallyObservationRecord that
 * is appended to the owning TallyObservationLog. The log expression list goes along with each
 * record so that the record evaluates its expressions when it is built.
 */
using System;
using App.Expressions2;
using App.Expressions3;
using App.Facility;
using App.Storage;
using App.Tokens;
using Csv;
using Logs;
using Dorvetec.DorvetecEnums;

namespace App.FunctionBases
{
    #region Source
#pragma warning disable 1591

    /// <summary>
    /// Provides ability to write tallies during experiment run.
    /// </summary>
    internal class TallyRecordSink : ISimulationEndListener
    {
        #region Constructors
        /// <summary>
        /// All three references are stored as given with no null checks, so a null owner fails with
        /// NullReferenceException only once AddRecord runs.
        /// </summary>
        public TallyRecordSink(TallyObservationLog owner, TallyObservationLogExpressionList logExpressions, IUnitContext unitContext)
        {
            _owner = owner;
            _logExpressions = logExpressions;
            _unitContext = unitContext;
        }
        #endregion // Constructors
        /// <summary>
        /// Arguments go to the record constructor in the same order; that constructor may clear the
        /// token or statistic, depending on the run space context, before it evaluates expressions.
        /// </summary>
        public void AddRecord(ObjectRunSpace runSpace, TokenRunSpace token, StatisticRunSpace statistic, DateTime time, string objectType, string objectName, string dataSource, string category, string dataItem, double value, UnitType dataOutputUnitType
                                , ConversionContext sequence)
        {
            _owner.Add(new TallyObservationRecord(token, statistic, time, objectType, objectName, dataSource, category, dataItem, value, dataOutputUnitType, _logExpressions, runSpace, sequence));
        }
        /// <summary>
        /// Takes no action at simulation end and always returns false.
        /// </summary>
        public bool NotifySimulationEnded(DateTime timeOfRun, ConversionContext sequence)
        {
            return false;
        }
        #region Source data
        private readonly TallyObservationLog _owner;
        private readonly TallyObservationLogExpressionList _logExpressions;
        private readonly IUnitContext _unitContext;
        #endregion // Source data
    } // class TallyRecordSink

#pragma warning restore 1591
} // namespace App.FunctionBases
#endregion
