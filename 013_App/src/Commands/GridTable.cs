/*
 * Keeps a grid in one SQLite table keyed by dorvetec_row_number, where each grid column is stored
 * as four physical columns: status, value, upper bound and lower bound. CreateTable makes the
 * key-only table, AddValueColumns widens it per grid column, AddRowNumber inserts keys, and the
 * statement returned by PrepareValueQuery fills values into rows that already exist. Reads go
 * through GetLastRowNumber, CreateRowQuery or a RowReader, which finds its column positions once
 * and then reuses one parameterized command. The struct holds only the connection and table name,
 * and each query method creates its own command.
 */
namespace Commands;

using System;
using System.Linq;
using Microsoft.Data.Sqlite;
using BradeLor.Internal.GridData;

using Querying;
using App.ResourceLocations;

// just exixts to visually organize some methods
// it's a struct to reduce heap allocations caused by cases
// where no individual methods from get*/set* used
readonly struct GridTable
{
	readonly SqliteConnection _connection;
	readonly SqlIdentifier _table_name;
	
	/// <summary>
	/// No checks are made here; a default GridTable has a null connection and fails on first use.
	/// </summary>
	public GridTable(SqliteConnection connection, SqlIdentifier table_name)
	{
		_connection = connection;	
		_table_name = table_name;
	}
	
	
	public void CreateTable()
	{
		using var cmd = this._connection.CreateCommand();
		// WITHOUT ROWID makes dorvetec_row_number the only key, so a duplicate row number fails on
		// insert instead of adding a second row.
		cmd.CommandText = $"CREATE TABLE IF NOT EXISTS [{this._table_name}] ( "+
		"dorvetec_row_number INTEGER NOT NULL, "+
		$"PRIMARY KEY (dorvetec_row_number) ) WITHOUT ROWID";
		// Because of IF NOT EXISTS, calling this again leaves an existing table as it is, even one
		// whose columns differ.
		cmd.ExecuteNonQuery();
	}
	
	public void DropTable()
	{
		using var cmd = this._connection.CreateCommand();
		cmd.CommandText =
		$"DROP TABLE IF EXISTS [{_table_name}]";
		cmd.ExecuteNonQuery();		
	}
	
	public bool TableExists()
	{
		using var cmd = this._connection.CreateCommand();
		// The parameter holds the bare name without brackets, which is how sqlite_master stores
		// it.
		cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name=$name";
		cmd.Parameters.AddWithValue("$name", $"{this._table_name}");
		// ExecuteScalar yields null when no row matches, so the type test gives false.
		return cmd.ExecuteScalar() is string;
	}
	
	
	
	
	
	/// <summary>
	/// These suffix helpers are shared by AddValueColumns, PrepareValueQuery and RowReader, so all
	/// three must agree; for column Temp they give Temp_Status, Temp_Value, Temp_UpperBound and
	/// Temp_LowerBound.
	/// </summary>
	public static string StatusColumnName(SqlIdentifier column_name) => $"{column_name}_Status";
	public static string ValueColumnName(SqlIdentifier column_name) => $"{column_name}_Value";
	public static string UpperBoundColumnName(SqlIdentifier column_name) => $"{column_name}_UpperBound";
	public static string LowerBoundColumnName(SqlIdentifier column_name) => $"{column_name}_LowerBound";
	
	/// <summary>
	/// Status is always TEXT, while the other three columns take the text of type; adding a grid
	/// column twice makes SQLite reject the duplicate column name.
	/// </summary>
	public void AddValueColumns(SqlIdentifier column_name, BradeLor.Internal.GridData.SqliteColumnType type)
	{
		var command_text_colections = new string[] {
			$"ALTER TABLE [{this._table_name}] ADD COLUMN [{StatusColumnName(column_name)}] TEXT",
			$"ALTER TABLE [{this._table_name}] ADD COLUMN [{ValueColumnName(column_name)}] {type}",
			$"ALTER TABLE [{this._table_name}] ADD COLUMN [{UpperBoundColumnName(column_name)}] {type}",
			$"ALTER TABLE [{this._table_name}] ADD COLUMN [{LowerBoundColumnName(column_name)}] {type}",
		};
		
		// Each ALTER runs as its own command, and nothing here wraps them in a transaction.
		foreach (var cmd_text in command_text_colections) {
			using var cmd = this._connection.CreateCommand();
			cmd.CommandText = cmd_text;
			cmd.ExecuteNonQuery();
		}
	}

	public SQLitePCL.sqlite3_stmt PrepareRowNumberQuery(out ColumnBinder GetRowNumberFromInsertedSqliteRowid_1)
	{
		var statement = SqliteTableExtensions.PrepareInsert(								
			_connection,
			_table_name,
			new[] {
				("dorvetec_row_number", BradeLor.Internal.GridData.SqliteColumnType.INTEGER),
			}, Enumerable.Empty<(string, BradeLor.Internal.GridData.SqliteColumnType)>(),
			out var columns_names
		);
		
		// Only one column was passed, so the single binder refers to dorvetec_row_number.
		GetRowNumberFromInsertedSqliteRowid_1 = columns_names[0];
		return statement;
	}
	
	
	public SQLitePCL.sqlite3_stmt PrepareValueQuery(
		string column_name,
		BradeLor.Internal.GridData.SqliteColumnType type,
		out ColumnBinder GetRowNumberFromInsertedSqliteRowid_1,
		out ColumnBinder GetStatusColumnIndex_2,
		out ColumnBinder GetValueColumnIndex_3,
		out ColumnBinder GetUpperBoundColumnIndex_4,
		out ColumnBinder GetLowerBoundColumnIndex_5
		)
	{
		// Wrapping the name lets the suffix helpers build exactly the names AddValueColumns
		// created.
		SqlIdentifier column_name_ = new(column_name);
		
		// The update is keyed on dorvetec_row_number, so it only changes a row that AddRowNumber or
		// the insert statement already created.
		var result = SqliteTableExtensions.PrepareUpdate(
			_connection,
			_table_name,
			(SqlIdentifier)"dorvetec_row_number",
			new (string, BradeLor.Internal.GridData.SqliteColumnType)[] {
				(StatusColumnName(column_name_), BradeLor.Internal.GridData.SqliteColumnType.TEXT),
				(ValueColumnName(column_name_), type),
				(UpperBoundColumnName(column_name_), type),
				(LowerBoundColumnName(column_name_), type),
			}, out GetRowNumberFromInsertedSqliteRowid_1, out var columns_names, BradeLor.Internal.GridData.SqliteColumnType.INTEGER);
			
			// The binders come back in the order of the tuple array: status, value, upper bound,
			// lower bound.
			GetStatusColumnIndex_2 = columns_names[0];
			GetValueColumnIndex_3 = columns_names[1];
			GetUpperBoundColumnIndex_4 = columns_names[2];
			GetLowerBoundColumnIndex_5 = columns_names[3];
			return result;
	}
	
	
	/// <summary>
	/// With rows numbered 1, 2 and 5 this returns 5; with an empty table ExecuteScalar gives null,
	/// so the result is null. A long beyond int range is cut down by the unchecked cast.
	/// </summary>
	public Nullable<int> GetLastRowNumber() {
		using var cmd = this._connection.CreateCommand();
		cmd.CommandText = $"SELECT dorvetec_row_number FROM [{this._table_name}] ORDER BY dorvetec_row_number DESC LIMIT 1";
		
		return cmd.ExecuteScalar() switch {
			int integral_type => (int) integral_type,
			long long_type => (int) long_type,
			_ => null
		};	
	}
	
	/// <summary>
	/// The caller owns the returned command and must dispose it; the primary key means at most one
	/// row matches.
	/// </summary>
	public SqliteCommand CreateRowQuery(int rowIndex) {
		var command = _connection.CreateCommand();
		var parameter = command.CreateParameter();
		parameter.ParameterName = "$rowIndex";
		parameter.Value = rowIndex;
		command.Parameters.Add(parameter);
		command.CommandText = 
		$"SELECT * FROM [{this._table_name}] WHERE dorvetec_row_number = $rowIndex";
		return command; 
	}
	
	
	public IRowReader OpenRowReader(string column_name) {
		return new RowReader(column_name, this._connection, this._table_name);
	}
	
	public interface IRowReader : System.IDisposable {
		bool ReadTargetRowValue(int rowIndex, out string status, out object value, out object upper_bound, out object lower_bound);
	}

	/// <summary>
	/// An index left at -1 means that physical column was not found in the table.
	/// </summary>
	class RowReader : IRowReader {
		
		readonly int _column_status_index = -1;
		readonly int _column_value_index = -1;
		readonly int _column_upperBound_index = -1;
		readonly int _column_lowerBound_index = -1;
		readonly SqliteCommand _cmd;
		readonly Microsoft.Data.Sqlite.SqliteParameter _rowIndex_param;
		
		
		public RowReader(string column_name, SqliteConnection connection, SqlIdentifier table_name) {
			{ // initialize column offsets
				using var cmd = connection.CreateCommand();
				cmd.CommandText = $"PRAGMA table_info([{table_name}])";
				using var reader = cmd.ExecuteReader();		
				
				while (reader.Read()) {
					var name = reader.GetString(1);
					
					// Names are compared with ordinal string equality, so a column differing only
					// in case is not matched.
					if (name == StatusColumnName(new(column_name))) _column_status_index = reader.GetInt32(0);
					else if (name == ValueColumnName(new(column_name))) _column_value_index = reader.GetInt32(0);
					else if (name == UpperBoundColumnName(new(column_name))) _column_upperBound_index = reader.GetInt32(0);
					else if (name == LowerBoundColumnName(new(column_name))) _column_lowerBound_index = reader.GetInt32(0);
				}
				
			}
			// initialize command	  WHERE dorvetec_row_number = ?
			_cmd = connection.CreateCommand();
            // The parameter value stays unset until ReadTargetRowValue assigns it.
            _rowIndex_param = _cmd.CreateParameter();
            _rowIndex_param.ParameterName = "$rowIndex";
            _cmd.Parameters.Add(_rowIndex_param);
            _cmd.CommandText = 
			$"SELECT * FROM [{table_name}] WHERE dorvetec_row_number = $rowIndex";
		}
		
		public bool ReadTargetRowValue(int rowIndex, out string status, out object value, out object upper_bound, out object lower_bound) {
			// The same command is reused, so only the parameter changes between calls and each
			// call opens a fresh reader.
			_rowIndex_param.Value = rowIndex;
			
			using var reader = this._cmd.ExecuteReader();
			if (reader.HasRows && reader.Read()) {
				// A missing column and an SQL NULL both produce null, so callers cannot tell them
				// apart.
				status = _column_status_index == -1 ? null : reader.IsDBNull(_column_status_index) ? null : reader.GetString(_column_status_index);
				value = _column_value_index == -1 ? null : reader.IsDBNull(_column_value_index) ? null : reader.GetValue(_column_value_index);
				upper_bound = _column_upperBound_index == -1 ? null : reader.IsDBNull(_column_upperBound_index) ? null : reader.GetValue(_column_upperBound_index);
				lower_bound = _column_lowerBound_index == -1 ? null : reader.IsDBNull(_column_lowerBound_index) ? null : reader.GetValue(_column_lowerBound_index);
				return true;
			}
			// When no row has that number, the method returns false and every out value is null.
			status = null;
			value = null;
			upper_bound = null;
			lower_bound = null;
			return false;
		}
		
		/// <summary>
		/// Only the command is disposed; the connection belongs to the caller.
		/// </summary>
		public void Dispose() {
			this._cmd.Dispose();
		}
	}
	
	
	/// <summary>
	/// Since dorvetec_row_number is the key, this only adds a row that later updates can target.
	/// </summary>
	public void AddRowNumber(int rowNumber) {
		SqliteTableExtensions.InsertRowAt(this._connection, _table_name, (SqlIdentifier)"dorvetec_row_number", rowNumber);
	}
	
	public void RemoveRowNumber(int rowNumber) {
		SqliteTableExtensions.DeleteRowAt(this._connection, _table_name, (SqlIdentifier)"dorvetec_row_number", rowNumber);
		
	}
	
	
	/// <summary>
	/// Matching is exact and case-sensitive; any other name, such as "integer" or null, falls to
	/// REAL.
	/// </summary>
	public static BradeLor.Internal.GridData.SqliteColumnType ParseColumnType(string dotNetAssemblyName)
	{
		return dotNetAssemblyName switch {
			"Integer" => BradeLor.Internal.GridData.SqliteColumnType.INTEGER,
			"Real" => BradeLor.Internal.GridData.SqliteColumnType.REAL,
			"DateTime" => BradeLor.Internal.GridData.SqliteColumnType.DATETIME,
			"Boolean" => BradeLor.Internal.GridData.SqliteColumnType.BOOLEAN,
			_ => BradeLor.Internal.GridData.SqliteColumnType.REAL
		};
	}
}
