/*
 * Feeds periodic statistic rows produced during a run into a PeriodicStatisticLog. Each record is
 * built with the configured expression collection, so its expression columns are worked out as
 * soon as the row is created.
 */
namespace App.FunctionBases {
    using App.Experimentation;
    using App.Facility;
    using Logs;
    using App.Expressions2;
    using App.Expressions3;
    using Dorvetec;
    using Dorvetec.DorvetecEnums;
    using GalteZa;
    using System;
    using Csv;

    internal class PeriodicStatisticLoader : ISimulationEndListener {
        private readonly PeriodicStatisticLog log;
        private readonly PeriodicOutputStatisticLogExpressionCollection expressions;
        private readonly IUnitContext unitContext;

        public PeriodicStatisticLoader(PeriodicStatisticLog log, PeriodicOutputStatisticLogExpressionCollection expressions, IUnitContext unitContext) {
            this.log = log;
            this.expressions = expressions;
            this.unitContext = unitContext;
        }

        public void AddRecord(ObjectRunSpace runSpace, string timePeriod, DateTime startTime, DateTime endTime, string objectType, string objectName, string dataSource, string category, string dataItem, double startValue, double endValue, UnitType units, ConversionContext context) {
            // Passing the expressions and run space selects the record constructor that evaluates
            // every expression once, right away. Add then makes the log the record's owner.
            this.log.Add(new PeriodicStatisticRecord(timePeriod, startTime, endTime, objectType, objectName, dataSource, category, dataItem, startValue, endValue, units, this.expressions, runSpace, context));
        }

        public bool NotifySimulationEnded(DateTime endTime, ConversionContext context) {
            // Does no work when the simulation ends and always returns false.
            return false;
        }
    }
}
