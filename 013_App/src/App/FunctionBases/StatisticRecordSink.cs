/*
 * Turns each periodic state statistic that the simulation produces into a record and appends it to
 * one log. Every record is built against the shared expression collection and the current run
 * space. Nothing happens when the simulation ends.
 */
using System;
using App.Expressions2;
using App.Expressions3;
using App.Facility;
using Csv;
using Logs;

namespace App.FunctionBases
{
    internal class StatisticRecordSink : ISimulationEndListener
    {
        private readonly PeriodicStateStatisticLog _log;
        private readonly PeriodicStateLogExpressions _expressions;
        private readonly IUnitContext _units;
        
        public StatisticRecordSink(PeriodicStateStatisticLog log, PeriodicStateLogExpressions expressions, IUnitContext units)
        {
            _log = log;
            _expressions = expressions;
            _units = units;
        }
        
        public void AddRecord(ObjectRunSpace runSpace, string timePeriod, DateTime startTime, DateTime endTime, string objectType, string objectName, string dataSource, string category, string dataItem, double startValue, double endValue, double average, double minimum, double maximum, Dorvetec.DorvetecEnums.UnitType units, ConversionContext context)
        {
            // This record constructor evaluates every log expression against runSpace right away.
            // AddRecord must therefore be called while that run space still holds the values for
            // this period.
            _log.Add(new PeriodicStateStatisticRecord(timePeriod, startTime, endTime, objectType, objectName, dataSource, category, dataItem, startValue, endValue, average, minimum, maximum, units, _expressions, runSpace, context));
        }
        
        public bool NotifySimulationEnded(DateTime endTime, ConversionContext context)
        {
            // The sink has no work to do at the end of a run, so it only returns false.
            return false;
        }
    }
}
