/*
 * Wraps one SQLite table whose rows are keyed by an integer row number, issuing schema and row
 * commands over a connection supplied by the caller. The table starts with only the row-number
 * primary key. Value columns are added later with AddColumn, with their SQL type chosen by
 * ParseColumnType from a data-type name. Most methods build, run and dispose one command, while
 * the two select builders hand an undisposed command back to the caller. Inserts, deletes and
 * updates go through SqliteTableOps, with the row-number column named in each call.
 */
using BradeLor.Internal.GridData;

namespace GridStorage;

using RecordExport;
using Microsoft.Data.Sqlite;
using SQLitePCL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.OwnerGantt;

/// <summary>
/// Holds only the connection and table name, so copies of this struct address the same table on the
/// same connection; the connection is neither opened nor disposed here.
/// </summary>
[MarkerTag]
internal struct SqliteGridTable2
{
	private readonly SqliteConnection _connection;
	private readonly CodeIdentifier _tableName;
	public SqliteGridTable2(SqliteConnection connection, CodeIdentifier tableName)
	{
		_connection = connection;
		_tableName = tableName;
	}

	private SqliteConnection GetConnection()
	{
		return _connection;
	}

	private CodeIdentifier GetTableName()
	{
		return _tableName;
	}

	public void CreateTable()
	{
		using (SqliteCommand command = GetConnection().CreateCommand())
		{
			// WITHOUT ROWID stores rows clustered on the declared primary key, so the row number
			// itself is the storage key; IF NOT EXISTS makes repeat calls a no-op.
			command.CommandText = $"CREATE TABLE IF NOT EXISTS [{GetTableName()}] ( " + "dorvetec_row_number INTEGER NOT NULL, PRIMARY KEY (dorvetec_row_number) ) WITHOUT ROWID";
			command.ExecuteNonQuery();
		}
	}

	public void DropTable()
	{
		using (SqliteCommand command = GetConnection().CreateCommand())
		{
			command.CommandText = $"DROP TABLE IF EXISTS [{GetTableName()}]";
			command.ExecuteNonQuery();
		}
	}

	public bool TableExists()
	{
		using (SqliteCommand command = GetConnection().CreateCommand())
		{
			command.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name=$tableName";
			SqliteParameter parameter = command.CreateParameter();
			parameter.ParameterName = "$tableName";
			parameter.Value = GetTableName().ToString();
			command.Parameters.Add(parameter);
			// The query yields the table's name as a string when a matching table exists and null
			// when none does, which maps to false.
			return command.ExecuteScalar() is string ? true : false;
		}
	}

	public int? GetLastRowNumber()
	{
		using (SqliteCommand command = GetConnection().CreateCommand())
		{
			command.CommandText = $"SELECT dorvetec_row_number FROM [{GetTableName()}] ORDER BY dorvetec_row_number DESC LIMIT 1";
			object result = command.ExecuteScalar();
			// Microsoft.Data.Sqlite returns INTEGER values as long, so the long branch is the
			// usual path: a highest row number of 42 comes back as 42L and is narrowed to 42. An
			// empty table returns no row, giving null.
			return (result is int) ? ((int)result) : ((result is long) ? ((int)((long)result)) : ((int?)null));
		}
	}

	public SqliteCommand CreateSelectByRowCommand(int rowIndex)
	{
		// The caller owns the returned command and must dispose it, since it is not wrapped in
		// using here.
		SqliteCommand command = GetConnection().CreateCommand();
		SqliteParameter parameter = command.CreateParameter();
		parameter.ParameterName = "$rowIndex";
		parameter.Value = rowIndex;
		command.Parameters.Add(parameter);
		command.CommandText = $"SELECT * FROM [{GetTableName()}] WHERE dorvetec_row_number = $rowIndex";
		return command;
	}

	public SqliteCommand CreateSelectByKeyCommand(CodeIdentifier keyColumn, string keyValue)
	{
		SqliteCommand command = GetConnection().CreateCommand();
		// Rows sharing the same key value come back in ascending row-number order.
		command.CommandText = $"SELECT * FROM [{GetTableName()}] WHERE [{keyColumn}] = $keyValue ORDER BY dorvetec_row_number";
		SqliteParameter parameter = command.CreateParameter();
		parameter.ParameterName = "$keyValue";
		parameter.Value = keyValue;
		command.Parameters.Add(parameter);
		return command;
	}

	public void AddColumn(CodeIdentifier columnName, SqliteColumnType columnType)
	{
		using (SqliteCommand command = GetConnection().CreateCommand())
		{
			// SQLite fills the new column with NULL for rows that already exist.
			command.CommandText = $"ALTER TABLE [{GetTableName()}] ADD COLUMN [{columnName}] {columnType}";
			command.ExecuteNonQuery();
		}
	}

	public sqlite3_stmt PrepareInsert(IEnumerable<ColumnSchema> columns, out ColumnInfo rowNumberColumn, out List<ColumnInfo> valueColumns)
	{
		List<ColumnInfo> columnInfos;
		// The row-number column is passed first, so columnInfos[0] is its entry and the rest
		// follow the order of columns; removing index 0 leaves only the value columns.
		sqlite3_stmt statement = SqliteTableOps.A(GetConnection(), GetTableName(), new[] { ("dorvetec_row_number", SqliteColumnType.INTEGER) }, columns.Select(column => (column.GetName(), ParseColumnType(column.GetDataType()))), out columnInfos);
		rowNumberColumn = columnInfos[0];
		columnInfos.RemoveAt(0);
		valueColumns = columnInfos;
		return statement;
	}

	public void CreateIndex(CodeIdentifier columnName)
	{
		using (SqliteCommand command = GetConnection().CreateCommand())
		{
			// The index name joins both names, so table Grid and column Key give Grid_Key_idx;
			// with no IF NOT EXISTS, a second call for the same column makes SQLite throw.
			command.CommandText = $"CREATE INDEX {GetTableName()}_{columnName}_idx ON [{GetTableName()}] ([{columnName}])";
			command.ExecuteNonQuery();
		}
	}

	public void DeleteRow(int rowIndex)
	{
		SqliteTableOps.A(GetConnection(), GetTableName(), (CodeIdentifier)"dorvetec_row_number", rowIndex);
	}

	public void UpdateRow(int rowIndex)
	{
		SqliteTableOps.a(GetConnection(), GetTableName(), (CodeIdentifier)"dorvetec_row_number", rowIndex);
	}

	public static SqliteColumnType ParseColumnType(string dataType)
	{
		// Matching is exact and case-sensitive, and any other name, null included, falls to TEXT:
		// "Integer" maps to INTEGER but "integer" maps to TEXT.
		return dataType switch
		{
			"Integer" => SqliteColumnType.INTEGER,
			"Discrete" => SqliteColumnType.REAL,
			"Size" => SqliteColumnType.REAL,
			"Queue" => SqliteColumnType.REAL,
			"Level" => SqliteColumnType.REAL,
			"Movement" => SqliteColumnType.REAL,
			"DirectedMovement" => SqliteColumnType.REAL,
			"DateTime" => SqliteColumnType.DATETIME,
			"Boolean" => SqliteColumnType.BOOLEAN,
			_ => SqliteColumnType.TEXT,
		};
	}

	/// <summary>
	/// Mutable pair of name and data type with value equality over both strings; PrepareInsert
	/// reads one per value column.
	/// </summary>
	[MarkerTag]
	public struct ColumnSchema : IEquatable<ColumnSchema>
	{
		private string _name;

		private string _dataType;

		public ColumnSchema(string name, string dataType)
		{
			_name = name;
			_dataType = dataType;
		}

		public string GetName()
		{
			return _name;
		}

		public void SetName(string name)
		{
			_name = name;
		}

		public string GetDataType()
		{
			return _dataType;
		}

		public void SetDataType(string dataType)
		{
			_dataType = dataType;
		}

		/// <summary>
		/// Output has the form InsertRowSchema { Name = a, DataType = b }.
		/// </summary>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("InsertRowSchema");
			builder.Append(" { ");
			if (PrintMembers(builder))
			{
				builder.Append(' ');
			}
			builder.Append('}');
			return builder.ToString();
		}

		private bool PrintMembers(StringBuilder builder)
		{
			builder.Append("Name = ");
			builder.Append((object)GetName());
			builder.Append(", DataType = ");
			builder.Append((object)GetDataType());
			return true;
		}

		public static bool operator !=(ColumnSchema left, ColumnSchema right)
		{
			return !(left == right);
		}

		public static bool operator ==(ColumnSchema left, ColumnSchema right)
		{
			return left.Equals(right);
		}

		public override int GetHashCode()
		{
			// The default comparer hashes a null string to 0, so a schema with both fields null
			// hashes to 0.
			return ((EqualityComparer<string>.Default.GetHashCode(_name) * -1521134295) + EqualityComparer<string>.Default.GetHashCode(_dataType));
		}

		public override bool Equals(object obj)
		{
			return obj is ColumnSchema && Equals((ColumnSchema)obj);
		}

		public bool Equals(ColumnSchema other)
		{
			return EqualityComparer<string>.Default.Equals(_name, other._name) && EqualityComparer<string>.Default.Equals(_dataType, other._dataType);
		}

		public void Deconstruct(out string name, out string dataType)
		{
			name = GetName();
			dataType = GetDataType();
		}
	}
}
