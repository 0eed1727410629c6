/*
 * Reads three kinds of export records (inventory review, material usage, periodic output
 * statistics) lazily from binary tables. Each stream overload wraps the input stream in a
 * BinaryReader and, if given, the output stream in a BinaryWriter, then forwards to a Binary
 * overload for the same record type. That overload builds a per-call filter scope and hands its
 * create and match methods to TableRecordReaders.ReadRecords. Because every method is an iterator,
 * no stream is touched until the caller starts enumerating.
 */
using App.Services;
using Helpers;
using BrideLin.DTO;
using System;
using System.Collections.Generic;
using System.IO;

namespace RecordExport
{
    internal static partial class RecordExporter
    {
        #region InventoryReviewReaders

        internal static IEnumerable<InventoryReviewRecordDTO> ReadConstraintRecords(Stream readerStream, DateTime cutoff,
                                                                                    Func<InventoryReviewRecordDTO, bool> filter, Stream? writerStream)
        {
            // The writer is optional; with no output stream, a null writer is passed down to the
            // record reader.
            BinaryWriter? tableWriter = null;
            if (writerStream != null)
                tableWriter = new BinaryWriter(writerStream);

            // A using on a null reference skips Dispose. Disposing the reader and writer also
            // closes the caller's streams, because their constructors are called without
            // leaveOpen. This happens when enumeration ends or the enumerator is disposed, and
            // never if the sequence is never enumerated.
            using (tableWriter)
            using (BinaryReader tableReader = new BinaryReader(readerStream))
            {
                // Yielding inside the using blocks keeps both streams open for the whole
                // enumeration. Returning the inner sequence directly would dispose them before the
                // first record is read.
                foreach (var entry in ReadConstraintRecordsBinary(tableReader, cutoff, filter, tableWriter))
                {
                    yield return entry;
                }
            }
        }

        internal static IEnumerable<InventoryReviewRecordDTO> ReadConstraintRecordsBinary(BinaryReader tableReader, DateTime cutoff,
                                                                                          Func<InventoryReviewRecordDTO, bool> filter, BinaryWriter? tableWriter)
        {
            // The scope holds the cutoff, filter and converter for this call only. Its Create and
            // Matches methods are bound as delegates, so ReadRecords calls back into this state
            // for each record.
            var scope = new InventoryReviewFilterScope();
            scope.ScenarioStartTime = cutoff;
            scope.Filter = filter;
            scope.Converter = new ExportContext();

            // ReadRecords builds each record through the factory, sets expression values through
            // CallSiteCache, and keeps only those that Matches accepts. It also receives the
            // optional writer.
            IEnumerable<InventoryReviewRecordDTO> entries = TableRecordReaders.ReadRecords<InventoryReviewRecordDTO>(
                tableReader,
                null,
                new TableRecordReaders.VehicleFactory<InventoryReviewRecordDTO>(scope.Create),
                new TableRecordReaders.ExpressionValueSetter<InventoryReviewRecordDTO>(CallSiteCache.Instance.AddInventoryReviewExpressionValue),
                new TableRecordReaders.RecordFilter<InventoryReviewRecordDTO>(scope.Matches),
                tableWriter);

            // Re-yielding keeps this method lazy, so the scope is only built on the first
            // MoveNext.
            foreach (var entry in entries)
            {
                yield return entry;
            }
        }

        #endregion // InventoryReviewReaders

        #region MaterialUsageReaders

        internal static IEnumerable<MaterialUsageRecordDTO> ReadConstraintRecords(Stream readerStream, DateTime cutoff,
                                                                                  Func<MaterialUsageRecordDTO, bool> filter, Stream? writerStream)
        {
            BinaryWriter? tableWriter = null;
            if (writerStream != null)
                tableWriter = new BinaryWriter(writerStream);

            using (tableWriter)
            using (BinaryReader tableReader = new BinaryReader(readerStream))
            {
                foreach (var entry in ReadConstraintRecordsBinary(tableReader, cutoff, filter, tableWriter))
                {
                    yield return entry;
                }
            }
        }

        internal static IEnumerable<MaterialUsageRecordDTO> ReadConstraintRecordsBinary(BinaryReader tableReader, DateTime cutoff,
                                                                                        Func<MaterialUsageRecordDTO, bool> filter, BinaryWriter? tableWriter)
        {
            // This is the same setup as the inventory reader, but records are created through a
            // ConveyorFactory delegate.
            var scope = new MaterialUsageFilterScope();
            scope.ScenarioStartTime = cutoff;
            scope.Filter = filter;
            scope.Converter = new ExportContext();

            IEnumerable<MaterialUsageRecordDTO> entries = TableRecordReaders.ReadRecords<MaterialUsageRecordDTO>(
                tableReader,
                null,
                new TableRecordReaders.ConveyorFactory<MaterialUsageRecordDTO>(scope.Create),
                new TableRecordReaders.ExpressionValueSetter<MaterialUsageRecordDTO>(CallSiteCache.Instance.AddMaterialUsageExpressionValue),
                new TableRecordReaders.RecordFilter<MaterialUsageRecordDTO>(scope.Matches),
                tableWriter);

            foreach (var entry in entries)
            {
                yield return entry;
            }
        }

        #endregion // MaterialUsageReaders

        #region PeriodicOutputReaders

        internal static IEnumerable<PeriodicOutputStatisticRecordDTO> ReadConstraintRecords(Stream readerStream, DateTime cutoff,
                                                                                            Func<PeriodicOutputStatisticRecordDTO, bool> filter, Stream? writerStream)
        {
            // Periodic output statistics follow the same optional-writer pattern as the two
            // readers above.
            BinaryWriter? tableWriter = null;
            if (writerStream != null)
                tableWriter = new BinaryWriter(writerStream);

            using (tableWriter)
            using (BinaryReader tableReader = new BinaryReader(readerStream))
            {
                // The reader and writer are disposed only after this loop finishes or is
                // abandoned.
                foreach (var entry in ReadConstraintRecordsBinary(tableReader, cutoff, filter, tableWriter))
                {
                    yield return entry;
                }
            }
        }

        #endregion // PeriodicOutputReaders
    }
}
