/*
 * Holds target plan values for tables and stores them in the same versioned binary stream format
 * as table-state plan values. The stream is an int version followed by the records: in version 2
 * each record is framed by a byte 1 and the stream ends with a byte 0, while in version 1 the
 * records are preceded by an int count. Each record is a table name, a row number and a data
 * string, and a record cannot be changed once built. Readers are lazy, so streams can be rewritten
 * or filtered for one table without loading every value.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace EltaLin.FileRecords
{
    public class TableTargetPlanValues : List<TableTargetPlanValue>
    {
        /// <summary>
        /// Writes the version 2 header on creation and the terminator on Dispose. It closes the
        /// stream only when it opened that stream through openStreamFunc.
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

			public void Write(TableTargetPlanValue value)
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

        public static string GetUniqueFileNameForTableTargetPlanValues(int experimentRunResultID)
        {
            // Each call places the file in a fresh GUID folder under the run id, for example
            // PlanResults\7\<guid>\TableTargetPlanValues.data.
            return string.Format("PlanResults\\{0}\\{1}\\TableTargetPlanValues.data", experimentRunResultID, Guid.NewGuid().ToString("D"));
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
		/// Nothing is read until enumeration starts, and an unknown version yields no values.
		/// </summary>
		private static IEnumerable<TableTargetPlanValue> ReadAsEnumerable(BinaryReader reader, CollectibleStringCache stringCache = null)
        {
            stringCache = stringCache ?? new CollectibleStringCache();


            var version = reader.ReadInt32();

            if (version == 1)
            {
                var count = reader.ReadInt32();
                for (var index = 0; index < count; index++)
                {
                    yield return TableTargetPlanValue.CreateFromBinary(reader, stringCache);
                }
            }
            else if (version == 2)
            {
                var readResult = reader.ReadByte();
                while (readResult == 1)
                {
                    yield return TableTargetPlanValue.CreateFromBinary(reader, stringCache);
                    readResult = reader.ReadByte();
                }
            }
        }

        /// <summary>
        /// Appends to the existing contents.
        /// </summary>
        public void ReadFromBinary(BinaryReader reader)
        {
            this.AddRange(ReadAsEnumerable(reader));
        }

        /// <summary>
        /// A null updateAction or a null result drops the value. The terminator byte is written
        /// after the loop so that readers stop there.
        /// </summary>
        public static void StreamFromTo(BinaryReader reader, BinaryWriter writer, Func<TableTargetPlanValue, TableTargetPlanValue> updateAction)
        {
            writer.Write(2); // version 2 is stream version

            foreach (var current in ReadAsEnumerable(reader))
            {
                var result = updateAction?.Invoke(current);
                if (result != null)
                {
                    writer.Write((byte) 1);
                    result.WriteToBinary(writer);
                }
            }
            writer.Write((byte) 0);
        }
        
        /// <summary>
        /// Yields only values whose table name equals tableName, reading through the whole stream.
        /// </summary>
        public static IEnumerable<TableTargetPlanValue> StreamFromForTable(BinaryReader reader, string tableName)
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
    }

    /// <summary>
    /// Immutable: all three fields are readonly and exposed only through getters.
    /// </summary>
    public class TableTargetPlanValue
    {
        private readonly string _tableName;
        private readonly int _rowNumber;
        private readonly string _data;

        public TableTargetPlanValue(string tableName, int rowNumber, string data)
        {
            this._tableName = tableName;
            this._rowNumber = rowNumber;
            this._data = data;
        }

        public string TableName => _tableName;

        public int RowNumber => _rowNumber;

		public string Data => _data;

        /// <summary>
        /// Null strings are stored as empty.
        /// </summary>
        internal void WriteToBinary(BinaryWriter writer)
        {
            writer.Write(_tableName ?? String.Empty);
            writer.Write(_rowNumber);
            writer.Write(_data ?? String.Empty);
        }

        internal static TableTargetPlanValue CreateFromBinary(BinaryReader reader, CollectibleStringCache stringCache)
        {
            var tableName = reader.ReadString();
            var rowNumber = reader.ReadInt32();
            var data = reader.ReadString();

            // stringCache must not be null here; ReadAsEnumerable, the only caller in this class,
            // always supplies one.
            tableName = stringCache.Get(tableName);

            return new TableTargetPlanValue(tableName, rowNumber, data);
        }
	}
}
