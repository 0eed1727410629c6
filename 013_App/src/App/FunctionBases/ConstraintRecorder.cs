/*
 * Opens and closes constraint records for entities during a run and keeps the shared log list in
 * step with them. CreateRecord builds a record from the entity's current station or location,
 * appends it to the list and remembers the entity and location it came from. EndRecord closes the
 * record with that remembered context, removes it from the list if it had no duration, and forgets
 * the context. At simulation end, every record still open is closed at the end time and replaced
 * by an open copy that starts there.
 */
namespace App.FunctionBases
{
    using App.Containers;
    using App.Expressions2;
    using App.Expressions3;
    using App.Facility;
    using Csv;
    using Logs;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    class ConstraintRecorder : ISimulationEndListener
    {
        private readonly ConstraintLogList events;
        private readonly ConstraintExpressionList translator;
        private readonly IUnitContext modelForUnits;
        /// <summary>
        /// Records are keys by reference, since ConstraintRecord does not override equality; an
        /// entry exists only while its record is open.
        /// </summary>
        private Dictionary<ConstraintRecord, RecordSource> cachedConstraintMetadata = new Dictionary<ConstraintRecord, RecordSource>();

        public ConstraintRecorder(ConstraintLogList events, ConstraintExpressionList translator, IUnitContext modelForUnits)
        {
            this.events = events;
            this.translator = translator;
            this.modelForUnits = modelForUnits;
        }

        public ConstraintRecord CreateRecord(TravelingEntity entity, int taskId, string constraintType,
            string constraintItemId, string constraintItemName, string constraintDescription, DateTime timeWaited, ConversionContext parentTranslationProvider)
        {
            if (entity != null)
            {
                // At a station, the location is the station's parent run space and the station's
                // display name is recorded; otherwise the entity's current location parent is used
                // and the station is null.
                ObjectRunSpace location = entity.CurrentStation() != null ? entity.CurrentStation().ParentObjectRunSpace2 : entity.CurrentLocationParent;

                var created = new ConstraintRecord(entity, taskId, location, entity.CurrentStation() != null ? entity.CurrentStation().DisplayName : null, constraintType, constraintItemId, constraintItemName, constraintDescription, timeWaited, translator, parentTranslationProvider);
                events.Add(created);
                cachedConstraintMetadata.Add(created, new RecordSource
                {
                    Entity = entity,
                    Location = location
                });
                return created;
            }

            // A null entity creates nothing and logs nothing.
            return null;
        }

        public void EndRecord(ConstraintRecord constraintRecord, DateTime endTimeValue)
        {
            var constraintState = constraintRecord;
            if (constraintState != null)
            {
                cachedConstraintMetadata.TryGetValue(constraintRecord, out var cachedMetadata);
                if (!constraintRecord.TryEnd(endTimeValue, translator, cachedMetadata.Location, cachedMetadata.Entity))
                {
                    // this removes the constraint from the entity constraint series because that has no duration
                    int recordIndex = SequenceHelper.A<ConstraintRecord>(events, c => ReferenceEquals(c, constraintRecord));
                    // The search is by reference, so only this exact record is removed.
                    if (recordIndex != -1)
                    {
                        events.RemoveAt(recordIndex);
                    }
                }

                // remove the cache no matter what
                cachedConstraintMetadata.Remove(constraintRecord);
            }
        }

        public bool NotifySimulationEnded(DateTime simulationEndTime, ConversionContext translationProvider)
        {
            // Entries are first copied into a sorted array because the loop adds to and removes
            // from the dictionary; sorting by start, entity and item keeps the appended copies in
            // a fixed order.
            var entries = cachedConstraintMetadata.Select(x => x).OrderBy(x => x.Key.StartTime).ThenBy(x => x.Key.ConstrainedEntityName).ThenBy(x => x.Key.ConstraintItem).ToArray();
            foreach (var kvp in entries)
            {
                // The copy is taken before EndRecord: a record open since 10:00 with the run
                // ending at 12:00 becomes 10:00 to 12:00 with an open copy from 12:00, while a
                // record opened at 12:00 itself is dropped by EndRecord but its copy is still
                // added.
                var constraintCompleted = kvp.Key.WithStartTime(simulationEndTime, translationProvider);
                EndRecord(kvp.Key, simulationEndTime);
                events.Add(constraintCompleted);
                // The copy takes the closed record's place in the cache with its entity and
                // location, so a later simulation end closes the copy and not the closed record.
                cachedConstraintMetadata.Add(constraintCompleted, kvp.Value);
            }
            // True when any record was still open.
            return entries.Length > 0;
        }

        struct RecordSource
        {
            internal ObjectRunSpace Entity;
            internal ObjectRunSpace Location;
        }
    }
}
