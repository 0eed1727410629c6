using System;
using System.Collections.Generic;
using System.Linq;
using App.Elements;
using App.Expressions2;
using App.Expressions3;
using App.Facility;
using Csv;
using Logs;
using Dorvetec.DorvetecEnums;

namespace App.FunctionBases
{
    /// <summary>
    /// Turns a stream of state changes into time windows. Each change ends the observable's
    /// previous record and starts a new open one.
    /// </summary>
    class StateRecorder : ISimulationEndListener
    {
        public StateRecorder(StateLog pTable, StateObservationLogExpressionList pRuntimeLogExpressions, IUnitContext pElement)
        {
            _log = pTable;
            _expressions = pRuntimeLogExpressions;
            _element = pElement;
        }

        private readonly StateLog _log;

        private readonly StateObservationLogExpressionList _expressions;

        private readonly IUnitContext _element;

        /// <summary>
        /// Keyed by the observable. The event is kept along with the record so that
        /// NotifySimulationEnded can pass it to SetEnd when it closes leftover records.
        /// </summary>
        private Dictionary<ElementRunSpace, Tuple<StateRecord, ObjectRunSpace>> _openRecords = new Dictionary<ElementRunSpace, Tuple<StateRecord, ObjectRunSpace>>();

        public void Record(ObjectRunSpace pDorvetecEvent, DateTime eventTimeStamp, ElementRunSpace observableValue, string objectType, string objectName, string displayName, string category, string itemName, double level, double rate, double acceleration, UnitType units, string stringValue, ConversionContext pSeed, string displayCategory)
        {
            Tuple<StateRecord, ObjectRunSpace> recordAndEvent;
            // Each observable has at most one open record. A new observation first closes the
            // previous one at this timestamp, so consecutive records for an observable never
            // overlap.
            if (_openRecords.TryGetValue(observableValue, out recordAndEvent))
            {
                recordAndEvent.Item1.SetEnd(eventTimeStamp, _expressions, pDorvetecEvent);
                _openRecords.Remove(observableValue);
            }
            // DateTime.MaxValue marks the record as open. HasEndTime, DisplayableEndTime and the
            // duration column treat that value as having no end yet.
            StateRecord record = new StateRecord(eventTimeStamp, DateTime.MaxValue, objectType, objectName, displayName, category, itemName, level, rate, acceleration, units, stringValue, _expressions, pDorvetecEvent, pSeed, displayCategory);
            recordAndEvent = new Tuple<StateRecord, ObjectRunSpace>(record, pDorvetecEvent);
            _openRecords[observableValue] = recordAndEvent;
            // The record goes into the log while it is still open. A later SetEnd changes the same
            // instance that the grid is already showing.
            _log.Add(record);
        }

        public bool NotifySimulationEnded(DateTime runEndedTime, ConversionContext seed)
        {
            // Records still open at run end are closed in start-time order, with display name
            // breaking ties, so they are closed in a repeatable order. The
            // array is taken first because the loop removes entries from _openRecords.
            var allRemaining = _openRecords.OrderBy(i => i.Value.Item1.StartTime).ThenBy(i => i.Key.DisplayName).ToArray();
            foreach (var keyValuePairs in allRemaining)
            {
                var record = keyValuePairs.Value.Item1;
                var sourceEvent = keyValuePairs.Value.Item2;
                // The open entry is closed at runEndedTime; no new record is opened.
                record.SetEnd(runEndedTime, _expressions, sourceEvent);
                _openRecords.Remove(keyValuePairs.Key);
            }
            // Returns true only when at least one record was still open at the end of the run.
            return allRemaining.Length > 0;
        }
    }
}
