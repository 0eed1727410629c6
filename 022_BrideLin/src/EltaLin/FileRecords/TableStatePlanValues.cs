/*
 * Holds table-state plan values as a list and moves them through the same binary stream format as
 * table rows. The stream starts with an int version; in version 2 each record is preceded by a
 * byte 1 and the stream ends with a byte 0, while version 1 has an int count instead of markers.
 * Each record carries a table name, a row number and a data string. The static helpers read lazily
 * from a BinaryReader, so callers can filter, count or rewrite values without loading them all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EltaLin.FileRecords
{
    /// <summary>
    /// Plan values for table states.  This class inherits from List.
    /// </summary>
    public class TableStatePlanValues : List<TableStatePlanValue>
    {
        /// <summary>
        /// Writes the version 2 header when created and the terminator when disposed; it closes a
        /// stream only when it opened that stream itself.
        /// </summary>
        public class ValueWriter : IDisposable
        {
            public ValueWriter(Func<Stream> openStreamFunc)
            {
	            ReadStream = openStreamFunc();
                Writer = new BinaryWriter(ReadStream);
                Writer.Write(2); // version 2 is stream version
            }

            public ValueWriter(BinaryWriter writer)
            {
                Writer = writer;
                Writer.Write(2); // version 2 is stream version
            }

            private Stream ReadStream { get; }

			private BinaryWriter Writer { get; }

			public void Write(TableStatePlanValue value)
            {
				Writer.Write((byte) 1); // indicates we found a value
                value.WriteToBinary(Writer);
            }

            public void Dispose()
            {
                Writer.Write((byte) 0);

                if (ReadStream != null)
                {
                    Writer.Dispose();
                    ReadStream.Dispose();
                }
            }
        }

        public static string GetUniqueFileNameForTablePlanStateValues(int experimentRunResultId)
        {
            // Builds a relative backslash path with a new GUID folder for each call. For example,
            // id 42 gives PlanResults\42\<guid>\TableStatePlanValues.data, so repeated calls for
            // one run get different folders.
            return string.Format("PlanResults\\{0}\\{1}\\TableStatePlanValues.data", experimentRunResultId, Guid.NewGuid().ToString("D"));
        }

		public void WriteToBinary(BinaryWriter writer)
        {
            using (var valueWriter = new ValueWriter(writer))
            {
                foreach (var value in this)
                {
                    valueWriter.Write(value);
                }
            }
        }

		/// <summary>
		/// Lazy, and a version other than 1 or 2 yields nothing.
		/// </summary>
		private static IEnumerable<TableStatePlanValue> ReadAsEnumerable(BinaryReader reader, CollectibleStringCache stringCache = null)
        {
            stringCache = stringCache ?? new CollectibleStringCache();

            var version = reader.ReadInt32();

            if (version == 1)
            {
                var count = reader.ReadInt32();
                for (var index = 0; index < count; index++)
                {
                    yield return TableStatePlanValue.CreateFromBinary(reader, stringCache);
                }
            }
            else if (version == 2)
            {
                var readResult = reader.ReadByte();
                while (readResult == 1)
                {
                    yield return TableStatePlanValue.CreateFromBinary(reader, stringCache);
                    readResult = reader.ReadByte();
                }
            }
        }

        /// <summary>
        /// Appends to whatever the list already holds rather than replacing it.
        /// </summary>
        public void ReadFromBinary(BinaryReader reader)
        {
            this.AddRange(ReadAsEnumerable(reader));
        }

        /// <summary>
        /// Writes the version 2 framing directly rather than through ValueWriter. Each value is
        /// mapped by updateAction, and a null result, or a null updateAction, drops that value.
        /// </summary>
        public static void StreamFromTo(BinaryReader reader, BinaryWriter writer, Func<TableStatePlanValue, TableStatePlanValue> updateAction)
        {
            writer.Write(2); // version 2 is stream version

            foreach (var current in ReadAsEnumerable(reader))
            {
                var result = updateAction?.Invoke(current);
                if (result != null)
                {
                    writer.Write((byte)1);
                    result.WriteToBinary(writer);
                }
            }
            // The terminator lets readers stop after the last kept value.
            writer.Write((byte)0);
        }
        public static IEnumerable<TableStatePlanValue> StreamFrom(BinaryReader reader)
        {
            var sc = new CollectibleStringCache();

            foreach (var tableRowValue in ReadAsEnumerable(reader, stringCache: sc))
            {
                yield return tableRowValue;
            }

        }
        /// <summary>
        /// Filters by exact table name. Strings compare by value; the cache only routes the
        /// requested name and the names read through one instance.
        /// </summary>
        public static IEnumerable<TableStatePlanValue> StreamFromForTable(BinaryReader reader, string tableName)
        {
            var sc = new CollectibleStringCache();
            tableName = sc.Get(tableName);

            foreach (var t in ReadAsEnumerable(reader, sc))
            {
                if (t.TableName == tableName)
                {
                    yield return t;
                }
            }
        }

        /// <summary>
        /// Reads the whole stream to count one table's rows, leaving the reader past the last
        /// record.
        /// </summary>
        public static int GetCountForTable(BinaryReader reader, string tableName)
        {
            int rowCount = 0;
            foreach(var tv in ReadAsEnumerable(reader))
            {
                if (tv.TableName == tableName)
                {
                    rowCount++;
                }
            }
            return rowCount;
        }

        /// <summary>
        /// Copies the given list's items, so later changes to that list do not affect this one.
        /// </summary>
        public TableStatePlanValues(List<TableStatePlanValue> t)
        {
            this.AddRange(t);
        }

        public TableStatePlanValues()
        {
        }
    }

    /// <summary>
    /// Plan values for table state.  Contract object storage.
    /// </summary>
    public class TableStatePlanValue
    {
        private readonly string _tableName;
        private int _rowNumber;
        private string _data;

        public TableStatePlanValue(string tableName, int rowNumber, string data)
        {
            this._tableName = tableName;
            this._rowNumber = rowNumber;
            this._data = data;
        }

        public string TableName => _tableName;

        /// <summary>
        /// Read-only here; SetRowNumber is the only way to change the row number after
        /// construction.
        /// </summary>
        public int RowNumber => _rowNumber;

		public string Data
        {
            get => _data;
            set => _data = value;
        }

        internal void WriteToBinary(BinaryWriter writer)
        {
            // Null strings are stored as empty, so they read back as empty strings.
            writer.Write(_tableName ?? String.Empty);
            writer.Write(_rowNumber);
            writer.Write(_data ?? String.Empty);
        }

        internal static TableStatePlanValue CreateFromBinary(BinaryReader reader, CollectibleStringCache stringCache)
        {
            var tableName = reader.ReadString();
            var rowNumber = reader.ReadInt32();
            var data = reader.ReadString();

            // A null cache is accepted here, in which case the name is kept as read.
            if (stringCache != null)
                tableName = stringCache.Get(tableName);

            return new TableStatePlanValue(tableName, rowNumber, data);
        }

        /// <summary>
        /// Returns the record at zero-based stream position rownum by parsing all earlier records.
        /// In version 2, returns null if the terminator comes first.
        /// </summary>
        public static TableStatePlanValue ReadTableRowFromBinary(BinaryReader reader, Int32 rownum)
        {
            var version = reader.ReadInt32();
            var rowCount = version == 1 ? reader.ReadInt32() : 0;
            CollectibleStringCache sc = new CollectibleStringCache();
            TableStatePlanValue tr = null;
            for (int i = 0; i <= rownum; i++)
            {
                if (version == 2 && reader.ReadByte() != 1)
                    return null;
                tr = TableStatePlanValue.CreateFromBinary(reader, sc);
            }

            return tr;
        }

        /// <summary>
        /// Set a row number. 
        /// </summary>
        /// <param name="number"></param>
        public void SetRowNumber(int number)
        {
            _rowNumber = number;
        }
    }
}
