/*
 * Streams constraint records lazily out of a binary table, one DTO per row, with an optional copy
 * to a cache stream. The outer method wraps the raw streams in a reader and an optional writer and
 * owns their lifetime. The inner method passes TableRecordReaders.ReadRecords a row factory, an
 * expression-value appender and a filter, then re-yields what it produces. Nothing is read until
 * the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using App.Services;
using Helpers;
using BrideLin.DTO;

namespace RecordExport
{
    internal static partial class RecordExporter
    {
        private static IEnumerable<ConstraintRecordDTO> ReadConstraintRecords(Stream readStream, DateTime startTime, Func<ConstraintRecordDTO, bool> filter, Stream writeStream)
        {
            // Stays null when no cache stream is given; a using statement accepts null, so one
            // code path serves both cases.
            BinaryWriter binaryToCacheStream = null;
            if (writeStream != null)
            {
                binaryToCacheStream = new BinaryWriter(writeStream);
            }

            // Both wrappers are disposed only when enumeration finishes or the enumerator is
            // disposed, and by default that also closes readStream and writeStream.
            using (binaryToCacheStream)
            using (var recordReader = new BinaryReader(readStream))
            {
                foreach (var record in ReadConstraintRecordsBinary(recordReader, startTime, filter, binaryToCacheStream))
                {
                    yield return record;
                }
            }
        }

        private static IEnumerable<ConstraintRecordDTO> ReadConstraintRecordsBinary(BinaryReader reader, DateTime startTime, Func<ConstraintRecordDTO, bool> filter, BinaryWriter writer)
        {
            // One context per enumeration, so the interned strings are shared across all rows of a
            // single read.
            var context = new ExportContext();
            var records = TableRecordReaders.ReadRecords<ConstraintRecordDTO>(
                reader,
                null,
                (sourceName, constraintName, replicationNumber, elementName, elementType, involvedName, involvedType, colorName, description, start, end, isConstrained, color) =>
                {
                    // The named colour is parsed separately from the color value the row already
                    // carries, and each is stored with its own text form.
                    Color constraintColor = ColorParser.Parse(colorName);
                    return new ConstraintRecordDTO(
                        startTime,
                        start,
                        end,
                        context.Intern(sourceName),
                        context.Intern(constraintName),
                        replicationNumber,
                        color,
                        ColorFormat.ToText(color),
                        context.Intern(elementName),
                        context.Intern(elementType),
                        context.Intern(involvedName),
                        context.Intern(involvedType),
                        context.Intern(colorName),
                        constraintColor,
                        ColorFormat.ToText(constraintColor),
                        context.Intern(description),
                        isConstrained);
                },
                (record, name, format, value, longValue, text) =>
                    record.ExpressionValues = AppendItem(record.ExpressionValues, CreateLogExpressionValue(name, format, value, longValue, text)),
                record => filter?.Invoke(record) ?? true,
                writer);

            // Re-yielding keeps this method deferred, so the context is created only once
            // enumeration starts.
            foreach (var item in records)
            {
                yield return item;
            }
        }
    }
}
