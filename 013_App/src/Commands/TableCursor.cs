/*
 * Wraps one SQLite table keyed by an integer row-number column and runs DDL and queries through
 * the connection given at construction. Every method builds its own command from the two stored
 * values, so the struct holds no other state. Reads, inserts and indexes need the table, and any
 * extra columns, to exist first, so CreateTable and AddColumn come before them. Row shifting and
 * insert preparation go to SqliteTableExtensions, which is handed the row-number column each time.
 */
using System.Collections.Generic;
using System.Linq;
using App.ResourceLocations;
using Microsoft.Data.Sqlite;
using Querying;
using BradeLor.Internal.GridData;
using SQLitePCL;

namespace Commands;

internal readonly struct TableCursor {
	private readonly SqliteConnection _connection;
	private readonly SqlIdentifier _tableName;

	public TableCursor(SqliteConnection connection, SqlIdentifier tableName) {
		_connection = connection;
		_tableName = tableName;
	}

	#region Table access
	/// <summary>
	/// Create the user data table if it doesn't already exist.
	/// </summary>
	public void CreateTable() {
		using var command = _connection.CreateCommand();

		// WITHOUT ROWID requires an explicit primary key, so the row number serves as the key and
		// two rows can never share a number.
		command.CommandText
			= $"CREATE TABLE IF NOT EXISTS [{_tableName}] ( "
			+ $"dorvetec_row_number INTEGER NOT NULL, "
			+ $"PRIMARY KEY (dorvetec_row_number) "
			+ $") WITHOUT ROWID";
		command.ExecuteNonQuery();
	}

	/// <summary>
	/// Drop the user data table if it exists.
	/// </summary>
	public void DropTable() {
		using var command = _connection.CreateCommand();

		command.CommandText = $"DROP TABLE IF EXISTS [{_tableName}]";
		command.ExecuteNonQuery();
	}

	/// <summary>
	/// Test if the sqlite table exists.
	/// </summary>
	/// <returns>True if the table exists.</returns>
	public bool TableExists() {
		using var command = _connection.CreateCommand();

		var param = command.CreateParameter();
		param.ParameterName = "$tableName";
		param.Value = _tableName.ToString();
		command.Parameters.Add(param);

		command.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name=$tableName";
		// ExecuteScalar yields null when sqlite_master has no matching row, which fails the string
		// test and returns false.
		return command.ExecuteScalar() is string;
	}

	public int? GetLastRowNumber() {
		using var command = _connection.CreateCommand();

		command.CommandText = $"SELECT dorvetec_row_number FROM [{_tableName}] ORDER BY dorvetec_row_number DESC LIMIT 1";
		// An empty table gives null. SQLite hands INTEGER values back as long, so a stored 42
		// arrives as 42L and is narrowed to 42; a value above int range would not survive the
		// cast.
		return command.ExecuteScalar() switch {
			int x  => x,
			long y => (int) y,
			_      => null
		};
	}

	public SqliteCommand SelectRowCommand(int rowIndex) {
		// The command is returned undisposed, so the caller owns it and must dispose it after
		// reading.
		var command = _connection.CreateCommand();

		var param = command.CreateParameter();
		param.ParameterName = "$rowIndex";
		param.Value = rowIndex;
		command.Parameters.Add(param);

		command.CommandText = $"SELECT * FROM [{_tableName}] WHERE dorvetec_row_number = $rowIndex";
		return command;
	}

	public SqliteCommand SelectByKeyCommand(SqlIdentifier columnName, string indexKey) {
		// Assumes that the index was already created on the column.

		var command = _connection.CreateCommand();
		// Rows sharing the key come back in row-number order; as with SelectRowCommand, the caller
		// disposes the command.
		command.CommandText = $"SELECT * FROM [{_tableName}] WHERE [{columnName}] = $keyValue ORDER BY dorvetec_row_number";

		var indexKeyParam = command.CreateParameter();
		indexKeyParam.ParameterName = "$keyValue";
		indexKeyParam.Value = indexKey;
		command.Parameters.Add(indexKeyParam);

		return command;
	}

	public void AddColumn(SqlIdentifier columnName, SqliteColumnType columnType) {
		using var command = _connection.CreateCommand();

		command.CommandText = $"ALTER TABLE [{_tableName}] ADD COLUMN [{columnName}] {columnType}";
		command.ExecuteNonQuery();
	}

	public sqlite3_stmt PrepareInsert(IEnumerable<InsertColumn> columnDefinitions, out ColumnBinder stmtHandle, out List<ColumnBinder> columnHandles) {
		// The row-number column is listed first, ahead of the caller's columns, each of whose type
		// strings go through ParseColumnType.
		var stmt = SqliteTableExtensions.PrepareInsert(
			_connection,
			_tableName,
			[
				("dorvetec_row_number", SqliteColumnType.INTEGER)
			], columnDefinitions.Select(x => (x.Name, ParseColumnType(x.DataType))),
			out var columnHandleList);

		// The first binder is split off as the row-number binder, leaving columnHandles aligned
		// one-to-one with columnDefinitions.
		stmtHandle = columnHandleList[0];
		columnHandleList.RemoveAt(0);
		columnHandles = columnHandleList;

		return stmt;
	}

	public void CreateIndex(SqlIdentifier columnName) {
		using var command = _connection.CreateCommand();

		// There is no IF NOT EXISTS here, so indexing the same column twice makes SQLite raise an
		// error for the duplicate index name.
		command.CommandText = $"CREATE INDEX [{_tableName}_{columnName}_idx] ON [{_tableName}] ([{columnName}])";
		command.ExecuteNonQuery();
	}
	#endregion

	#region Basic structural operations
	public void ApplyRowNumber(int rowIndex) {
		SqliteTableExtensions.InsertRowAt(_connection, _tableName, (SqlIdentifier) "dorvetec_row_number", rowIndex);
	}

	public void RemoveRowNumber(int rowIndex) {
		SqliteTableExtensions.DeleteRowAt(_connection, _tableName, (SqlIdentifier) "dorvetec_row_number", rowIndex);
	}

	/// <summary>
	/// Matching is exact and case-sensitive: "Size" maps to REAL, while "integer" or any unknown
	/// name falls through to TEXT.
	/// </summary>
	public static SqliteColumnType ParseColumnType(string columnType) => columnType switch {
		"Integer"          => SqliteColumnType.INTEGER,
		"Discrete"         => SqliteColumnType.REAL,
		"Size"             => SqliteColumnType.REAL,
		"Queue"            => SqliteColumnType.REAL,
		"Level"            => SqliteColumnType.REAL,
		"Movement"         => SqliteColumnType.REAL,
		"DirectedMovement" => SqliteColumnType.REAL,
		"DateTime"         => SqliteColumnType.DATETIME,
		"Boolean"          => SqliteColumnType.BOOLEAN,
		_                  => SqliteColumnType.TEXT
	};
	#endregion

	#region Types
	public readonly record struct InsertColumn(string Name, string DataType);
	#endregion
}
