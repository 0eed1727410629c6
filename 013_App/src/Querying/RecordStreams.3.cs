using System;
using System.Collections.Generic;
using Csv;

namespace Querying
{
    internal static partial class RecordStreams
    {
        /// <summary>
        /// Yields resource capacity records that pass the filter. When a copy stream is given, it
        /// is wrapped in a writer and passed on with each read; with none, null is passed on,
        /// although the inner overload's writer parameter is not marked nullable.
        /// </summary>
        static IEnumerable<BrideLin.DTO.ResourceCapacityRecordDTO> ReadConstraintRecords(System.IO.Stream stream, DateTime preLoadEventReplicationDateTime, Func<BrideLin.DTO.ResourceCapacityRecordDTO, bool> setObservationsFilter, System.IO.Stream? loadedBackStream=null)
        {
            System.IO.BinaryWriter? bw = null;
            if (loadedBackStream!= null)
                bw = new System.IO.BinaryWriter(loadedBackStream);

            // Iterator method: the writer and reader are created and disposed only when
            // enumeration starts and ends, not when this method is called. Disposing the
            // BinaryReader also closes the stream passed in, and disposing the writer closes the
            // copy stream; a using on a null writer is skipped.
            using (bw)
            using (System.IO.BinaryReader br = new(stream))
            foreach (var riDTO in ReadConstraintRecords(br, preLoadEventReplicationDateTime, setObservationsFilter, bw))
                yield return riDTO;

        }

        static IEnumerable<BrideLin.DTO.ResourceCapacityRecordDTO> ReadConstraintRecords(System.IO.BinaryReader br, DateTime preLoadEventReplicationDateTime, Func<BrideLin.DTO.ResourceCapacityRecordDTO, bool> setObservationsFilter, System.IO.BinaryWriter bw)
        {
                // A fresh context per enumeration: scenario start time, filter and string
                // translation belong to this one pass over the log.
                var context = new ResourceCapacityContext
                {
                    ScenarioStartTime = preLoadEventReplicationDateTime,
                    Filter = setObservationsFilter,
                    StringTranslator = new ConversionContext()
                };
                // The selector is built once and kept in a shared static slot; later calls of any
                // reader of this record type reuse it. The ??= check is not atomic, so two first
                // calls running at once may each build one.
                EnumeratorCache.ResourceCapacitySelector ??= new Resources.BinaryLogIO.RecordBuffer<BrideLin.DTO.ResourceCapacityRecordDTO>(EnumeratorCache.Instance.AppendExpressionValues);

                // Nothing is read from the log until the caller pulls the first record; stopping
                // early leaves the rest of the stream unread.
                foreach (var riDTO in Resources.BinaryLogIO.A<BrideLin.DTO.ResourceCapacityRecordDTO>(br, null,
                             new Resources.BinaryLogIO.ResourceRecordSource<BrideLin.DTO.ResourceCapacityRecordDTO>(context.CreateResourceCapacityRecord),
                             EnumeratorCache.ResourceCapacitySelector,
                             new Resources.BinaryLogIO.RecordWriter<BrideLin.DTO.ResourceCapacityRecordDTO>(context.Matches), bw))
                    yield return riDTO;
        }

        /// <summary>
        /// Same shape as the resource capacity reader, for periodic tally statistic records.
        /// </summary>
        static IEnumerable<BrideLin.DTO.PeriodicTallyStatisticRecordDTO> ReadConstraintRecords(System.IO.Stream stream, DateTime preLoadEventReplicationDateTime, Func<BrideLin.DTO.PeriodicTallyStatisticRecordDTO, bool> setObservationsFilter, System.IO.Stream? loadedBackStream=null)
        {
            System.IO.BinaryWriter? bw = null;
            if (loadedBackStream!= null)
                bw = new System.IO.BinaryWriter(loadedBackStream);
            using (bw)
            using (System.IO.BinaryReader br = new(stream))
            foreach (var ptsDTO in ReadConstraintRecords(br, preLoadEventReplicationDateTime, setObservationsFilter, bw))
                yield return ptsDTO;

        }

        static IEnumerable<BrideLin.DTO.PeriodicTallyStatisticRecordDTO> ReadConstraintRecords(System.IO.BinaryReader br, DateTime preLoadEventReplicationDateTime, Func<BrideLin.DTO.PeriodicTallyStatisticRecordDTO, bool> setObservationsFilter, System.IO.BinaryWriter bw)
        { 
                // New factory for each pass, so the filter and start time never carry over from
                // one call to the next.
                var context = new PeriodicTallyFactory
                {
                    ScenarioStartTime = preLoadEventReplicationDateTime,
                    Filter = setObservationsFilter,
                    StringTranslator = new ConversionContext()
                };
                // Shared tally selector, created on first use and kept for later calls.
                EnumeratorCache.PeriodicTallySelector ??= new Resources.BinaryLogIO.RecordBuffer<BrideLin.DTO.PeriodicTallyStatisticRecordDTO>(EnumeratorCache.Instance.AppendExpressionValues);

                foreach (var ptsDTO in Resources.BinaryLogIO.A<BrideLin.DTO.PeriodicTallyStatisticRecordDTO>(br, null,
                             new Resources.BinaryLogIO.TallyRecordSource<BrideLin.DTO.PeriodicTallyStatisticRecordDTO>(context.CreatePeriodicTallyRecord),
                             EnumeratorCache.PeriodicTallySelector,
                             new Resources.BinaryLogIO.RecordWriter<BrideLin.DTO.PeriodicTallyStatisticRecordDTO>(context.Matches), bw))
                    yield return ptsDTO;
        }


        /// <summary>
        /// Same shape as the other readers, for periodic state statistic records.
        /// </summary>
        static IEnumerable<BrideLin.DTO.PeriodicStateStatisticRecordDTO> ReadConstraintRecords(System.IO.Stream stream, DateTime preLoadEventReplicationDateTime, Func<BrideLin.DTO.PeriodicStateStatisticRecordDTO, bool> setObservationsFilter, System.IO.Stream? loadedBackStream=null)
        {
            System.IO.BinaryWriter? bw = null;
            if (loadedBackStream!= null)
                bw = new System.IO.BinaryWriter(loadedBackStream);

            using (bw)
            using (System.IO.BinaryReader br = new(stream))
            foreach (var ptsDTO in ReadConstraintRecords(br, preLoadEventReplicationDateTime, setObservationsFilter, bw))
                yield return ptsDTO;

        }

        static IEnumerable<BrideLin.DTO.PeriodicStateStatisticRecordDTO> ReadConstraintRecords(System.IO.BinaryReader br, DateTime preLoadEventReplicationDateTime, Func<BrideLin.DTO.PeriodicStateStatisticRecordDTO, bool> setObservationsFilter, System.IO.BinaryWriter bw)
        {
            var context = new PeriodicStateContext
            {
                ScenarioStartTime = preLoadEventReplicationDateTime,
                Filter = setObservationsFilter,
                StringTranslator = new ConversionContext()
            };
            // Shared state selector, created on first use and kept for later calls.
            EnumeratorCache.PeriodicStateSelector ??= new Resources.BinaryLogIO.RecordBuffer<BrideLin.DTO.PeriodicStateStatisticRecordDTO>(EnumeratorCache.Instance.AppendExpressionValues);

            foreach (var psDTO in Resources.BinaryLogIO.A<BrideLin.DTO.PeriodicStateStatisticRecordDTO>(br, null,
                         new Resources.BinaryLogIO.FilteredRecordSource<BrideLin.DTO.PeriodicStateStatisticRecordDTO>(context.CreatePeriodicStateRecord),
                         EnumeratorCache.PeriodicStateSelector,
                         new Resources.BinaryLogIO.RecordWriter<BrideLin.DTO.PeriodicStateStatisticRecordDTO>(context.Matches), bw))
                yield return psDTO;
        }
    }
}
