/*
 * Reads, writes and streams sequences of risk-analysis table target results. Writing goes through
 * ValueWriter, which produces version 2: a version int, then a 1 byte before each record and a 0
 * byte after the last. Reading accepts that layout or version 1, which is a count followed by
 * records. It reads lazily, so callers can filter or rewrite records one at a time without holding
 * the whole list.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace EltaLin.FileRecords
{
    public class RiskAnalysisTableTargetResults : List<RiskAnalysisTableTargetResult>
    {
        public static string GetUniqueFileNameForTableTargetRiskAnalyisValues(int experimentRunResultID)
        {
            // Each call makes a new GUID, so every path is distinct, e.g. run 42 gives
            // RiskAnalysisResults\42\<guid>\TableTargetValues.data.
            return $"RiskAnalysisResults\\{experimentRunResultID}\\{Guid.NewGuid().ToString("D")}\\TableTargetValues.data";
        }

        public void WriteToBinary(BinaryWriter writer)
        {
            using (var valueWriter = new ValueWriter(writer))
            {
                foreach (var valueActions in this)
                {
                    valueWriter.Write(valueActions);
                }
            }
        }

        /// <summary>
        /// Records are read only as the sequence is enumerated, so the reader must stay open until
        /// enumeration ends; an unknown version yields no records.
        /// </summary>
        private static IEnumerable<RiskAnalysisTableTargetResult> ReadAsEnumerable(BinaryReader reader, CollectibleStringCache stringCache = null)
        {
            stringCache = stringCache ?? new CollectibleStringCache();
            var version = reader.ReadInt32();
            if (version == 1)
            {
                var count = reader.ReadInt32();
                for (var i = 0; i < count; i++)
                {
                    yield return RiskAnalysisTableTargetResult.CreateFromBinary(reader, stringCache);
                }
            }
            else if (version == 2)
            {
                var more = reader.ReadByte();
                while (more == 1)
                {
                    yield return RiskAnalysisTableTargetResult.CreateFromBinary(reader, stringCache);
                    more = reader.ReadByte();
                }
            }
        }

        public void ReadFromBinary(BinaryReader reader)
        {
            AddRange(ReadAsEnumerable(reader));
        }

        public static void StreamFromTo(BinaryReader reader, BinaryWriter writer, Func<RiskAnalysisTableTargetResult, RiskAnalysisTableTargetResult> updateAction)
        {
            // Output is always version 2, whatever the input version. Records for which
            // updateAction returns null are left out, and a null updateAction leaves out every
            // record.
            writer.Write(2);
            foreach (var result in ReadAsEnumerable(reader))
            {
                var updatedResult = updateAction?.Invoke(result);
                if (updatedResult != null)
                {
                    writer.Write((byte)1);
                    updatedResult.WriteToBinary(writer);
                }
            }
            writer.Write((byte)0);//end of file
        }

        public static IEnumerable<RiskAnalysisTableTargetResult> StreamFromForTable(BinaryReader reader, string tableName)
        {
            var stringCache = new CollectibleStringCache();
            tableName = stringCache.Get(tableName);
            foreach (var result in ReadAsEnumerable(reader, stringCache))
            {
                if (result.TableName == tableName)
                    yield return result;
            }
        }

        /// <summary>
        /// The Func constructor opens its own stream and disposes it together with its writer,
        /// while the BinaryWriter constructor only borrows the writer. Dispose must run, because it
        /// writes the closing 0 byte that version 2 readers stop on.
        /// </summary>
        public class ValueWriter : IDisposable
        {
            public ValueWriter(Func<Stream> openStreamFunc)
            {
                ReadStream = openStreamFunc.Invoke();
                Writer = new BinaryWriter(ReadStream);
                Writer.Write(2);//version
            }

            public ValueWriter(BinaryWriter writer)
            {
                Writer = writer;
                Writer.Write(2);//version
            }

            private Stream ReadStream { get; }
            private BinaryWriter Writer { get; }

            public void Write(RiskAnalysisTableTargetResult value)
            {
                Writer.Write((byte)1);
                value.WriteToBinary(Writer);
            }

            public void Dispose()
            {
                Writer.Write((byte)0);//no more values
                if (ReadStream != null)
                {
                    Writer.Dispose();
                    ReadStream.Dispose();
                }
            }
        }
    }
}
