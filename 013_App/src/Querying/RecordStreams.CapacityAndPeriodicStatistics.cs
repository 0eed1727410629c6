/*
 * Reads records of several resource and statistic types from binary log streams, giving each type
 * a Stream form and a BinaryReader form of a private GetRecordsFromStream extension. Stream forms
 * wrap the stream in a BinaryReader, either through ReadFromStream or through the Stream overloads
 * of ReadConstraintRecords, and hand it to the reader form with no writer. Reader forms build a
 * per-call factory or context holding the start time, the caller's filter and a fresh
 * ConversionContext, then pass its create and match methods to Resources.BinaryLogIO.A or
 * ReadRecords. Capacity, periodic tally and periodic state reads also share a record buffer kept
 * in EnumeratorCache, built on first use. Iterator-based forms read nothing until enumerated.
 */
using System;
using System.Collections.Generic;
using Csv;

namespace Querying
{
    internal static partial class RecordStreams
    {
        /// <summary>
        /// Stream form for capacity records. A writer over loadedBackStream is built only when one
        /// is given; a using on a null bw is allowed and does nothing, so the no-copy path needs no
        /// separate branch. As an iterator, the reader and writer are created only at the first
        /// MoveNext. Disposing them when enumeration ends, or when the caller stops early and
        /// disposes the enumerator, closes both stream and loadedBackStream, since neither is
        /// opened with leaveOpen.
        /// </summary>
        static IEnumerable<BrideLin.DTO.ResourceCapacityRecordDTO> ReadConstraintRecords(System.IO.Stream stream, DateTime preLoadEventReplicationDateTime, Func<BrideLin.DTO.ResourceCapacityRecordDTO, bool> setObservationsFilter, System.IO.Stream? loadedBackStream=null)
        {
            System.IO.BinaryWriter? bw = null;
            if (loadedBackStream!= null)
                bw = new System.IO.BinaryWriter(loadedBackStream);

            // The nested usings dispose br first and then bw, after the last record has been
            // yielded.
            using (bw)
            using (System.IO.BinaryReader br = new(stream))
            foreach (var riDTO in ReadConstraintRecords(br, preLoadEventReplicationDateTime, setObservationsFilter, bw))
                yield return riDTO;

        }

        /// <summary>
        /// Reader form shared by the capacity Stream form and the capacity GetRecordsFromStream
        /// reader overload. bw is null whenever the Stream form got no loadedBackStream. The
        /// context lives for this one enumeration, and a new ConversionContext each call means no
        /// translation state carries over from an earlier read.
        /// </summary>
        static IEnumerable<BrideLin.DTO.ResourceCapacityRecordDTO> ReadConstraintRecords(System.IO.BinaryReader br, DateTime preLoadEventReplicationDateTime, Func<BrideLin.DTO.ResourceCapacityRecordDTO, bool> setObservationsFilter, System.IO.BinaryWriter bw)
        {
                var context = new ResourceCapacityContext
                {
                    ScenarioStartTime = preLoadEventReplicationDateTime,
                    Filter = setObservationsFilter,
                    StringTranslator = new ConversionContext()
                };
                // The selector is a static in EnumeratorCache and is assigned here only when null.
                // The first capacity read builds it around the shared AppendExpressionValues, and
                // later reads reuse that same instance.
                EnumeratorCache.ResourceCapacitySelector ??= new Resources.BinaryLogIO.RecordBuffer<BrideLin.DTO.ResourceCapacityRecordDTO>(EnumeratorCache.Instance.AppendExpressionValues);

                // The context's create and match methods are wrapped in the delegate types A
                // takes, and bw is passed through unchanged. Each record is yielded as A produces
                // it, so the caller sees records while the stream is still being read, and the
                // Stream form's usings stay open until the caller is done.
                foreach (var riDTO in Resources.BinaryLogIO.A<BrideLin.DTO.ResourceCapacityRecordDTO>(br, null,
                             new Resources.BinaryLogIO.ResourceRecordSource<BrideLin.DTO.ResourceCapacityRecordDTO>(context.CreateResourceCapacityRecord),
                             EnumeratorCache.ResourceCapacitySelector,
                             new Resources.BinaryLogIO.RecordWriter<BrideLin.DTO.ResourceCapacityRecordDTO>(context.Matches), bw))
                    yield return riDTO;
        }

        /// <summary>
        /// Periodic tally counterpart of the capacity Stream form, with the same optional copy
        /// stream and the same disposal on completion or early stop.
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

        /// <summary>
        /// Periodic tally counterpart of the capacity reader form; only the factory type, the
        /// source wrapper and the cached selector differ.
        /// </summary>
        static IEnumerable<BrideLin.DTO.PeriodicTallyStatisticRecordDTO> ReadConstraintRecords(System.IO.BinaryReader br, DateTime preLoadEventReplicationDateTime, Func<BrideLin.DTO.PeriodicTallyStatisticRecordDTO, bool> setObservationsFilter, System.IO.BinaryWriter bw)
        { 
                var context = new PeriodicTallyFactory
                {
                    ScenarioStartTime = preLoadEventReplicationDateTime,
                    Filter = setObservationsFilter,
                    StringTranslator = new ConversionContext()
                };
                // Built once and then reused by every later periodic tally read, as with the
                // capacity selector.
                EnumeratorCache.PeriodicTallySelector ??= new Resources.BinaryLogIO.RecordBuffer<BrideLin.DTO.PeriodicTallyStatisticRecordDTO>(EnumeratorCache.Instance.AppendExpressionValues);

                // Records come from PeriodicTallyFactory.CreatePeriodicTallyRecord through a
                // TallyRecordSource, and are yielded one by one.
                foreach (var ptsDTO in Resources.BinaryLogIO.A<BrideLin.DTO.PeriodicTallyStatisticRecordDTO>(br, null,
                             new Resources.BinaryLogIO.TallyRecordSource<BrideLin.DTO.PeriodicTallyStatisticRecordDTO>(context.CreatePeriodicTallyRecord),
                             EnumeratorCache.PeriodicTallySelector,
                             new Resources.BinaryLogIO.RecordWriter<BrideLin.DTO.PeriodicTallyStatisticRecordDTO>(context.Matches), bw))
                    yield return ptsDTO;
        }


        /// <summary>
        /// Periodic state counterpart of the capacity Stream form; the variable names match the
        /// tally form, but the records are PeriodicStateStatisticRecordDTO.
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

        /// <summary>
        /// Periodic state reader form; unlike the capacity and tally forms, it wraps its create
        /// method in a FilteredRecordSource.
        /// </summary>
        static IEnumerable<BrideLin.DTO.PeriodicStateStatisticRecordDTO> ReadConstraintRecords(System.IO.BinaryReader br, DateTime preLoadEventReplicationDateTime, Func<BrideLin.DTO.PeriodicStateStatisticRecordDTO, bool> setObservationsFilter, System.IO.BinaryWriter bw)
        {
            var context = new PeriodicStateContext
            {
                ScenarioStartTime = preLoadEventReplicationDateTime,
                Filter = setObservationsFilter,
                StringTranslator = new ConversionContext()
            };
            // Shared periodic state buffer, created only when the static is still null.
            EnumeratorCache.PeriodicStateSelector ??= new Resources.BinaryLogIO.RecordBuffer<BrideLin.DTO.PeriodicStateStatisticRecordDTO>(EnumeratorCache.Instance.AppendExpressionValues);

            // Records are yielded as A produces them, so bw, when given, is used while enumeration
            // runs.
            foreach (var psDTO in Resources.BinaryLogIO.A<BrideLin.DTO.PeriodicStateStatisticRecordDTO>(br, null,
                         new Resources.BinaryLogIO.FilteredRecordSource<BrideLin.DTO.PeriodicStateStatisticRecordDTO>(context.CreatePeriodicStateRecord),
                         EnumeratorCache.PeriodicStateSelector,
                         new Resources.BinaryLogIO.RecordWriter<BrideLin.DTO.PeriodicStateStatisticRecordDTO>(context.Matches), bw))
                yield return psDTO;
        }

        /// <summary>
        /// The reader of each record type in the extension form the public readers call: the stream
        /// form wraps the stream in a reader, which closes it when enumeration ends, and copies nothing.
        /// </summary>
        private static IEnumerable<T> ReadFromStream<T>(System.IO.Stream stream, Func<System.IO.BinaryReader, IEnumerable<T>> read)
        {
            // read is called only inside the iterator, so any factory it builds is created at the
            // first MoveNext, not when the sequence is returned. The reader, and with it the
            // stream, is closed when enumeration ends or is abandoned.
            using (System.IO.BinaryReader br = new(stream))
            foreach (var record in read(br))
                yield return record;
        }

        /// <summary>
        /// Stream forms built on ReadFromStream pass a null writer to their reader form, so records
        /// are read without being copied to another stream.
        /// </summary>
        private static IEnumerable<BrideLin.DTO.ResourceUsageRecordDTO> GetRecordsFromStream(this System.IO.Stream stream, DateTime startTime, Func<BrideLin.DTO.ResourceUsageRecordDTO, bool> filter)
            => ReadFromStream(stream, br => br.GetRecordsFromStream(startTime, filter, null));

        /// <summary>
        /// The argument order differs from this signature: null goes third and the filter fourth in
        /// ReadResourceUsageRecords.
        /// </summary>
        private static IEnumerable<BrideLin.DTO.ResourceUsageRecordDTO> GetRecordsFromStream(this System.IO.BinaryReader reader, DateTime startTime, Func<BrideLin.DTO.ResourceUsageRecordDTO, bool> filter, System.IO.BinaryWriter writer)
            => ReadResourceUsageRecords(reader, startTime, null, filter, writer);

        private static IEnumerable<BrideLin.DTO.ResourceStateRecordDTO> GetRecordsFromStream(this System.IO.Stream stream, DateTime startTime, Func<BrideLin.DTO.ResourceStateRecordDTO, bool> filter)
            => ReadFromStream(stream, br => br.GetRecordsFromStream(startTime, filter, null));

        /// <summary>
        /// Not an iterator: the factory is built at call time and A's result is returned as is, so
        /// any deferral depends on A. Unlike the capacity and periodic forms, it passes the method
        /// groups and AppendExpressionValues directly rather than wrapped delegates and a cached
        /// buffer.
        /// </summary>
        private static IEnumerable<BrideLin.DTO.ResourceStateRecordDTO> GetRecordsFromStream(this System.IO.BinaryReader reader, DateTime startTime, Func<BrideLin.DTO.ResourceStateRecordDTO, bool> filter, System.IO.BinaryWriter writer)
        {
            var factory = new ResourceStateFactory { ScenarioStartTime = startTime, Filter = filter, StringTranslator = new ConversionContext() };
            return Resources.BinaryLogIO.A<BrideLin.DTO.ResourceStateRecordDTO>(reader, null,
                factory.CreateResourceStateRecord,
                EnumeratorCache.Instance.AppendExpressionValues,
                factory.Matches, writer);
        }

        /// <summary>
        /// Relies on the default null loadedBackStream, so nothing is copied while reading.
        /// </summary>
        private static IEnumerable<BrideLin.DTO.ResourceCapacityRecordDTO> GetRecordsFromStream(this System.IO.Stream stream, DateTime startTime, Func<BrideLin.DTO.ResourceCapacityRecordDTO, bool> filter)
            => ReadConstraintRecords(stream, startTime, filter);

        private static IEnumerable<BrideLin.DTO.ResourceCapacityRecordDTO> GetRecordsFromStream(this System.IO.BinaryReader reader, DateTime startTime, Func<BrideLin.DTO.ResourceCapacityRecordDTO, bool> filter, System.IO.BinaryWriter writer)
            => ReadConstraintRecords(reader, startTime, filter, writer);

        /// <summary>
        /// Forwards to the ReadConstraintRecords overload for transporter usage records with an
        /// explicit null copy stream. The state observation, tally observation, task and task state
        /// forms below follow the same pattern.
        /// </summary>
        private static IEnumerable<BrideLin.DTO.TransporterUsageRecordDTO> GetRecordsFromStream(this System.IO.Stream stream, DateTime startTime, Func<BrideLin.DTO.TransporterUsageRecordDTO, bool> filter)
            => ReadConstraintRecords(stream, startTime, filter, null);

        private static IEnumerable<BrideLin.DTO.TransporterUsageRecordDTO> GetRecordsFromStream(this System.IO.BinaryReader reader, DateTime startTime, Func<BrideLin.DTO.TransporterUsageRecordDTO, bool> filter, System.IO.BinaryWriter writer)
            => ReadConstraintRecords(reader, startTime, filter, writer);

        /// <summary>
        /// The constructor argument -2 is passed as given. The returned object is itself the
        /// sequence, so when the stream is read and closed depends on PagedConstraintRecords, not
        /// on ReadFromStream.
        /// </summary>
        private static IEnumerable<BrideLin.DTO.ConstraintRecordDTO> GetRecordsFromStream(this System.IO.Stream stream, DateTime startTime, Func<BrideLin.DTO.ConstraintRecordDTO, bool> filter)
            => new PagedConstraintRecords(-2) { ReadStreamSource = stream, StartTime = startTime, Filter = filter };

        /// <summary>
        /// The reader form uses a different type, ConstraintRecordStream, which holds both the
        /// reader and the writer. It takes the same -2 constructor argument as the Stream form.
        /// </summary>
        private static IEnumerable<BrideLin.DTO.ConstraintRecordDTO> GetRecordsFromStream(this System.IO.BinaryReader reader, DateTime startTime, Func<BrideLin.DTO.ConstraintRecordDTO, bool> filter, System.IO.BinaryWriter writer)
            => new ConstraintRecordStream(-2) { ReaderSource = reader, WriterSource = writer, StartTime = startTime, Filter = filter };

        private static IEnumerable<BrideLin.DTO.StateObservationRecordDTO> GetRecordsFromStream(this System.IO.Stream stream, DateTime startTime, Func<BrideLin.DTO.StateObservationRecordDTO, bool> filter)
            => ReadConstraintRecords(stream, startTime, filter, null);

        private static IEnumerable<BrideLin.DTO.StateObservationRecordDTO> GetRecordsFromStream(this System.IO.BinaryReader reader, DateTime startTime, Func<BrideLin.DTO.StateObservationRecordDTO, bool> filter, System.IO.BinaryWriter writer)
            => ReadConstraintRecords(reader, startTime, filter, writer);

        private static IEnumerable<BrideLin.DTO.TallyObservationRecordDTO> GetRecordsFromStream(this System.IO.Stream stream, DateTime startTime, Func<BrideLin.DTO.TallyObservationRecordDTO, bool> filter)
            => ReadConstraintRecords(stream, startTime, filter, null);

        private static IEnumerable<BrideLin.DTO.TallyObservationRecordDTO> GetRecordsFromStream(this System.IO.BinaryReader reader, DateTime startTime, Func<BrideLin.DTO.TallyObservationRecordDTO, bool> filter, System.IO.BinaryWriter writer)
            => ReadConstraintRecords(reader, startTime, filter, writer);

        private static IEnumerable<BrideLin.DTO.MaterialUsageRecordDTO> GetRecordsFromStream(this System.IO.Stream stream, DateTime startTime, Func<BrideLin.DTO.MaterialUsageRecordDTO, bool> filter)
            => ReadFromStream(stream, br => br.GetRecordsFromStream(startTime, filter, null));

        private static IEnumerable<BrideLin.DTO.MaterialUsageRecordDTO> GetRecordsFromStream(this System.IO.BinaryReader reader, DateTime startTime, Func<BrideLin.DTO.MaterialUsageRecordDTO, bool> filter, System.IO.BinaryWriter writer)
        {
            var factory = new MaterialUsageFactory { ScenarioStartTime = startTime, Filter = filter, StringTranslator = new ConversionContext() };
            // Material usage reads go through ReadRecords rather than A, with the same argument
            // order: reader, null, create method, AppendExpressionValues, match method, writer.
            return Resources.BinaryLogIO.ReadRecords<BrideLin.DTO.MaterialUsageRecordDTO>(reader, null,
                factory.CreateMaterialUsageRecord,
                EnumeratorCache.Instance.AppendExpressionValues,
                factory.Matches, writer);
        }

        private static IEnumerable<BrideLin.DTO.InventoryReviewRecordDTO> GetRecordsFromStream(this System.IO.Stream stream, DateTime startTime, Func<BrideLin.DTO.InventoryReviewRecordDTO, bool> filter)
            => ReadFromStream(stream, br => br.GetRecordsFromStream(startTime, filter, null));

        private static IEnumerable<BrideLin.DTO.InventoryReviewRecordDTO> GetRecordsFromStream(this System.IO.BinaryReader reader, DateTime startTime, Func<BrideLin.DTO.InventoryReviewRecordDTO, bool> filter, System.IO.BinaryWriter writer)
        {
            var factory = new InventoryReviewFactory { ScenarioStartTime = startTime, Filter = filter, StringTranslator = new ConversionContext() };
            // Inventory review follows the material usage path: a per-call factory and
            // ReadRecords, with no cached buffer.
            return Resources.BinaryLogIO.ReadRecords<BrideLin.DTO.InventoryReviewRecordDTO>(reader, null,
                factory.CreateInventoryReviewRecord,
                EnumeratorCache.Instance.AppendExpressionValues,
                factory.Matches, writer);
        }

        private static IEnumerable<BrideLin.DTO.TaskRecordDTO> GetRecordsFromStream(this System.IO.Stream stream, DateTime startTime, Func<BrideLin.DTO.TaskRecordDTO, bool> filter)
            => ReadConstraintRecords(stream, startTime, filter, null);

        private static IEnumerable<BrideLin.DTO.TaskRecordDTO> GetRecordsFromStream(this System.IO.BinaryReader reader, DateTime startTime, Func<BrideLin.DTO.TaskRecordDTO, bool> filter, System.IO.BinaryWriter writer)
            => ReadConstraintRecords(reader, startTime, filter, writer);

        private static IEnumerable<BrideLin.DTO.TaskStateRecordDTO> GetRecordsFromStream(this System.IO.Stream stream, DateTime startTime, Func<BrideLin.DTO.TaskStateRecordDTO, bool> filter)
            => ReadConstraintRecords(stream, startTime, filter, null);

        private static IEnumerable<BrideLin.DTO.TaskStateRecordDTO> GetRecordsFromStream(this System.IO.BinaryReader reader, DateTime startTime, Func<BrideLin.DTO.TaskStateRecordDTO, bool> filter, System.IO.BinaryWriter writer)
            => ReadConstraintRecords(reader, startTime, filter, writer);

        private static IEnumerable<BrideLin.DTO.ResourceInfoRecordDTO> GetRecordsFromStream(this System.IO.Stream stream, DateTime startTime, Func<BrideLin.DTO.ResourceInfoRecordDTO, bool> filter)
            => ReadFromStream(stream, br => br.GetRecordsFromStream(startTime, filter, null));

        private static IEnumerable<BrideLin.DTO.ResourceInfoRecordDTO> GetRecordsFromStream(this System.IO.BinaryReader reader, DateTime startTime, Func<BrideLin.DTO.ResourceInfoRecordDTO, bool> filter, System.IO.BinaryWriter writer)
        {
            // Resource info records carry no times, so the start time is not used.
            var context = new CapacityFilterContext { Filter = filter };
            // Uses an A overload without the leading null argument. The create method comes from
            // the shared EnumeratorCache instance rather than from a per-call factory, so only the
            // filter lives in the per-call context.
            return Resources.BinaryLogIO.A<BrideLin.DTO.ResourceInfoRecordDTO>(reader,
                EnumeratorCache.Instance.CreateResourceInfoRecord,
                EnumeratorCache.Instance.AppendExpressionValues,
                context.Matches, writer);
        }

        private static IEnumerable<BrideLin.DTO.PeriodicOutputStatisticRecordDTO> GetRecordsFromStream(this System.IO.Stream stream, DateTime startTime, Func<BrideLin.DTO.PeriodicOutputStatisticRecordDTO, bool> filter)
            => ReadFromStream(stream, br => br.GetRecordsFromStream(startTime, filter, null));

        private static IEnumerable<BrideLin.DTO.PeriodicOutputStatisticRecordDTO> GetRecordsFromStream(this System.IO.BinaryReader reader, DateTime startTime, Func<BrideLin.DTO.PeriodicOutputStatisticRecordDTO, bool> filter, System.IO.BinaryWriter writer)
        {
            // Periodic output reads build a per-call factory like resource state reads and pass
            // AppendExpressionValues directly, with no cached buffer.
            var factory = new PeriodicOutputFactory { ScenarioStartTime = startTime, Filter = filter, StringTranslator = new ConversionContext() };
            return Resources.BinaryLogIO.A<BrideLin.DTO.PeriodicOutputStatisticRecordDTO>(reader, null,
                factory.CreatePeriodicOutputRecord,
                EnumeratorCache.Instance.AppendExpressionValues,
                factory.Matches, writer);
        }

        /// <summary>
        /// The periodic state and tally Stream forms rely on the default null loadedBackStream, as
        /// the capacity form does, so their reads copy nothing.
        /// </summary>
        private static IEnumerable<BrideLin.DTO.PeriodicStateStatisticRecordDTO> GetRecordsFromStream(this System.IO.Stream stream, DateTime startTime, Func<BrideLin.DTO.PeriodicStateStatisticRecordDTO, bool> filter)
            => ReadConstraintRecords(stream, startTime, filter);

        private static IEnumerable<BrideLin.DTO.PeriodicStateStatisticRecordDTO> GetRecordsFromStream(this System.IO.BinaryReader reader, DateTime startTime, Func<BrideLin.DTO.PeriodicStateStatisticRecordDTO, bool> filter, System.IO.BinaryWriter writer)
            => ReadConstraintRecords(reader, startTime, filter, writer);

        private static IEnumerable<BrideLin.DTO.PeriodicTallyStatisticRecordDTO> GetRecordsFromStream(this System.IO.Stream stream, DateTime startTime, Func<BrideLin.DTO.PeriodicTallyStatisticRecordDTO, bool> filter)
            => ReadConstraintRecords(stream, startTime, filter);

        private static IEnumerable<BrideLin.DTO.PeriodicTallyStatisticRecordDTO> GetRecordsFromStream(this System.IO.BinaryReader reader, DateTime startTime, Func<BrideLin.DTO.PeriodicTallyStatisticRecordDTO, bool> filter, System.IO.BinaryWriter writer)
            => ReadConstraintRecords(reader, startTime, filter, writer);
    }
}
