/*
 * Produces lazily evaluated sequences of resource-usage, state-observation, tally-observation and
 * task records from binary input. Each reader-based overload sets up a record factory with the run
 * start time, a filter and a new ConversionContext. It then passes the factory's creation and
 * Matches methods, EnumeratorCache callbacks and the optional writer to BinaryLogIO.A and yields
 * back what comes out. Stream-based overloads wrap the streams in a BinaryReader and an optional
 * BinaryWriter and delegate to the reader overload chosen by the criteria's type. Since every
 * method is an iterator, no factory, reader or writer is created until enumeration begins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BrideLin.DTO;
using Csv;
using Resources;

namespace Querying
{
    static partial class RecordStreams
    {
        /// <summary>
        /// Unlike the observation readers, this one fills DefaultResourceNames from objectNameIDMap
        /// and also passes the table-row callbacks, with List&lt;TableRowPairDTO&gt; as the second
        /// type argument; the map, criteria and writer all default to null.
        /// </summary>
        public static IEnumerable<ResourceUsageRecordDTO> ReadResourceUsageRecords(BinaryReader reader, System.DateTime runStartTimeUTC
            , Dictionary<string, string> objectNameIDMap = null
            , Func<ResourceUsageRecordDTO, bool> criteria = null
            , BinaryWriter writer = null
        )
        {
            var factory = new ResourceUsageFactory();
            factory.DefaultResourceNames = objectNameIDMap;
            factory.ScenarioStartTime = runStartTimeUTC;
            factory.Filter = criteria;
            // Each call builds its own ConversionContext, so separate enumerations never share one
            // translator instance.
            factory.StringTranslator = new ConversionContext();

            {
                var projectRecords = BinaryLogIO.A<ResourceUsageRecordDTO, List<TableRowPairDTO>>(
                    reader,
                    null,
                    factory.CreateResourceUsageRecord,
                    null,
                    EnumeratorCache.Instance.CreateTableRowList,
                    EnumeratorCache.Instance.AddTableRow,
                    EnumeratorCache.Instance.SetTableRowPairs,
                    EnumeratorCache.Instance.AppendExpressionValues,
                    factory.Matches,
                    writer);

                // Re-yielding keeps the method lazy: records move one at a time as the caller
                // pulls them, rather than being collected first.
                foreach (var pr in projectRecords)
                {
                    yield return pr;
                }
            }

        }
        /// <summary>
        /// The writer exists only when outputStream is given. Disposing the BinaryReader and
        /// BinaryWriter closes the streams they wrap once enumeration finishes or the enumerator is
        /// disposed, so callers should not reuse those streams afterward.
        /// </summary>
        public static IEnumerable<StateObservationRecordDTO> ReadConstraintRecords(Stream? inputStream, System.DateTime runStartTimeUTC, Func<StateObservationRecordDTO, bool> criteria, Stream? outputStream)
        {
            BinaryWriter? writer = null;
            if (outputStream != null)
                writer = new BinaryWriter(outputStream);
            // A using statement on a null writer is legal and simply disposes nothing.
            using (writer)
            using (BinaryReader reader = new BinaryReader(inputStream))
            {
                // Reader and writer stay open across each yield; foreach disposes the enumerator
                // even on early exit, but a caller driving the enumerator by hand must dispose it
                // to close the streams.
                foreach (StateObservationRecordDTO sor in ReadConstraintRecords(reader, runStartTimeUTC, criteria, writer))
                {
                    yield return sor;
                }
            }
        }
        /// <summary>
        /// Same pattern as the resource-usage reader, but with a single type argument and no
        /// table-row callbacks.
        /// </summary>
        public static IEnumerable<StateObservationRecordDTO> ReadConstraintRecords(BinaryReader reader, System.DateTime runStartTimeUTC
            , Func<StateObservationRecordDTO, bool> criteria
            , BinaryWriter? writer
        )
        {
            var factory = new StateObservationFactory();
            factory.ScenarioStartTime = runStartTimeUTC;
            factory.Filter = criteria;
            factory.StringTranslator = new ConversionContext();
            {
                var projectRecords = BinaryLogIO.A<StateObservationRecordDTO>(
                    reader,
                    null,
                    factory.CreateStateObservationRecord,
                    EnumeratorCache.Instance.AppendExpressionValues,
                    factory.Matches,
                    writer
                );
                // pull from the upstream IEnumerable
                foreach (var pr in projectRecords)
                {
                    yield return pr;
                }
            }
        }

        /// <summary>
        /// Mirrors the state-observation reader, using TallyObservationFactory and its
        /// CreateTallyObservationRecord callback.
        /// </summary>
        public static IEnumerable<TallyObservationRecordDTO> ReadConstraintRecords(BinaryReader reader, System.DateTime runStartTimeUTC
            , Func<TallyObservationRecordDTO, bool> criteria
            , BinaryWriter? writer
        )
        {
            var factory = new TallyObservationFactory();
            factory.ScenarioStartTime = runStartTimeUTC;
            factory.Filter = criteria;
            factory.StringTranslator = new ConversionContext();
            {
                var projectRecords = BinaryLogIO.A<TallyObservationRecordDTO>(
                    reader,
                    null,
                    factory.CreateTallyObservationRecord,
                    EnumeratorCache.Instance.AppendExpressionValues,
                    factory.Matches,
                    writer);

                foreach (var pr in projectRecords)
                {
                    yield return pr;
                }
            }
        }
        /// <summary>
        /// Stream wrapper for tally records; it has the same writer and disposal behaviour as the
        /// state-observation wrapper.
        /// </summary>
        public static IEnumerable<TallyObservationRecordDTO> ReadConstraintRecords(Stream? inputStream, System.DateTime runStartTimeUTC, Func<TallyObservationRecordDTO, bool> criteria, Stream? outputStream)
        {
            BinaryWriter? writer = null;
            if (outputStream != null)
                writer = new BinaryWriter(outputStream);
            using (writer)
            using (BinaryReader reader = new BinaryReader(inputStream))
            {
                foreach (TallyObservationRecordDTO tor in ReadConstraintRecords(reader, runStartTimeUTC, criteria, writer))
                {
                    yield return tor;
                }
            }
        }

        /// <summary>
        /// The criteria's delegate type picks the TaskRecordDTO reader overload; streams are
        /// wrapped and closed as in the other stream wrappers.
        /// </summary>
        public static IEnumerable<TaskRecordDTO> ReadConstraintRecords(Stream? inputStream, System.DateTime runStartTimeUTC, Func<TaskRecordDTO, bool> criteria, Stream? outputStream)
        {
            BinaryWriter? writer = null;
            if (outputStream != null)
                writer = new BinaryWriter(outputStream);
            using (writer)
            using (BinaryReader reader = new BinaryReader(inputStream))
            {
                foreach (TaskRecordDTO trr in ReadConstraintRecords(reader, runStartTimeUTC, criteria, writer))
                {
                    yield return trr;
                }
            }
        }
    }
}
