/*
 * Tracks transporter rides during a run and records them in a TransporterUsageLog. A ride is keyed
 * by run space, transporter and rider, and StartRecord creates its record and appends it to the
 * log. The update methods set ride times or context on the open record, and CompleteRecord sets
 * its end times and finalizes it. Finalizing fills any unset times, drops records whose start
 * equals their end, forgets the key, and checks the size cap. Once the log reaches the cap, all
 * start, update and completion calls are ignored and the callback fires once.
 */
using App.Containers;
using App.Definitions;
using App.Expressions2;
using App.Expressions3;
using App.Facility;
using App.Tables;
using App.Transporters;
using Csv;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Targets
{
    internal class TransporterUsageRecorder : ISimulationEndListener
    {
        public TransporterUsageRecorder(TransporterUsageLog usageLog, TransporterUsageLogExpressionList logExpressions, IUnitContext model, int maxNumberOfRidersInLog = Int32.MaxValue, Action maxLoggingActionTriggered = null)
        {
            m_usageLog = usageLog;
            m_logExpressions = logExpressions;
            m_model = model;
            m_maxNumberOfRidersInLog = maxNumberOfRidersInLog;
            m_maxLoggingActionTriggered = maxLoggingActionTriggered;
        }

        private readonly TransporterUsageLog m_usageLog;
        private readonly TransporterUsageLogExpressionList m_logExpressions;
        private readonly IUnitContext m_model;
        private readonly int m_maxNumberOfRidersInLog;
        private readonly Action m_maxLoggingActionTriggered;

        private bool m_loggingAllRiders = false;
        /// <summary>
        /// Holds only rides that are still open; a key is removed when its record is finalized.
        /// </summary>
        private Dictionary<Tuple<ObjectRunSpace, TransporterRunSpace, TravelingEntity>, TransporterRideRecord> m_riders = new Dictionary<Tuple<ObjectRunSpace, TransporterRunSpace, TravelingEntity>, TransporterRideRecord>();

        /// <summary>
        /// If a record is already open for the same key, it is finalized at creationTime before the
        /// new record replaces it.
        /// </summary>
        public void StartRecord(ObjectRunSpace runSpace, TransporterRunSpace transporter, TravelingEntity rider, int riderNodeId, DateTime creationTime, ConversionContext execution)
        {
            if (m_loggingAllRiders)
                return;

            var key = new Tuple<ObjectRunSpace, TransporterRunSpace, TravelingEntity>(runSpace, transporter, rider);

            TransporterRideRecord log;
            if (m_riders.TryGetValue(key, out log))
            {
                RidersMatchesBehaviorStateInternal(key, creationTime);
            }

            log = new TransporterRideRecord(transporter, rider, riderNodeId, runSpace, creationTime, m_logExpressions, execution);
            m_usageLog.Add(log);
            m_riders[key] = log;
        }

        public void UpdateRideTime(ObjectRunSpace runSpace, TransporterRunSpace transporter, TravelingEntity rider, DateTime time)
        {
            if (m_loggingAllRiders)
                return;

            var key = new Tuple<ObjectRunSpace, TransporterRunSpace, TravelingEntity>(runSpace, transporter, rider);

            TransporterRideRecord log;
            // Updates for keys with no open record are silently ignored.
            if (m_riders.TryGetValue(key, out log))
            {
                log.SetStartRideTime(time);
            }
        }

        public void UpdateWithContext(ObjectRunSpace runSpace, TransporterRunSpace transporter, TravelingEntity rider, ConversionContext execution)
        {
            if (m_loggingAllRiders)
                return;

            var key = new Tuple<ObjectRunSpace, TransporterRunSpace, TravelingEntity>(runSpace, transporter, rider);

            TransporterRideRecord log;
            if (m_riders.TryGetValue(key, out log))
            {
                log.UpdateFor(rider, execution);
            }
        }

        public void EndRide(ObjectRunSpace runSpace, TransporterRunSpace transporter, TravelingEntity rider, DateTime time)
        {
            if (m_loggingAllRiders)
                return;

            var key = new Tuple<ObjectRunSpace, TransporterRunSpace, TravelingEntity>(runSpace, transporter, rider);

            TransporterRideRecord log;
            if (m_riders.TryGetValue(key, out log))
            {
                log.SetEndRideTime(time);
            }
        }

        public void CompleteRecord(ObjectRunSpace runSpace, TransporterRunSpace transporter, TravelingEntity rider, DateTime time)
        {
            if (m_loggingAllRiders)
                return;

            var key = new Tuple<ObjectRunSpace, TransporterRunSpace, TravelingEntity>(runSpace, transporter, rider);

            TransporterRideRecord log;
            if (m_riders.TryGetValue(key, out log))
            {
                log.SetEndTimes(time, m_logExpressions, runSpace, transporter, rider);

                RidersMatchesBehaviorStateInternal(key, time);

            }
        }

        /// <summary>
        /// Does not check the logging cap flag, so open rides are handled even after logging
        /// stopped. Returns whether any rides were open.
        /// </summary>
        public bool NotifySimulationEnded(DateTime time, ConversionContext execution)
        {
            // Sorting by record start time, then transporter and rider display names, gives the
            // new records a fixed order in the log.
            var newStateRiders = m_riders.OrderBy(p => p.Value.StartTime).ThenBy(p => p.Key.Item2.DisplayName).ThenBy(p => p.Key.Item3.DisplayName).ToArray();

            foreach (var newRider in newStateRiders)
            {
                // The old record is finalized at the end time, and the record returned by
                // RiderBehaviorStateChanged is appended and stays open under the same key.
                var newLog = newRider.Value.RiderBehaviorStateChanged(time, execution);
                RidersMatchesBehaviorStateInternal(newRider.Key, time);
                m_usageLog.Add(newLog);
                m_riders[newRider.Key] = newLog;
            }

            return newStateRiders.Length > 0;
        }

        /// <summary>
        /// DateTime.MaxValue marks a time that was never set, and each such time is set to the
        /// given time. Example: finalizing at 10:05 a record whose StartRideTime is unset sets it
        /// to 10:05.
        /// </summary>
        private void RidersMatchesBehaviorStateInternal(Tuple<ObjectRunSpace, TransporterRunSpace, TravelingEntity> key, DateTime time)
        {
            if (m_riders.TryGetValue(key, out var log))
            {
                if (log.StartRideTime == DateTime.MaxValue)
                    log.SetStartRideTime(time);
                if (log.EndRideTime == DateTime.MaxValue)
                    log.SetEndRideTime(time);
                if (log.EndTime == DateTime.MaxValue)
                    log.SetEndTimes(time, m_logExpressions, key.Item1, key.Item2, key.Item3);

                // Records whose start and end times coincide are dropped from the log
                if (log.StartTime == log.EndTime)
                {
                    // The record is located by reference, because equal-looking records may exist.
                    var index = SequenceHelper.FindIndex<TransporterRideRecord>(m_usageLog, p => p == log);
                    if (index != -1)
                        m_usageLog.RemoveAt(index);
                }

                m_riders.Remove(key);
            }

            // The cap is checked on every finalization, even when the key had no open record.
            // Example: with a cap of 100, once the log holds 100 records logging stops. Setting
            // the flag before the callback keeps the callback to a single invocation.
            if (m_usageLog.Count >= m_maxNumberOfRidersInLog && !m_loggingAllRiders)
            {
                m_loggingAllRiders = true;
                m_maxLoggingActionTriggered?.Invoke();
            }
        }
    }
}
