using System;
using System.Collections.Generic;
using Agents;
using Native.Interop;
using Publishing;
using SQLitePCL;

namespace Dorvetec.Replication;

/// <summary>
/// Provides a helper methods for reading and writing Sqlite database files.
/// </summary>
internal readonly struct SqliteTable
{
	/// <summary>
	/// Every table created here keys its rows on this column, and all row reads, edits, shifts and
	/// deletes address rows by it rather than by SQLite's rowid.
	/// </summary>
	private const string RowIndexColumn = "__RowIndex";

	private readonly global::Microsoft.Data.Sqlite.SqliteConnection connection;

	private SqliteTable(global::Microsoft.Data.Sqlite.SqliteConnection connection)
	{
		this.connection = connection;
	}

	private global::Microsoft.Data.Sqlite.SqliteConnection Connection => this.connection;

	/// <summary>
	/// Creates a helper for the given connection.
	/// </summary>
	/// <param name="connection">Open connection.</param>
	/// <returns>Helper working on the connection.</returns>
	public static SqliteTable Wrap(global::Microsoft.Data.Sqlite.SqliteConnection connection)
	{
		return new SqliteTable(connection);
	}

	/// <summary>
	/// Populate the table with data supplied by the user callback.
	/// </summary>
	/// <param name="tableName">Name of the table.</param>
	/// <param name="columns">Names of the columns.</param>
	/// <param name="startingRow">Row index of first row of values.</param>
	/// <param name="populateCallback">Callback that supplies the values.</param>
	/// <returns>Index of last row of values.</returns>
	/// <exception cref="InvalidOperationException">Attempted operation is not possible.</exception>
	public int FillRows(String tableName, gd[] columns, int startingRow, RowSelector populateCallback)
	{
		if (this.Connection.Handle == null)
			return -1;

		// One transaction covers the whole fill, so rows are only written when the callback stops
		// and the commit runs; an exception leaves the table as it was.
		using var transaction = this.Connection.BeginTransaction();

		var columnNames = columns.Select((gd c) => $"[{(lU)c.A()}]").ToList();
		// The row index column goes first, so parameter order in the insert is the row index
		// followed by the columns in the order given.
		columnNames.Insert(0, "[__RowIndex]");

		var paramIndex = 0;
		// Parameters are numbered from one in column order, so with three columns the names are
		// $param1, $param2 and $param3.
		var columnParams = columns.Select((gd _) => "$param" + (++paramIndex).ToString()).ToList();
		columnParams.Insert(0, "$__rowIndex");

		var insertSql = $"INSERT INTO [{(lU)tableName}] ({string.Join(", ", columnNames)}) VALUES ({string.Join(", ", columnParams)})";
		using var insertStatement = SqliteTable.PrepareStatement(this.Connection.Handle, insertSql);

		// Deleting the row before inserting it makes the fill overwrite an existing row with the
		// same index instead of failing on the primary key.
		var deleteSql = $"DELETE FROM [{(lU)tableName}] WHERE [{SqliteTable.RowIndexColumn}] = $__rowIndex";
		using var deleteStatement = SqliteTable.PrepareStatement(this.Connection.Handle, deleteSql);

		var deleteParamIndex = raw.sqlite3_bind_parameter_index(deleteStatement, "$__rowIndex");
		var insertParamIndex = raw.sqlite3_bind_parameter_index(insertStatement, "$__rowIndex");

		// Parameter positions are looked up once so the loop only binds by number.
		var insertionParamIndices = new int[columns.Length];
		for (var i = 0; i < columns.Length; i++)
		{
			var columnName = columnParams[i + 1];
			insertionParamIndices[i] = raw.sqlite3_bind_parameter_index(insertStatement, columnName);
		}

		// One binder is picked per column from its type; any type not listed falls through to the
		// last binder.
		var bindActions = columns.Select((gd c) =>
		{
			if (c.a() == typeof(Double))
			{
				return new Action<sqlite3_stmt, int, object>(kc.A);
			}
			else if (c.a() == typeof(Int32))
			{
				return new Action<sqlite3_stmt, int, object>(kc.a);
			}
			else if (c.a() == typeof(Boolean))
			{
				return new Action<sqlite3_stmt, int, object>(kc.B);
			}
			else if (c.a() == typeof(DateTime) || c.a() == typeof(DateTime?))
			{
				return new Action<sqlite3_stmt, int, object>(kc.b);
			}
			else
			{
				return new Action<sqlite3_stmt, int, object>(kc.C);
			}
		}).ToList();

		var values = new Object[columns.Length];
		var rowIndex = startingRow;
		while (true)
		{
			// The buffer is reused for every row, so it is cleared first to stop a value from the
			// previous row leaking into a cell the callback leaves unset.
			Array.Clear(values, 0, values.Length);
			
			// The callback returns false to end the fill; the row index it was called with is not
			// written.
			if (!populateCallback(rowIndex, values))
				break;

			raw.sqlite3_bind_int(deleteStatement, deleteParamIndex, rowIndex);
			raw.sqlite3_step(deleteStatement);
			raw.sqlite3_reset(deleteStatement);

			raw.sqlite3_bind_int(insertStatement, insertParamIndex, rowIndex);

			for (var i = 0; i < columns.Length; i++)
			{
				var paramIndex2 = insertionParamIndices[i];
				var value = values[i];
				bindActions[i].Invoke(insertStatement, paramIndex2, value);
			}

			raw.sqlite3_step(insertStatement);
			raw.sqlite3_reset(insertStatement);

			rowIndex++;
		}

		transaction.Commit();

		// This is the last row actually written; if the callback stops at once, the result is
		// startingRow minus one.
		return rowIndex - 1;
	}

	/// <summary>
	/// Prepare statement from sql query.
	/// </summary>
	/// <param name="dB">Handle of connection.</param>
	/// <param name="sql">Sql query.</param>
	/// <returns>Handle of prepared statement.</returns>
	/// <exception cref="InvalidOperationException">Prepare fails.</exception>
	private static sqlite3_stmt PrepareStatement(sqlite3 dB, string sql)
	{
		var rc = raw.sqlite3_prepare_v2(dB, sql, out sqlite3_stmt stmt);
		if (rc == raw.SQLITE_OK)
			return stmt;
		else
			throw new InvalidOperationException($"Sqlite error code: {rc}");
	}

	/// <summary>
	/// Read from the table in batches.
	/// </summary>
	/// <param name="tableName">Name of the table.</param>
	/// <param name="startingRow">Row index to start reading from.</param>
	/// <param name="numberOfRows">Number of rows to read from.</param>
	/// <param name="columns">Columns to read out.</param>
	/// <returns>Table values.</returns>
	public List<Object?[]> ReadRows(String tableName, int startingRow, int numberOfRows, gd[] columns)
	{
		using (var com = this.Connection.CreateCommand())
		{
			// The range is half open, so startingRow 10 with numberOfRows 5 reads row indices 10
			// to 14.
			com.CommandText = $"SELECT * FROM [{(lU)tableName}] WHERE [{SqliteTable.RowIndexColumn}] >= $startingRow AND [{SqliteTable.RowIndexColumn}] < $endRow ORDER BY [{SqliteTable.RowIndexColumn}]";

			com.Parameters.Add(new global::Microsoft.Data.Sqlite.SqliteParameter("$startingRow", startingRow));
			com.Parameters.Add(new global::Microsoft.Data.Sqlite.SqliteParameter("$endRow", startingRow + numberOfRows));

			using var reader = com.ExecuteReader();

			var columnIndices = new Int32[columns.Length];
			for (var i = 0; i < columnIndices.Length; i++)
				columnIndices[i] = reader.GetOrdinal(((lU)columns[i].A()).ToString());

			// The row index is read back so gaps in the range can be found after the loop.
			var rowIndexIndex = reader.GetOrdinal(SqliteTable.RowIndexColumn);

			var fastReadActions = new Func<sqlite3_stmt, int, object>?[columns.Length];
			for (var i = 0; i < columns.Length; i++)
			{
				var col = columns[i];
				if (col.a() == typeof(Int32))
				{
					fastReadActions[i] = static (sqlite3_stmt handle, int index) =>
					{
						if (raw.sqlite3_column_type(handle, index) == raw.SQLITE_NULL)
							return null!;
						var value = raw.sqlite3_column_int(handle, index);
						return value;
					};
				}
				else if (col.a() == typeof(Double))
				{
					// A cell in a double column that holds text is returned as a string rather
					// than forced to a number.
					fastReadActions[i] = static (sqlite3_stmt handle, int index) =>
					{
						if (raw.sqlite3_column_type(handle, index) == raw.SQLITE_NULL)
							return null!;
						var value = raw.sqlite3_column_double(handle, index);
						if (raw.sqlite3_column_type(handle, index) == raw.SQLITE_TEXT)
							return raw.sqlite3_column_text(handle, index).utf8_to_string();
						return value;
					};
				}
				else if (col.a() == typeof(String))
				{
					fastReadActions[i] = static (sqlite3_stmt handle, int index) =>
					{
						var value = raw.sqlite3_column_text(handle, index).utf8_to_string();
						return value;
					};
				}
				else if (col.a() == typeof(Boolean))
				{
					fastReadActions[i] = static (sqlite3_stmt handle, int index) =>
					{
						if (raw.sqlite3_column_type(handle, index) == raw.SQLITE_NULL)
							return null!;
						var value = raw.sqlite3_column_int(handle, index) != 0;
						return value;
					};
				}
				else if (col.a() == typeof(DateTime) || col.a() == typeof(DateTime?))
				{
					// Date columns are returned as their stored text, not parsed.
					fastReadActions[i] = static (sqlite3_stmt handle, int index) =>
					{
						var value = raw.sqlite3_column_text(handle, index).utf8_to_string();
						return value;
					};
				}
				else
					fastReadActions[i] = null;
			}

			var unsortedValues = new List<Object?[]>(numberOfRows);
			var rowIndices = new List<Int32>(numberOfRows);

			// Rows arrive ordered by row index, which the gap filling below relies on.
			while (reader.Read())
			{
				var values = new Object[columns.Length];
				for (var i = 0; i < columns.Length; i++)
				{
					var action = fastReadActions[i];
					if (action == null)
						values[i] = reader.GetValue(columnIndices[i]);
					else
						values[i] = action(reader.Handle, columnIndices[i]);
				}

				unsortedValues.Add(values);

				var rowIndex = reader.GetFieldValue<Int32>(rowIndexIndex);
				rowIndices.Add(rowIndex);
			}

			// Deal with any rows that are missing
			if (unsortedValues.Count != numberOfRows)
			{
				for (var i = 0; i < numberOfRows; i++)
				{
					var expectedRowIndex = startingRow + i;
					if (i >= rowIndices.Count)
					{
						rowIndices.Add(i);
						unsortedValues.Add(null!);
					}
					else if (rowIndices[i] > expectedRowIndex)
					{
						rowIndices.Insert(i, i);
						unsortedValues.Insert(i, null!);
					}
				}
			}

			return unsortedValues;
		}
	}

	/// <summary>
	/// Clears all values in given table column.
	/// </summary>
	/// <param name="tableName">Name of the targeted table.</param>
	/// <param name="columnName">Name of the targeted column.</param>
	public void ClearColumn(string tableName, string columnName)
	{
		using (var com = this.Connection.CreateCommand())
		{
			com.CommandText = $"UPDATE [{(lU)tableName}] SET [{(lU)columnName}] = NULL";
			com.ExecuteNonQuery();
		}
	}

	/// <summary>
	/// Deletes all rows from a table.
	/// </summary>
	/// <param name="tableName">Name of the target table.</param>
	public void ClearTable(string tableName)
	{
		using (var com = this.Connection.CreateCommand())
		{
			com.CommandText = $"DELETE FROM [{(lU)tableName}]";
			com.ExecuteNonQuery();
		}
	}

	/// <summary>
	/// Assigns a value to a cell.
	/// </summary>
	/// <param name="tableName">Name of the table containing the cell.</param>
	/// <param name="columnName">Name of the column containing the cell.</param>
	/// <param name="rowIndex">Targeted cell's row index.</param>
	/// <param name="newValue">New value to assign to the cell.</param>
	public void SetCell(string tableName, string columnName, int rowIndex, object newValue)
	{
		// If no row has this index yet, the update changes nothing and a new row holding only this
		// cell is inserted.
		using (var com = this.Connection.CreateCommand())
		{
			com.CommandText = $"UPDATE [{(lU)tableName}] SET [{(lU)columnName}] = $newValue WHERE [{SqliteTable.RowIndexColumn}] = $rowIndex";

			com.Parameters.Add(new global::Microsoft.Data.Sqlite.SqliteParameter("$rowIndex", rowIndex));
			com.Parameters.Add(new global::Microsoft.Data.Sqlite.SqliteParameter("$newValue", newValue));

			var affectedRows = com.ExecuteNonQuery();
			if (affectedRows == 0)
			{
				using (var com2 = this.Connection.CreateCommand())
				{
					com2.CommandText = $"INSERT INTO [{(lU)tableName}] ({SqliteTable.RowIndexColumn}, [{(lU)columnName}]) VALUES ($rowIndex, $newValue)";
					com2.Parameters.Add(new global::Microsoft.Data.Sqlite.SqliteParameter("$rowIndex", rowIndex));
					com2.Parameters.Add(new global::Microsoft.Data.Sqlite.SqliteParameter("$newValue", newValue));
					com2.ExecuteNonQuery();
				}
			}
		}
	}

	/// <summary>
	/// Inserts a row into a table at a specified index. Moves existing rows as needed.
	/// </summary>
	/// <param name="tableName">Name of the table.</param>
	/// <param name="rowIndex">Row index at which to insert the row.</param>
	public void ShiftRows(string tableName, int rowIndex)
	{
		using (var com = this.Connection.CreateCommand())
		{
			// Moving the rows far out of range first and then back avoids primary key clashes that
			// a plain plus one could hit while rows are being updated. For example, rows 5 and 6
			// become 1000000006 and 1000000007, then 6 and 7, which leaves index 5 free.
			com.CommandText = $"UPDATE [{(lU)tableName}] SET [{SqliteTable.RowIndexColumn}] = [{SqliteTable.RowIndexColumn}] + 1000000001 WHERE [{SqliteTable.RowIndexColumn}] >= $rowIndex";
			com.Parameters.Add(new global::Microsoft.Data.Sqlite.SqliteParameter("$rowIndex", rowIndex));
			com.ExecuteNonQuery();
		}
		using (var com = this.Connection.CreateCommand())
		{
			// The second step matches only the moved rows, since they are the only ones still at
			// or above the index, and leaves each one a net one higher.
			com.CommandText = $"UPDATE [{(lU)tableName}] SET [{SqliteTable.RowIndexColumn}] = [{SqliteTable.RowIndexColumn}] - 1000000000 WHERE [{SqliteTable.RowIndexColumn}] >= $rowIndex";
			com.Parameters.Add(new global::Microsoft.Data.Sqlite.SqliteParameter("$rowIndex", rowIndex));
			com.ExecuteNonQuery();
		}
	}

	/// <summary>
	/// Deletes a row from a table.
	/// </summary>
	/// <param name="tableName">Name of the target table.</param>
	/// <param name="rowIndex">Index of the row to delete.</param>
	public void DeleteRow(string tableName, int rowIndex)
	{
		using (var com = this.Connection.CreateCommand())
		{
			com.CommandText = $"DELETE FROM [{(lU)tableName}] WHERE [{SqliteTable.RowIndexColumn}] = $rowIndex";
			com.Parameters.Add(new global::Microsoft.Data.Sqlite.SqliteParameter("rowIndex", rowIndex));
			com.ExecuteNonQuery();
		}
		using (var com = this.Connection.CreateCommand())
		{
			// Same two-step move as when shifting, but with a net change of minus one, which
			// closes the gap left by the deleted row.
			com.CommandText = $"UPDATE [{(lU)tableName}] SET [{SqliteTable.RowIndexColumn}] = [{SqliteTable.RowIndexColumn}] + 1000000000 WHERE [{SqliteTable.RowIndexColumn}] >= $rowIndex";
			com.Parameters.Add(new global::Microsoft.Data.Sqlite.SqliteParameter("$rowIndex", rowIndex));
			com.ExecuteNonQuery();
		}
		using (var com = this.Connection.CreateCommand())
		{
			com.CommandText = $"UPDATE [{(lU)tableName}] SET [{SqliteTable.RowIndexColumn}] = [{SqliteTable.RowIndexColumn}] - 1000000001 WHERE [{SqliteTable.RowIndexColumn}] >= $rowIndex";
			com.Parameters.Add(new global::Microsoft.Data.Sqlite.SqliteParameter("$rowIndex", rowIndex));
			com.ExecuteNonQuery();
		}
	}

	/// <summary>
	/// Inserts column into a table.
	/// </summary>
	/// <param name="tableName">Name of the table.</param>
	/// <param name="columnName">Name of the new column.</param>
	/// <param name="type">Data type of the new column.</param>
	/// <returns>Success, return code, error message.</returns>
	public readonly (bool, Int32, string?) AddColumn(string tableName, string columnName, Type type)
	{
		// Failures come back as the SQLite return code and message rather than as an exception.
		var rc = raw.sqlite3_exec(this.Connection.Handle, $"ALTER TABLE [{(lU)tableName}] ADD [{(lU)columnName}] {SqliteTable.GetSqlTypeName(type)}", null, null, out var errMsg);
		if (rc == raw.SQLITE_OK)
			return (true, rc, errMsg);

		return (false, rc, errMsg);
	}

	/// <summary>
	/// Determines whether a table contains a column.
	/// </summary>
	/// <param name="tableName">Name of the table.</param>
	/// <param name="columnName">Name of the column.</param>
	public readonly bool ColumnExists(String tableName, String columnName)
	{
		using (var cmd = this.Connection.CreateCommand())
		{
			try
			{
				// WHERE 1=0 prepares the query without returning rows, so only the name lookup is
				// tested. Errors other than a missing column are still thrown.
				cmd.CommandText = $"SELECT [{(lU)columnName}] FROM [{(lU)tableName}] WHERE 1=0";
				using (var reader = cmd.ExecuteReader())
					return true;
			}
			catch (global::Microsoft.Data.Sqlite.SqliteException ex) when (ex.Message.ToLower().Contains("no such column"))
			{
				return false;
			}
		}
	}

	/// <summary>
	/// Deletes a column from a table.
	/// </summary>
	/// <param name="tableName">Name of the table.</param>
	/// <param name="columnName">Name of the column to delete.</param>
	public readonly void DropColumn(String tableName, string columnName)
	{
		using (var com = this.Connection.CreateCommand())
		{
			com.CommandText = $"ALTER TABLE [{(lU)tableName}] DROP COLUMN [{(lU)columnName}]";
			com.ExecuteNonQuery();
		}
	}

	/// <summary>
	/// Renames a column from a table.
	/// </summary>
	/// <param name="tableName">Name of the table.</param>
	/// <param name="oldColumnName">Name of the column before renaming.</param>
	/// <param name="newColumnName">Name of the column after renaming.</param>
	/// <returns>Success, return code, error message.</returns>
	public readonly (bool, Int32, string?) RenameColumn(String tableName, String oldColumnName, String newColumnName)
	{
		if (this.Connection.Handle == null)
			return (false, -1, null);

		var rc = raw.sqlite3_exec(this.Connection.Handle, $"ALTER TABLE [{(lU)tableName}] RENAME COLUMN [{(lU)oldColumnName}] TO [{(lU)newColumnName}]", null, null, out var errMsg);
		if (rc == raw.SQLITE_OK)
			return (true, rc, errMsg);

		return (false, rc, errMsg);
	}

	/// <summary>
	/// Create table with specified columns in open database.
	/// </summary>
	/// <param name="tableName">Name of the table.</param>
	/// <param name="columns">Columns.</param>
	/// <returns>Success of table; Success of columns.</returns>
	public (Boolean tableResult, Boolean columnsResult) CreateTable(string tableName, gd[] columns)
	{
		var tableResult = false;
		var columnsResult = false;

		using (var transaction = this.Connection.BeginTransaction())
		using (var com = this.Connection.CreateCommand())
		{
			// WITHOUT ROWID makes the row index column the real storage key.
			com.CommandText = $"CREATE TABLE [{(lU)tableName}] ({SqliteTable.RowIndexColumn} INTEGER PRIMARY KEY) WITHOUT ROWID";
			try
			{
				com.ExecuteNonQuery();
				tableResult = true;
			}
			catch
			{
				// It is common for this to throw an exception because the table already exists
				tableResult = false;
			}

			// Columns are added one at a time so an existing column does not stop the rest. The
			// columns result only shows the outcome for the last column.
			foreach (var column in columns)
			{
				using (var com2 = this.Connection.CreateCommand())
				{
					com2.CommandText = $"ALTER TABLE [{(lU)tableName}] ADD [{(lU)column.A()}] {SqliteTable.GetSqlTypeName(column.a())}";
					try
					{
						com2.ExecuteNonQuery();
						columnsResult = true;
					}
					catch
					{
						// It is common for this to throw an exception because the table already exists and has columns
						columnsResult = false;
					}
				}
			}

			transaction.Commit();

			return (tableResult, columnsResult);
		}
	}

	/// <summary>
	/// Deletes a table.
	/// </summary>
	/// <param name="tableName">Name of the table.</param>
	public bool DropTable(String tableName)
	{
		using (var cmd = this.Connection.CreateCommand())
		{
			cmd.CommandText = $"DROP TABLE [{(lU)tableName}]";
			try
			{
				cmd.ExecuteNonQuery();
				return true;
			}
			catch
			{ 
			}
			return false;
		}
	}

	/// <summary>
	/// Renames a table.
	/// </summary>
	/// <param name="oldTableName">Old name of the table.</param>
	/// <param name="newTableName">New name of the table.</param>
	/// <returns>Result; Message.</returns>
	public (Boolean result, String? message) RenameTable(String oldTableName, String newTableName)
	{
		// An identical name is reported as a failure with no message.
		if (oldTableName == newTableName)
			return (false, null);

		// A change of letter case alone goes through a temporary name in two steps.
		if (string.Compare(oldTableName, newTableName, StringComparison.OrdinalIgnoreCase) == 0)
		{
			var tempName = "Table_" + Guid.NewGuid().ToString("N");
			var rename1 = this.RenameTable(oldTableName, tempName);
			if (!rename1.Item1)
				return (false, rename1.Item2);

			var rename2 = this.RenameTable(tempName, newTableName);
			if (!rename2.Item1)
				return (false, rename2.Item2);

			return (true, null);
		}

		var alreadyRenamed = false;
		using (var cmd = this.Connection.CreateCommand())
		{
			// The name match ignores case, so a table already under the new name counts as success
			// and no rename is run.
			cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name=$tableName COLLATE NOCASE";
			cmd.Parameters.Add(new global::Microsoft.Data.Sqlite.SqliteParameter("$tableName", newTableName));
			using (var reader = cmd.ExecuteReader())
			{
				if (reader.Read() && string.Compare(reader[0].ToString(), newTableName, StringComparison.OrdinalIgnoreCase) == 0)
					alreadyRenamed = true;
			}
		}
		if (alreadyRenamed)
			return (true, null);

		using (var cmd = this.Connection.CreateCommand())
		{
			cmd.CommandText = $"ALTER TABLE [{(lU)oldTableName}] RENAME TO [{(lU)newTableName}]";
			try
			{
				cmd.ExecuteNonQuery();
				return (true, null);
			}
			catch (Exception ex)
			{
				return (false, ex.Message);
			}
		}
	}

	/// <summary>
	/// Executes a vacuum of given SQLite connection and copies current content into a newly created file.
	/// </summary>
	/// <param name="newFilePath">File path of the file to be created.</param>
	public void BackupTo(string newFilePath)
	{
		using (var com = this.Connection.CreateCommand())
		{
			// Single quotes are doubled so the path stays one SQL string literal.
			com.CommandText = $"VACUUM INTO '{newFilePath.Replace("'", "''")}'";
			com.ExecuteNonQuery();
		}
	}

	/// <summary>
	/// Gets the index following the highest row index in a table.
	/// </summary>
	/// <param name="tableName">Name of the table.</param>
	/// <returns>Next row index; -1 on failure.</returns>
	public int GetNextRowIndex(string tableName)
	{
		using (var com = this.Connection.CreateCommand())
		{
			com.CommandText = $"SELECT MAX({SqliteTable.RowIndexColumn}) FROM [{(lU)tableName}]";

			try
			{
				using var reader = com.ExecuteReader();

				if (reader.Read())
				{
					var value = reader.GetValue(0);
					// An empty table yields NULL from MAX, so the next index is 0.
					if (value == null || value == DBNull.Value)
						return 0;
					else
						return Convert.ToInt32(value) + 1;
				}
				return 0;
			}
			catch
			{
				return -1;
			}
		}
	}

	/// <summary>
	/// Gets SQL data type name.
	/// </summary>
	/// <param name="type">Type.</param>
	/// <returns>SQL data type name.</returns>
	private static String GetSqlTypeName(Type type)
	{
		if (type == typeof(Double))
			return "REAL";

		if (type == typeof(Int32))
			return "INTEGER";

		if (type == typeof(Boolean))
			return "BOOLEAN";

		if (type == typeof(DateTime?) || type == typeof(DateTime))
			return "DATETIME";

		return "TEXT";
	}
}
