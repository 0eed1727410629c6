/*
 * Feeds periodic tally results into a PeriodicTallyLog while a run is in progress. Each AddRecord
 * call builds one record through the constructor that also evaluates the exported log expressions
 * against the given run space, and then appends that record to the target log. The
 * end-of-simulation notification does no work.
 */
using System;
using App.Expressions3;
using App.Facility;
using Dorvetec.DorvetecEnums;
using Logs;
using Csv;

namespace LogSinks
{
    class PeriodicTallyRecordSink : App.Expressions2.ISimulationEndListener
    {
        /// <summary>
        /// The log that every new record is appended to; the sink does not own its lifetime.
        /// </summary>
        private readonly PeriodicTallyLog target;

        /// <summary>
        /// The expression set evaluated for each record as it is created.
        /// </summary>
        private readonly PeriodicTallyLogExpressions exportedExpressions;

        private readonly IUnitContext? unitDisplayOptions;

        public PeriodicTallyRecordSink(PeriodicTallyLog target, PeriodicTallyLogExpressions exportedExpressions, IUnitContext? unitDisplayOptions)
        {
            this.target = target;
            this.exportedExpressions = exportedExpressions;
            this.unitDisplayOptions = unitDisplayOptions;
        }

        public void AddRecord(ObjectRunSpace evaluationContext, String TimePeriod, DateTime StartTime, DateTime EndTime, String ObjectType, String ObjectName, String DataSource, String Category, String DataItem, int Observations, double Average, double Minimum, double Maximum, UnitType UnitType, ConversionContext errCtx)
        {
            // Uses the evaluating record constructor, so expression values are fixed at this
            // moment from evaluationContext and do not need the run space later.
            target.Add(new PeriodicTallyRecord(TimePeriod,
                    StartTime,
                    EndTime,
                    ObjectType,
                    ObjectName,
                    DataSource,
                    Category,
                    DataItem,
                    Observations,
                    Average,
                    Minimum,
                    Maximum,
                    UnitType,
                    exportedExpressions,
                    evaluationContext,
                    errCtx));
        }

        public bool NotifySimulationEnded(DateTime simEndTime, ConversionContext errCtx)
        {
            // Nothing is buffered, so there is nothing to flush at the end; false is returned.
            return false;
        }
    }
}
