/*
 * Wraps one SqliteConnection and runs all SQL against a single table, TheTable, keyed by the
 * integer column dorvetec_row_number. CreateTable makes the key-only table, and AddColumn and
 * CreateIndex extend it. The Prepare* helpers in SqliteTableExtensions return prepared insert or
 * update statements plus column binders for bulk writes. Read methods return commands that the
 * caller executes and disposes; their rows are ordered by row number. Two nested value types carry
 * column name/type pairs: one read back from the table, one describing columns to write, whose
 * types map through ToColumnType.
 */
using App.ResourceLocations;
using Microsoft.Data.Sqlite;
using BradeLor.Internal.GridData;
using SQLitePCL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Querying
{
	/// <summary>
	/// Holds nothing but the connection, so copies of this struct work against the same database
	/// and see the same TheTable.
	/// </summary>
	internal readonly struct SqliteGridTable
	{
		private readonly SqliteConnection _connection;

		public SqliteGridTable(SqliteConnection connection)
		{
			_connection = connection;
		}

		/// <summary>
		/// The key is bound as a parameter, but the field name is spliced into the SQL inside
		/// brackets. ORDER BY with LIMIT 1 yields only the matching row with the lowest row number.
		/// </summary>
		public SqliteCommand SelectByKeyObject(SqlIdentifier fieldName, object theKeyValue)
		{
			var command = _connection.CreateCommand();
			command.CommandText = $"SELECT * FROM TheTable WHERE [{fieldName}] = $keyValue ORDER BY dorvetec_row_number LIMIT 1";
			var parameter = command.CreateParameter();
			parameter.ParameterName = "$keyValue";
			parameter.Value = theKeyValue;
			command.Parameters.Add(parameter);
			return command;
		}

		/// <summary>
		/// Fetches at most one row only to read the result schema, so the array gives one entry per
		/// column in table order.
		/// </summary>
		public TableFieldInfo[] GetColumns()
		{
			using var dbCommand = _connection.CreateCommand();
			dbCommand.CommandText = "SELECT * FROM TheTable LIMIT 1";
			using var dataReader = dbCommand.ExecuteReader();
			var list = new List<TableFieldInfo>();
			for (var index = 0; index < dataReader.FieldCount; ++index)
				list.Add(new TableFieldInfo(dataReader.GetName(index), dataReader.GetDataTypeName(index)));
			return list.ToArray();
		}

		/// <summary>
		/// The caller owns the returned command and must dispose it.
		/// </summary>
		public SqliteCommand CreateSelectAllCommand()
		{
			var command = _connection.CreateCommand();
			command.CommandText = "SELECT * FROM TheTable ORDER BY dorvetec_row_number";
			return command;
		}

		/// <summary>
		/// Unlike SelectByKeyObject there is no LIMIT, so every matching row comes back in
		/// row-number order.
		/// </summary>
		public SqliteCommand SelectByKeyText(SqlIdentifier fieldName, string theKeyValue)
		{
			var command = _connection.CreateCommand();
			command.CommandText = $"SELECT * FROM TheTable WHERE [{fieldName}] = $keyValue ORDER BY dorvetec_row_number";
			var parameter = command.CreateParameter();
			parameter.ParameterName = "$keyValue";
			parameter.Value = theKeyValue;
			command.Parameters.Add(parameter);
			return command;
		}

		/// <summary>
		/// Example: a long 5 read from SQLite gives 5; a long beyond the int range makes
		/// Convert.ToInt32 throw OverflowException.
		/// </summary>
		public int? ToNullableInt(object recordObj)
		{
			// Null and DBNull give null; other values go through Convert.ToInt32.
			return recordObj == null || recordObj is DBNull ? (int?)null : Convert.ToInt32(recordObj);
		}

		/// <summary>
		/// WITHOUT ROWID makes dorvetec_row_number the storage key, so row numbers must be unique
		/// and non-null. Data columns are added afterwards through AddColumn.
		/// </summary>
		public void CreateTable()
		{
			using var dbCommand = _connection.CreateCommand();
			dbCommand.CommandText =
				"CREATE TABLE TheTable ( dorvetec_row_number INTEGER NOT NULL, PRIMARY KEY (dorvetec_row_number) ) WITHOUT ROWID";
			dbCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// Removes every row but keeps the columns and indexes.
		/// </summary>
		public void ClearRows()
		{
			using var dbCommand = _connection.CreateCommand();
			dbCommand.CommandText = "DELETE FROM TheTable";
			dbCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// count() skips NULLs, so a NULL group counts 0 and never passes HAVING. Values are turned
		/// into strings and blank ones are dropped. Example: values a, a, b, NULL, NULL give {"a"}.
		/// </summary>
		public HashSet<string> FindDuplicateValues(SqlIdentifier fieldName)
		{
			using (var cmd = _connection.CreateCommand())
			{
				cmd.CommandText =
					$"SELECT [{fieldName}], count([{fieldName}]) as dorvetec_duplicate_value_count FROM TheTable GROUP BY [{fieldName}] HAVING dorvetec_duplicate_value_count > 1";
				using (var dataReader = cmd.ExecuteReader())
				{
					// The grouped column is found by the plain field name, since the bracketed
					// select column is returned under that name.
					var ordinal = dataReader.GetOrdinal(fieldName.ToString());
					return
						new HashSet<string>(dataReader.OfType<IDataRecord>().Select(record => record.GetValue(ordinal)?.ToString())
							.Where(value => !string.IsNullOrWhiteSpace(value)).Select(value => value));
				}
			}
		}

		/// <summary>
		/// The type text is the enum member's name, e.g. INTEGER. Rows that already exist get NULL
		/// in the new column.
		/// </summary>
		public void AddColumn(SqlIdentifier fieldName, SqliteColumnType type)
		{
			using var dbCommand = _connection.CreateCommand();
			dbCommand.CommandText = $"ALTER TABLE TheTable ADD COLUMN [{fieldName}] {type}";
			dbCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// The row-number column is passed first and the data columns after it. The code takes
		/// binder 0 as the row-number binder and removes it, so parameters lines up with
		/// columnNameAndTypeMappings. Example: columns A, B give binders [row, A, B], then row is
		/// the out binder and parameters is [A, B].
		/// </summary>
		public sqlite3_stmt CreateTableWithColumns(IEnumerable<InsertColumnSchema> columnNameAndTypeMappings,
			out ColumnBinder retrNumParamWithType,
			out List<ColumnBinder> parameters)
		{
			var statement = SqliteTableExtensions.PrepareInsert(_connection, (SqlIdentifier)"TheTable",
				new[] { ("dorvetec_row_number", SqliteColumnType.INTEGER) },
				columnNameAndTypeMappings.Select(column => (column.Name, ToColumnType(column.DataType))), out parameters);
			retrNumParamWithType = parameters[0];
			parameters.RemoveAt(0);
			return statement;
		}

		/// <summary>
		/// Prepares an update whose WHERE binder, retrNumParam, targets dorvetec_row_number as
		/// INTEGER. Each column's grid type is mapped through ToColumnType.
		/// </summary>
		public sqlite3_stmt CreateTableWithRowKey(IEnumerable<InsertColumnSchema> columnNames, out ColumnBinder retrNumParam,
			out List<ColumnBinder> parameters)
		{
			return SqliteTableExtensions.PrepareUpdate(_connection, (SqlIdentifier)"TheTable", (SqlIdentifier)"dorvetec_row_number",
				columnNames.Select(column => (column.Name, ToColumnType(column.DataType))), out retrNumParam, out parameters,
				SqliteColumnType.INTEGER);
		}

		/// <summary>
		/// Same as CreateTableWithRowKey, but the rows are matched on a caller-named column of a
		/// caller-given type.
		/// </summary>
		public sqlite3_stmt CreateTableWithKey(IEnumerable<InsertColumnSchema> columnNames, string retrNumFieldName,
			SqliteColumnType retrNumColumnDataType, out ColumnBinder retrNumParam, out List<ColumnBinder> parameters)
		{
			return SqliteTableExtensions.PrepareUpdate(_connection, (SqlIdentifier)"TheTable", (SqlIdentifier)retrNumFieldName,
				columnNames.Select(column => (column.Name, ToColumnType(column.DataType))), out retrNumParam, out parameters, retrNumColumnDataType);
		}

		public void InsertRowNumber(int retrNum)
		{
			SqliteTableExtensions.InsertRowAt(_connection, (SqlIdentifier)"TheTable", (SqlIdentifier)"dorvetec_row_number", retrNum);
		}

		public void RemoveRowNumber(int retrNum)
		{
			SqliteTableExtensions.DeleteRowAt(_connection, (SqlIdentifier)"TheTable", (SqlIdentifier)"dorvetec_row_number", retrNum);
		}

		/// <summary>
		/// MAX over an empty table returns NULL, which matches neither pattern and gives 0. SQLite
		/// integers arrive as long and are cast to int. Example: rows 1, 2, 7 give 7.
		/// </summary>
		public int GetMaxRowNumber()
		{
			using var dbCommand = _connection.CreateCommand();
			dbCommand.CommandText = "SELECT MAX(dorvetec_row_number) FROM TheTable";
			var result = dbCommand.ExecuteScalar();
			return result is int obj ? obj : result is long num ? (int) num : 0;
		}

		/// <summary>
		/// The index name embeds the field name, e.g. field Price gives TheTable_Price_idx. Calling
		/// this twice for one field fails, because the name already exists and there is no IF NOT
		/// EXISTS.
		/// </summary>
		public void CreateIndex(SqlIdentifier fieldName)
		{
			using var dbCommand = _connection.CreateCommand();
			dbCommand.CommandText = $"CREATE INDEX TheTable_{fieldName}_idx ON TheTable ([{fieldName}])";
			dbCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// Uses exact, case-sensitive matches. Any other text, including null or "integer", falls
		/// back to TEXT.
		/// </summary>
		public static SqliteColumnType ToColumnType(string gridColumnDataType)
		{
			var columnType = SqliteColumnType.TEXT;
			if (gridColumnDataType == "Integer")
				columnType = SqliteColumnType.INTEGER;
			else if (gridColumnDataType == "Real")
				columnType = SqliteColumnType.REAL;
			else if (gridColumnDataType == "Boolean")
				columnType = SqliteColumnType.BOOLEAN;
			else if (gridColumnDataType == "DateTime")
				columnType = SqliteColumnType.DATETIME;
			return columnType;
		}

		/// <summary>
		/// A column name and type as read back from the table. Equality compares both strings
		/// ordinally.
		/// </summary>
		public readonly struct TableFieldInfo : IEquatable<TableFieldInfo>
		{
			private readonly string _Name;
			private readonly string _FieldType;

			public TableFieldInfo(string name, string fieldType)
			{
				_Name = name;
				_FieldType = fieldType;
			}

			public string Name => _Name;

			public string FieldType => _FieldType;

			/// <summary>
			/// Produces text such as "FieldInfo { Name = Id, FieldType = INTEGER }".
			/// </summary>
			public override string ToString()
			{
				var stringBuilder = new StringBuilder();
				stringBuilder.Append("FieldInfo");
				stringBuilder.Append(" { ");
				if (AppendMembers(stringBuilder))
					stringBuilder.Append(' ');
				stringBuilder.Append('}');
				return stringBuilder.ToString();
			}

			private bool AppendMembers(StringBuilder builder)
			{
				builder.Append("Name = ");
				builder.Append(Name);
				builder.Append(", FieldType = ");
				builder.Append(FieldType);
				return true;
			}

			public static bool operator !=(TableFieldInfo left, TableFieldInfo right) => !(left == right);

			public static bool operator ==(TableFieldInfo left, TableFieldInfo right) => left.Equals(right);

			public override int GetHashCode()
			{
				// Mixes the name hash with a multiplier so that swapped name and type values tend
				// to hash differently. A null string hashes as 0.
				return EqualityComparer<string>.Default.GetHashCode(_Name) * -1521134295 +
				       EqualityComparer<string>.Default.GetHashCode(_FieldType);
			}

			public override bool Equals(object obj)
			{
				return obj is TableFieldInfo other && Equals(other);
			}

			public bool Equals(TableFieldInfo other)
			{
				if (!EqualityComparer<string>.Default.Equals(_Name, other._Name))
					return false;
				return EqualityComparer<string>.Default.Equals(_FieldType, other._FieldType);
			}

			public void Deconstruct(out string name, out string fieldType)
			{
				name = Name;
				fieldType = FieldType;
			}
		}

		/// <summary>
		/// Describes a column to write. DataType holds the grid type name that ToColumnType maps to
		/// an SQLite type.
		/// </summary>
		public readonly struct InsertColumnSchema : IEquatable<InsertColumnSchema>
		{
			private readonly string _Name;
			private readonly string _DataType;

			public InsertColumnSchema(string name, string dataType)
			{
				_Name = name;
				_DataType = dataType;
			}

			public string Name => _Name;

			public string DataType => _DataType;

			public override string ToString()
			{
				var stringBuilder = new StringBuilder();
				stringBuilder.Append("InsertColumnSchema");
				stringBuilder.Append(" { ");
				if (AppendMembers(stringBuilder))
					stringBuilder.Append(' ');
				stringBuilder.Append('}');
				return stringBuilder.ToString();
			}

			private bool AppendMembers(StringBuilder builder)
			{
				builder.Append("Name = ");
				builder.Append(Name);
				builder.Append(", DataType = ");
				builder.Append(DataType);
				return true;
			}

			public static bool operator !=(InsertColumnSchema left, InsertColumnSchema right) => !(left == right);

			public static bool operator ==(InsertColumnSchema left, InsertColumnSchema right) => left.Equals(right);

			public override int GetHashCode()
			{
				// Same hash scheme as TableFieldInfo, so equal instances always produce equal
				// hashes.
				return EqualityComparer<string>.Default.GetHashCode(_Name) * -1521134295 +
				       EqualityComparer<string>.Default.GetHashCode(_DataType);
			}

			public override bool Equals(object obj)
			{
				return obj is InsertColumnSchema other && Equals(other);
			}

			public bool Equals(InsertColumnSchema other)
			{
				if (!EqualityComparer<string>.Default.Equals(_Name, other._Name))
					return false;
				return EqualityComparer<string>.Default.Equals(_DataType, other._DataType);
			}

			public void Deconstruct(out string name, out string dataType)
			{
				name = Name;
				dataType = DataType;
			}
		}
	}
}
