/*
 * Persists row-to-row links between plan result tables in a binary file and streams them back.
 * Both writers emit format 2, which is an Int32 header of 2, a 1 byte before each record and a 0
 * byte at the end. Readers also accept format 1, which is a count followed by that many records.
 * ReadAsEnumerable, the filtered stream and the copy in StreamFromTo pull records lazily one at a
 * time from the BinaryReader, while ReadFromBinary loads them all into the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JetBrains.Annotations;

namespace EltaLin.FileRecords
{
    public class TableStatePlanRowRelations : System.Collections.Generic.List<TableStatePlanRowRelation>
    {
        /// <summary>
        /// Each call gives a new path because of the fresh GUID, e.g. ID 42 gives
        /// PlanResults\42\&lt;guid&gt;\TableStatePlanRowRelations.data, with the GUID in hyphenated
        /// "D" form.
        /// </summary>
        public static string GetUniqueFileNameForTablePlanStateRelations(int experimentRunResultId) =>
            $@"PlanResults\{experimentRunResultId}\{Guid.NewGuid().ToString("D")}\TableStatePlanRowRelations.data";


        public void WriteToBinary([NotNull] BinaryWriter writer)
        {
            // The literal 2 is an int, so this writes the 4-byte version header that
            // ReadAsEnumerable checks.
            writer.Write(2);
            foreach (var tableStatePlanRowRelation in this)
            {
                // A 1 marker before each record lets readers stream without knowing the count up
                // front.
                writer.Write((byte)1);
                tableStatePlanRowRelation.WriteToBinary(writer);
            }
            // The 0 terminator ends the version 2 read loop; without it the reader would read past
            // the records.
            writer.Write((byte) 0);
        }

        public static IEnumerable<TableStatePlanRowRelation> ReadAsEnumerable([NotNull] BinaryReader reader)
        {
            // One cache instance is shared by every record of this enumeration, and both table
            // names of each record are passed through it.
            var stringCache = new CollectibleStringCache();

            // Read header.
            var version = reader.ReadInt32();
            // Nothing is read until enumeration starts, since this is an iterator; an unknown
            // version yields no records and raises no error.
            if (version == 1)
            {
                // Version 1 files store a record count instead of per-record markers.
                var count = reader.ReadInt32();

                for (var i = 0; i < count; i++)
                    yield return TableStatePlanRowRelation.CreateFromBinary(reader, stringCache);
            }
            else if (version == 2)
            {
                // Any byte other than 1, including the 0 terminator, stops reading.
                var keepReading = reader.ReadByte();
                while (keepReading == 1)
                {
                    yield return TableStatePlanRowRelation.CreateFromBinary(reader, stringCache);
                    keepReading = reader.ReadByte();
                }
            }
        }

        public static IEnumerable<TableStatePlanRowRelation> StreamFromForTableRelation([NotNull] BinaryReader reader, string keyTableName, string detailTableName)
        {
            foreach (var relationData in ReadAsEnumerable(reader))
            {
                // Keeps records whose From side is the detail table and To side the key table, so
                // the parameter order is the reverse of the stored fields.
                if (relationData.FromTableName == detailTableName && relationData.ToTableName == keyTableName)  
                    yield return relationData;
            }
        }

        /// <summary>
        /// Appends to whatever the list already holds; it does not clear it first.
        /// </summary>
        public void ReadFromBinary([NotNull] BinaryReader reader)
        {
            AddRange(ReadAsEnumerable(reader));
        }

        /// <summary>
        /// Copies records from any supported input version into version 2 output, letting
        /// updateAction replace or drop each one.
        /// </summary>
        public static void StreamFromTo([NotNull] BinaryReader reader, [NotNull] BinaryWriter writer, [CanBeNull] Func<TableStatePlanRowRelation, TableStatePlanRowRelation> updateAction)
        {
            // Write header as version for the new file.
            // Write output with header version 2 and use end-byte-file-terminator to signal that.
            writer.Write(2);

            foreach (var relationData in ReadAsEnumerable(reader))
            {
                var updated = updateAction?.Invoke(relationData);
                // Returning null drops the record; a null updateAction drops all of them, leaving
                // only the header and terminator.
                if (updated != null)
                {
                    writer.Write((byte)1);
                    updated.WriteToBinary(writer);
                }
            }

            writer.Write((byte)0);
        }
    }

    public class TableStatePlanRowRelation
    {
        private readonly string _fromTableName;
        private readonly int _fromRowNumber;
        private readonly string _toTableName;
        private readonly int _toRowNumber;

        public TableStatePlanRowRelation(string fromTableName, int fromRowNumber, string toTableName, int toRowNumber)
        {
            _fromTableName = fromTableName;
            _fromRowNumber = fromRowNumber;
            _toTableName = toTableName;
            _toRowNumber = toRowNumber;
        }

        public string FromTableName => _fromTableName;

        public int FromRowNumber => _fromRowNumber;

        public string ToTableName => _toTableName;

        public int ToRowNumber => _toRowNumber;

        internal void WriteToBinary([NotNull] BinaryWriter writer)
        {
            // Null names are stored as empty strings, so they read back as empty rather than null.
            writer.Write(_fromTableName ?? string.Empty);
            writer.Write(_fromRowNumber);
            writer.Write(_toTableName ?? string.Empty);
            writer.Write(_toRowNumber);
        }

        internal static TableStatePlanRowRelation CreateFromBinary([NotNull] BinaryReader reader, [NotNull] CollectibleStringCache stringCache)
        {
            // Field order must match WriteToBinary: name, row, name, row.
            var fromTableName = reader.ReadString();
            var fromRowNumber = reader.ReadInt32();
            var toTableName = reader.ReadString();
            var toRowNumber = reader.ReadInt32();

            fromTableName = stringCache.Get(fromTableName);
            toTableName = stringCache.Get(toTableName);

            var tableStatePlanRowRelation = new TableStatePlanRowRelation(fromTableName, fromRowNumber, toTableName, toRowNumber);

            return tableStatePlanRowRelation;
        }
    }
}
