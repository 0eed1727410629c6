/*
 * Reads and writes table rows as a binary stream and rewrites such streams row by row. Version 2,
 * the format written here, is an int 2 followed by records that each start with a byte 1, ending
 * with a byte 0. Version 1, which can still be read, is an int count followed by the records.
 * ValueWriter handles the header and terminator, TableRowValue handles each record's fields, and
 * the static helpers move rows from a reader to a writer without holding them all in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalteZa;

namespace EltaLin.FileRecords
{
	public class TableRowValues : List<TableRowValue>
    {
		/// <summary>
		/// Writes the version header on construction and the terminator on Dispose, so it must be
		/// disposed after the last row. Without the terminator, a reader runs past the data and
		/// fails.
		/// </summary>
		public class ValueWriter : IDisposable
		{
			public ValueWriter(Func<Stream> openStreamFunc)
			{
				// The stream returned by openStreamFunc is owned here and closed on Dispose.
				ReadStream = openStreamFunc();
				Writer = new BinaryWriter(ReadStream);
				Writer.Write(2); // version 2 is stream version
			}

			public ValueWriter(BinaryWriter writer)
			{
				// A writer passed in is left open on Dispose; only the terminator byte is added.
				Writer = writer;
                Writer.Write(2); // version 2 is stream version

            }

			private Stream ReadStream { get; }

			private BinaryWriter Writer { get; }

			public void Write(TableRowValue value)
			{
				Writer.Write((byte)1); // we found a value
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
        /// Lazy: nothing, not even the version, is read until enumeration starts. A version other
        /// than 1 or 2 yields no rows.
        /// </summary>
        public static IEnumerable<TableRowValue> ReadAsEnumerable(BinaryReader reader, CollectibleStringCache stringCache = null)
        {
            // One cache instance is reused for every row read in this pass.
            if (stringCache == null)
                stringCache = new CollectibleStringCache();

			var version = reader.ReadInt32();

			if (version == 1)
			{
                var count = reader.ReadInt32();
				for (int index = 0; index < count; index++)
					yield return TableRowValue.CreateFromBinary(reader, stringCache);
			}
			else if(version == 2)
			{
				var readResult = reader.ReadByte();
				while(readResult == 1)
				{
					yield return TableRowValue.CreateFromBinary(reader, stringCache);
					readResult = reader.ReadByte();
				}
			}
        }

        /// <summary>
        /// Copies rows from reader to writer. Before the row at position p, and once more after the
        /// last row, createForInsertion(p) may return a row to insert. updateAction maps each
        /// existing row, and a null result drops that row, so a null updateAction drops every
        /// existing row. Returns whether the number of rows written equals rows read plus
        /// countDiff. For example, reading 5 rows, dropping one and inserting one writes 5, which
        /// matches with countDiff 0.
        /// </summary>
        public static Boolean StreamFromTo(BinaryReader reader, BinaryWriter writer, Func<TableRowValue, TableRowValue> updateAction, int countDiff = 0, Func<Int32, TableRowValue> createForInsertion = null)
        {
            int recordCount = 0;
            int pNo = 0;
            using (var valueWriter = new ValueWriter(writer))
            {
                foreach (var newv in ReadAsEnumerable(reader))
                {
	                TableRowValue beforeRow = createForInsertion != null ? createForInsertion(pNo) : null;
	                if (beforeRow != null)
	                {
		                valueWriter.Write(beforeRow);
		                recordCount++;
	                }
	                TableRowValue result = updateAction != null ? updateAction(newv) : null;
                    if (result != null)
                    {
                        valueWriter.Write(result);
                        recordCount++;
                    }
                    pNo++;
                }
                // pNo now equals the number of rows read, so this offers an append after the last
                // row.
                TableRowValue lastRow = createForInsertion != null ? createForInsertion(pNo) : null;
                if (lastRow != null)
                {
	                valueWriter.Write(lastRow);
	                recordCount++;
                }
            }

            return pNo + countDiff == recordCount;
        }

        /// <summary>
        /// Writes the rows from createForInsertion(0) to createForInsertion(count - 1), stopping at
        /// the first null. Returns true only if all count rows were produced; for example, count 3
        /// with a null at index 2 writes two rows and returns false.
        /// </summary>
        public static Boolean StreamTo(BinaryWriter writer, Int32 count, Func<Int32, TableRowValue> createForInsertion)
        {
            int recordCount = 0;
            using (var valueWriter = new ValueWriter(writer))
            {
                for (int i = 0; i < count; i++)
                {
	                TableRowValue result = createForInsertion != null ? createForInsertion(i) : null;
	                if (result == null) break;
	                valueWriter.Write(result);
	                recordCount++;
                }
            }

            return count == recordCount;
        }
    }

    /// <summary>
    /// Immutable pair naming a table and a row number within it.
    /// </summary>
    public struct TableRowValueIncomingRelation
    {
	    private readonly string _tableName;
	    private readonly int _rowNumber;

	    public TableRowValueIncomingRelation(string tableName, int rowNumber)
	    {
		    this._tableName = tableName;
		    this._rowNumber = rowNumber;
	    }

	    public string TableName => _tableName;

	    public int RowNumber => _rowNumber;
    }

	public class TableRowValue
	{
		private readonly string _tableName;
		private Int32 _rowNumber;
		private string _data;
        private string _innerJoinData;
        private TableRowValueIncomingRelation[] _incomingRelations;

        public TableRowValue(string tableName, Int32 rowNumber, string data, string innerJoinData, TableRowValueIncomingRelation[] incomingRelations)
		{
			_tableName = tableName;
			_rowNumber = rowNumber;
			_data = data;
            _innerJoinData = innerJoinData;
            _incomingRelations = incomingRelations;
		}

		public string TableName => _tableName;

        public Int32 RowNumber
		{
			get => _rowNumber;
			set => _rowNumber = value;
        }

        public string Data
        {
	        get => _data;
	        set => _data = value;
        }
        public string InnerJoinData
        {
	        get => _innerJoinData;
	        set => _innerJoinData = value;
        }

        public TableRowValueIncomingRelation[] IncomingRelations
        {
	        get => _incomingRelations;
	        set => _incomingRelations = value;
        }

        internal void WriteToBinary(BinaryWriter writer)
		{
			// Null strings are stored as empty, and a null relation array as a zero count. After a
			// round trip, a null or empty relation array reads back as null.
			writer.Write(_tableName ?? String.Empty);
			writer.Write(_rowNumber);
			writer.Write(_data ?? String.Empty);
            writer.Write(_innerJoinData ?? String.Empty);
            writer.Write(_incomingRelations != null ? _incomingRelations.Length : 0);
            foreach (var ir in _incomingRelations ?? Enumerable.Empty<TableRowValueIncomingRelation>())
            {
	            writer.Write(ir.TableName ?? String.Empty);
	            writer.Write(ir.RowNumber);
            }
        }

        /// <summary>
        /// Reads the fields in the order WriteToBinary writes them. Table names, and any data or
        /// inner-join data equal to "{ }", go through the shared cache; other data strings are kept
        /// as read.
        /// </summary>
        internal static TableRowValue CreateFromBinary(BinaryReader reader, CollectibleStringCache stringCache)
        {
			var tableName = reader.ReadString();
			var rowNumber = reader.ReadInt32();
			var data = reader.ReadString();
			var innerJoinData = reader.ReadString();

			// Encoding a common empty string in a stream serializer for over a hundred million values is just overkill
			if (data == "{ }")
			   data = stringCache.Get(data);

		   // Encoding a common empty string in a stream serializer for over a hundred million values is just overkill
		   if (innerJoinData == "{ }")
			   innerJoinData = stringCache.Get(innerJoinData);

			var incomingRelationsCount = reader.ReadInt32();
            TableRowValueIncomingRelation[] incomingRelations = null;
            // A zero or negative count leaves the relation array null.
            if (incomingRelationsCount > 0)
            { 
                incomingRelations = new TableRowValueIncomingRelation[incomingRelationsCount];
                for (int index = 0; index < incomingRelationsCount; index++)
                {
                    var irTableName = reader.ReadString();
                    irTableName = stringCache.Get(irTableName);
                    var irRowNumber = reader.ReadInt32();

                    incomingRelations[index] = new TableRowValueIncomingRelation(irTableName, irRowNumber);
                }
            }

            tableName = stringCache.Get(tableName);

            return new TableRowValue(tableName, rowNumber, data, innerJoinData, incomingRelations);
        }

		/// <summary>
		/// Returns the record at zero-based stream position rownum, not the one whose RowNumber
		/// matches, by parsing every record before it. For example, rownum 2 parses three records
		/// and returns the third. In version 2, reaching the terminator first returns null.
		/// </summary>
		public static TableRowValue ReadTableRowFromBinary(BinaryReader reader, Int32 rownum)
		{
			var version = reader.ReadInt32();
			// The version 1 count is consumed so that the first record is read next.
			var rowCount = version == 1 ? reader.ReadInt32() : 0;
			CollectibleStringCache sc = new CollectibleStringCache();
            TableRowValue tr = null;
            for (int i = 0; i <= rownum; i++)
            {
                if (version == 2 && reader.ReadByte() != 1)
                    return null;
                tr = TableRowValue.CreateFromBinary(reader, sc);
            }

			return tr;
		}

        #region operations

		/// <summary>
		/// Set a row number. 
		/// </summary>
		/// <param name="number"></param>
		public void SetRowNumber(int number)
		{
			_rowNumber = number;
        }

        #endregion
    }
}
