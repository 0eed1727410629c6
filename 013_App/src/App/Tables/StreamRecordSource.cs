using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using GalteZa;
using GalteZa.Extensions;

namespace App.Tables
{
    /// <summary>
    /// Table records kept in a stream in grid data form: the time-index information, the columns
    /// (name and type) and then each record's values as text. WriteRecords writes that form; an
    /// instance reads it back, opening the stream again each time its records are walked.
    /// </summary>
    internal class StreamRecordSource : IGridDataRecords
    {
        private readonly Func<Stream> openStream;
        private readonly List<GridDataColumnInfo> columns;

        public StreamRecordSource(Func<Stream> openStream)
        {
            this.openStream = openStream ?? throw new ArgumentNullException(nameof(openStream));
            using (Stream stream = openStream())
            using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8))
            {
                TimeIndexedGridDataInfo = ReadHeader(reader, out columns);
            }
        }

        /// <summary>How the records are indexed by time; null when the writer had no such information.</summary>
        public TimeIndexedGridDataInfo TimeIndexedGridDataInfo { get; }

        public IEnumerable<GridDataColumnInfo> Columns => columns;

        public IEnumerator<IGridDataRecord> GetEnumerator()
        {
            using (Stream stream = openStream())
            using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8))
            {
                ReadHeader(reader, out List<GridDataColumnInfo> ignored);
                while (reader.ReadBoolean())
                {
                    string[] values = new string[columns.Count];
                    for (int i = 0; i < values.Length; i++)
                    {
                        values[i] = reader.ReadBoolean() ? reader.ReadString() : null;
                    }
                    yield return new Record(values);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// The records laid out as the given export columns ask, matched to the stored columns by
        /// name. A column the stream does not hold gives the column's default.
        /// </summary>
        public IEnumerable<IGridDataExportRecord> GetRecords(IEnumerable<IGridDataExportColumnInfo> exportColumns)
        {
            IGridDataExportColumnInfo[] wanted = exportColumns.ToArray();
            int[] sourceIndex = wanted.Select(column => columns.FindIndex(stored => string.Equals(stored.Name, column.Name, StringComparison.OrdinalIgnoreCase))).ToArray();
            foreach (IGridDataRecord record in this)
            {
                yield return new ExportRecord(wanted, sourceIndex, record);
            }
        }

        public void Dispose()
        {
            // Each walk of the records opens and closes its own stream, so nothing stays open.
        }

        /// <summary>Writes the records and their columns to the stream and returns how many records were written.</summary>
        public static int WriteRecords(IGridDataRecords records, Stream output, TimeIndexedGridDataInfo timeIndexedGridDataInfo)
        {
            GridDataColumnInfo[] recordColumns = records.Columns.ToArray();
            int count = 0;
            using (BinaryWriter writer = new BinaryWriter(output, Encoding.UTF8, true))
            {
                writer.Write(timeIndexedGridDataInfo != null);
                if (timeIndexedGridDataInfo != null)
                {
                    writer.Write(timeIndexedGridDataInfo.IsTimeIndexed);
                    writer.Write(timeIndexedGridDataInfo.StartingTime.ToBinary());
                    writer.Write(timeIndexedGridDataInfo.IntervalSize);
                    writer.Write((int)timeIndexedGridDataInfo.IntervalUnits);
                }
                writer.Write(recordColumns.Length);
                foreach (GridDataColumnInfo column in recordColumns)
                {
                    writer.Write(column.Name ?? string.Empty);
                    writer.Write(column.Type?.AssemblyQualifiedName ?? string.Empty);
                }
                foreach (IGridDataRecord record in records)
                {
                    writer.Write(true);
                    for (int i = 0; i < recordColumns.Length; i++)
                    {
                        string value = record[i];
                        writer.Write(value != null);
                        if (value != null)
                        {
                            writer.Write(value);
                        }
                    }
                    count++;
                }
                writer.Write(false);
            }
            return count;
        }

        private static TimeIndexedGridDataInfo ReadHeader(BinaryReader reader, out List<GridDataColumnInfo> columns)
        {
            TimeIndexedGridDataInfo info = null;
            if (reader.ReadBoolean())
            {
                bool isTimeIndexed = reader.ReadBoolean();
                DateTime startingTime = DateTime.FromBinary(reader.ReadInt64());
                int intervalSize = reader.ReadInt32();
                TimeUnit intervalUnits = (TimeUnit)reader.ReadInt32();
                info = new TimeIndexedGridDataInfo(isTimeIndexed, startingTime, intervalSize, intervalUnits);
            }
            int columnCount = reader.ReadInt32();
            columns = new List<GridDataColumnInfo>(columnCount);
            for (int i = 0; i < columnCount; i++)
            {
                string name = reader.ReadString();
                string typeName = reader.ReadString();
                columns.Add(new GridDataColumnInfo { Name = name, Type = typeName.Length == 0 ? null : Type.GetType(typeName, false) });
            }
            return info;
        }

        private sealed class Record : IGridDataRecord
        {
            private readonly string[] values;

            public Record(string[] values)
            {
                this.values = values;
            }

            public string this[int index] => values[index];
        }

        private sealed class ExportRecord : IGridDataExportRecord
        {
            private readonly IGridDataExportColumnInfo[] columns;
            private readonly int[] sourceIndex;
            private readonly IGridDataRecord record;

            public ExportRecord(IGridDataExportColumnInfo[] columns, int[] sourceIndex, IGridDataRecord record)
            {
                this.columns = columns;
                this.sourceIndex = sourceIndex;
                this.record = record;
            }

            public string GetString(int column)
            {
                int index = sourceIndex[column];
                return index < 0 ? columns[column].DefaultString : record[index];
            }

            /// <summary>The value converted to the column's type; the column's default when the stream has no value for it.</summary>
            public object GetNativeObject(int column)
            {
                int index = sourceIndex[column];
                string value = index < 0 ? null : record[index];
                if (value == null)
                {
                    return columns[column].DefaultValue;
                }
                Type type = columns[column].Type;
                if (type == null || type == typeof(string))
                {
                    return value;
                }
                return Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
            }
        }
    }
}
