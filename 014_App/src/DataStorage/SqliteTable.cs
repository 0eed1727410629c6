/*
 * Wraps an open SQLite connection and runs per-table operations on tables keyed by an integer
 * __RowIndex column. That column holds each row's position, so rows can be read by range and
 * written, shifted and deleted by index. Bulk inserts and some schema changes use the native
 * SQLitePCL API on the connection's handle, and the rest use ADO.NET commands. Table and column
 * names are bracket-quoted after the Identifier conversion, while values go in as parameters. The
 * one-letter overloads forward to the named methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;
using SQLitePCL;
using App.Batching;
using Conversion;
using Interop;
using Identifier = Querying.SqlIdentifier;
namespace App.FunctionBases;

internal readonly struct SqlExecutor
{
  SqliteConnection Handle => handle;
  readonly SqliteConnection handle;

  private SqlExecutor(SqliteConnection handle)
  {
    this.handle = handle;
  }

  public static SqlExecutor Wrap(SqliteConnection handle)
  {
    return new SqlExecutor(handle);
  }

  // The short names the App's SqliteDbStore calls, one per operation above.
  public static SqlExecutor A(SqliteConnection handle) => Wrap(handle);
  public int A(string tableName, ColumnDefinition[] columns, int startingRow, Constraints.RowVisitor rowGenerator) => InsertRows(tableName, columns, startingRow, rowGenerator);
  public List<object[]> A(string tableName, int startingRow, int rowsToRead, ColumnDefinition[] columns) => ReadRows(tableName, startingRow, rowsToRead, columns);
  public void A(string tableName, string columnName) => ClearColumn(tableName, columnName);
  public void A(string tableName) => ClearTable(tableName);
  public void A(string tableName, string columnName, int rowIndex, object? value) => SetCell(tableName, columnName, rowIndex, value);
  public void A(string tableName, int rowIndex) => ShiftRows(tableName, rowIndex);
  /// <summary>
  /// Overloads with the same parameter types need distinct names, so a and b mark the second of
  /// each such pair; for example, a(table, row) deletes a row while A(table, row) shifts rows.
  /// </summary>
  public void a(string tableName, int rowIndex) => DeleteRow(tableName, rowIndex);
  public (bool success, int errorCode, string errors) A(string tableName, string name, Type type) => AddColumn(tableName, name, type);
  public bool a(string tableName, string columnName) => ColumnExists(tableName, columnName);
  public void B(string tableName, string name) => DropColumn(tableName, name);
  public (bool success, int errorCode, string errors) A(string tableName, string oldName, string newName) => RenameColumn(tableName, oldName, newName);
  public (bool created, bool didAddAllColumns) A(string tableName, ColumnDefinition[] columns) => CreateTable(tableName, columns);
  public bool a(string tableName) => DropTable(tableName);
  public (bool Success, string? Error) b(string tableName, string tableNameNew) => RenameTable(tableName, tableNameNew);
  public void B(string path) => BackupTo(path);
  public int b(string tableName) => GetNextRowIndex(tableName);

  /// <summary>
  /// Writes the rows that rowGenerator produces from startingRow onward, inside one transaction.
  /// For each index it deletes any row already there and then inserts the new values, so existing
  /// rows are replaced and the primary key gets no duplicates. Returns -1 when the connection has
  /// no native handle.
  /// </summary>
  public int InsertRows(string tableName, ColumnDefinition[] columns, int startingRow, Constraints.RowVisitor rowGenerator)
  {
    if (Handle.Handle == null) return -1;
    using var tran = Handle.BeginTransaction();
    // The row-index column goes first in both the column list and the value list, so $paramN lines
    // up with columns[N-1]. For three columns the values are ($__rowIndex, $param1, $param2,
    // $param3).
    var allColumnNames = columns.Select(c => $"[{(Identifier)c.GetName()}]").ToList();
    allColumnNames.Insert(0, "[__RowIndex]");
    int p = 0;
    var allValueNames = columns.Select(c => $"$param{++p}").ToList();
    allValueNames.Insert(0, "$__rowIndex");
    var appendCommand = $"INSERT INTO [{(Identifier)tableName}] ({string.Join(", ", allColumnNames)}) VALUES ({string.Join(", ", allValueNames)})";
    using var appendCommandStmt = Prepare(Handle.Handle, appendCommand);

    var deleteCommand = $"DELETE FROM [{(Identifier)tableName}] WHERE [__RowIndex] = $__rowIndex";
    using var deleteCommandStmt = Prepare(Handle.Handle, deleteCommand);

    // Binding positions are looked up once by name, so each row only rebinds values. Each of the
    // two statements has its own position for $__rowIndex.
    var sqlIndex = raw.sqlite3_bind_parameter_index(deleteCommandStmt, "$__rowIndex");
    var sqlIndex2 = raw.sqlite3_bind_parameter_index(appendCommandStmt, "$__rowIndex");

    var sqlIndicies = new int[columns.Length];
    for (int i = 0; i < columns.Length; i++)
    {
      var name = allValueNames[i + 1];
      sqlIndicies[i] = raw.sqlite3_bind_parameter_index(appendCommandStmt, name);
    }

    // One binder per column, chosen by the column's C# type, turns a generated value into the
    // matching SQLite bind call.
    var execs = columns.Select(c => GetBinder(c)).ToList();

    object?[] rowValues = new object[columns.Length];
    int rowIndex = startingRow;
    while (true)
    {
      // Clearing the buffer means a column the generator leaves unset is bound from null, not from
      // the previous row's value.
      Array.Clear(rowValues, 0, rowValues.Length);
      // The generator fills rowValues in column order and returns false to end the loop. No row is
      // written for that final index.
      var didGenerateRow = rowGenerator(rowIndex, rowValues);
      if (!didGenerateRow)
        break;

      raw.sqlite3_bind_int(deleteCommandStmt, sqlIndex, rowIndex);
      raw.sqlite3_step(deleteCommandStmt);
      // Resetting after each step lets the same prepared statement run again for the next row.
      raw.sqlite3_reset(deleteCommandStmt);

      raw.sqlite3_bind_int(appendCommandStmt, sqlIndex2, rowIndex);
      for (int i = 0; i < columns.Length; i++)
      {
        var index = sqlIndicies[i];
        var data = rowValues[i];
        execs[i](appendCommandStmt, index, data);
      }
      raw.sqlite3_step(appendCommandStmt);
      raw.sqlite3_reset(appendCommandStmt);
      rowIndex++;
    }
    // Example: startingRow 10 with rows made for 10, 11 and 12 ends with rowIndex 13 and returns
    // 12, the last index written. If the first call returns false, the result is startingRow - 1.
    tran.Commit();
    // The query is ended at row index n - 1, exclusive of the nth row.  So, use n - 1.
    return rowIndex - 1;

  }

  /// <summary>
  /// Chooses the bind function by the column's C# type. Nullable DateTime shares the DateTime
  /// binder, and every other type, string included, is bound as text.
  /// </summary>
  private static Action<sqlite3_stmt, int, object> GetBinder(ColumnDefinition column)
  {
    if (column.GetColumnType() == typeof(double)) return global::Commands.SqliteBinder.BindReal;
    if (column.GetColumnType() == typeof(int)) return global::Commands.SqliteBinder.BindInteger;
    if (column.GetColumnType() == typeof(bool)) return global::Commands.SqliteBinder.BindBoolean;
    if (column.GetColumnType() == typeof(DateTime) || column.GetColumnType() == typeof(DateTime?)) return global::Commands.SqliteBinder.BindDateTime;
    return global::Commands.SqliteBinder.BindText;
  }

  /// <summary>
  /// Compiles SQL on the native handle and throws with the SQLite error code if preparation fails,
  /// so InsertRows leaves before any row is written.
  /// </summary>
  private static sqlite3_stmt Prepare(sqlite3 handle, string cmd)
  {
    int err;
    sqlite3_stmt stmt;
    err = raw.sqlite3_prepare_v2(handle, cmd, out stmt);
    if (err == raw.SQLITE_OK) return stmt;
    throw new InvalidOperationException($"Sqlite error code: {err}");
  }

  /// <summary>
  /// Reads rowsToRead rows from startingRow on, in index order. Each row is an object array whose
  /// values follow the order of columns, and indices with no stored row are padded with null
  /// entries.
  /// </summary>
  public List<object[]> ReadRows(string tableName, int startingRow, int rowsToRead, ColumnDefinition[] columns)
  {
    using var costumeInfoCommand = Handle.CreateCommand();

    // The range is half-open: startingRow 10 with rowsToRead 5 selects indices 10 to 14.
    costumeInfoCommand.CommandText = $"SELECT * FROM [{(Identifier)tableName}] WHERE [__RowIndex] >= $startingRow AND [__RowIndex] < $endRow ORDER BY [__RowIndex]";
    costumeInfoCommand.Parameters.Add(new SqliteParameter("$startingRow", startingRow));
    costumeInfoCommand.Parameters.Add(new SqliteParameter("$endRow", startingRow + rowsToRead));
    using var reader = costumeInfoCommand.ExecuteReader();
    // Ordinals are resolved by name once, because SELECT * returns columns in table order, not in
    // the order of columns.
    var columnOrdinals = new int[columns.Length];
    for (int i = 0; i < columnOrdinals.Length; i++)
    {
      columnOrdinals[i] = reader.GetOrdinal(((Identifier)columns[i].GetName()).ToString());
    }
    var rowIndexColumnOrdinal = reader.GetOrdinal("__RowIndex");

    // Typed handlers read straight from the native statement behind the reader, using the same
    // ordinals, so each column's stored value is decoded by its C# type. A null entry falls back
    // to reader.GetValue.
    Func<sqlite3_stmt, int, object>?[] handlers = new Func<sqlite3_stmt, int, object>[columns.Length];
    for (int i = 0; i < columns.Length; i++)
    {
        var column = columns[i];
        if (column.GetColumnType() == typeof(int))
        {
            // A NULL integer cell comes back as null rather than the 0 that sqlite3_column_int
            // would give.
            handlers[i] = static (handle, x) => raw.sqlite3_column_type(handle, x) == raw.SQLITE_NULL ? null! : raw.sqlite3_column_int(handle, x);
        }
        else if (column.GetColumnType() == typeof(double))
        {
            handlers[i] = static (handle, x) =>
            {
                // A REAL column can still hold text because SQLite typing is per value, so the
                // stored type is checked and text comes back as a string, an empty cell as null.
                double value = raw.sqlite3_column_double(handle, x);
                int type = raw.sqlite3_column_type(handle, x);
                if (type == raw.SQLITE_NULL)
                {
                    return null!;
                }
                if (type == raw.SQLITE_TEXT)
                {
                    return raw.sqlite3_column_text(handle, x).utf8_to_string();
                }
                else
                {
                    return value;
                }
            };
        }
        else if (column.GetColumnType() == typeof(string))
        {
            // String columns return the stored text as it is.
            handlers[i] = static (handle, x) => raw.sqlite3_column_text(handle, x).utf8_to_string();
        }
        else if (column.GetColumnType() == typeof(bool))
        {
            // Booleans are held as integers, so any non-zero value reads as true and NULL reads as
            // null.
            handlers[i] = static (handle, x) => raw.sqlite3_column_type(handle, x) == raw.SQLITE_NULL ? null! : raw.sqlite3_column_int(handle, x) != 0;
        }
        else if (column.GetColumnType() == typeof(DateTime) || column.GetColumnType() == typeof(DateTime?))
        {
            // DateTime columns come back as their stored text and are not parsed into DateTime.
            handlers[i] = static (handle, x) => raw.sqlite3_column_text(handle, x).utf8_to_string();
        }
        else
        {
            handlers[i] = null;
        }
    }

    List<object[]> rows = new List<object[]>(rowsToRead);
    List<int> readRowIndicies = new List<int>(rowsToRead);
    while (reader.Read())
    {
      var rowArray = new object[columns.Length];
      for (int i = 0; i < columns.Length; i++)
      {
        var handler = handlers[i];
        if (handler == null)
        {
            rowArray[i] = reader.GetValue(columnOrdinals[i]);
        }
        else
        {
            rowArray[i] = handler(reader.Handle, columnOrdinals[i]);
        }
      }
      rows.Add(rowArray);
      // The stored index of each row is kept beside it, so gaps in the range can be found when
      // padding.
      readRowIndicies.Add(reader.GetFieldValue<int>(rowIndexColumnOrdinal));
    }

    // If the requested rows are partially beyond the end of the table, return nulls for those rows.
    if (rows.Count != rowsToRead)
    {
      // Example: startingRow 0, rowsToRead 4 and stored rows 0 and 2 read as indices [0, 2]. At j
      // = 1 the stored 2 exceeds 1, so a null is inserted. At j = 3 the list has run out, so a
      // null is appended, giving [row0, null, row2, null].
      for (int j = 0; j < rowsToRead; j++)
      {
        var desiredIndex = startingRow + j;
        if (j >= readRowIndicies.Count)
        {
          readRowIndicies.Add(j);
          rows.Add(null!);
          continue;
        }

        // Stored indices arrive sorted, so a value above the index expected at position j means
        // that index has no row, and a null holds its place.
        if (readRowIndicies[j] > desiredIndex)
        {
          readRowIndicies.Insert(j, j);
          rows.Insert(j, null!);
        }
      }
    }


    return rows;
  }

  /// <summary>
  /// Sets the column to NULL in every row, while the rows and their indices stay.
  /// </summary>
  public void ClearColumn(string tableName, string columnName)
  {
    using var costumeInfoCommand = Handle.CreateCommand();

    costumeInfoCommand.CommandText = $"UPDATE [{(Identifier)tableName}] SET [{(Identifier)columnName}] = NULL";
    costumeInfoCommand.ExecuteNonQuery();
  }

  /// <summary>
  /// Deletes every row but keeps the table and its columns.
  /// </summary>
  public void ClearTable(string tableName)
  {
    using var costumeInfoCommand = Handle.CreateCommand();

    costumeInfoCommand.CommandText = $"DELETE FROM [{(Identifier)tableName}]";
    costumeInfoCommand.ExecuteNonQuery();
  }

  /// <summary>
  /// Updates one cell. If no row has that index yet, it inserts a row holding only the index and
  /// the value, with its other columns NULL. Example: setting row 7 in a table with rows 0 to 4
  /// creates row 7 and leaves 5 and 6 absent.
  /// </summary>
  public void SetCell(string tableName, string columnName, int rowIndex, object? value)
  {
    using var costumeInfoCommand = Handle.CreateCommand();

    costumeInfoCommand.CommandText = $"UPDATE [{(Identifier)tableName}] SET [{(Identifier)columnName}] = $newValue WHERE [__RowIndex] = $rowIndex";
    costumeInfoCommand.Parameters.Add(new SqliteParameter("$rowIndex", rowIndex));
    costumeInfoCommand.Parameters.Add(new SqliteParameter("$newValue", value));

    int rowsEffected = costumeInfoCommand.ExecuteNonQuery();
    if (rowsEffected == 0)
    {
      using var insertCostumeInfoCommand = Handle.CreateCommand();
      insertCostumeInfoCommand.CommandText = $"INSERT INTO [{(Identifier)tableName}] (__RowIndex, [{(Identifier)columnName}]) VALUES ($rowIndex, $newValue)";
      insertCostumeInfoCommand.Parameters.Add(new SqliteParameter("$rowIndex", rowIndex));
      insertCostumeInfoCommand.Parameters.Add(new SqliteParameter("$newValue", value));

      insertCostumeInfoCommand.ExecuteNonQuery();
    }
  }

  /// <summary>
  /// Opens a gap at rowIndex by adding 1 to that row's index and to every later one, in two
  /// updates. The first lifts the moved rows by 1000000001, above all the rows left in place. The
  /// second brings each down by 1000000000, to its old value plus one. Example: shifting rows 3, 4
  /// and 5 at 4 moves 4 and 5 to 1000000005 and 1000000006, then to 5 and 6.
  /// </summary>
  public void ShiftRows(string tableName, int rowIndex)
  {
    using var insertCostumeInfoCommand = Handle.CreateCommand();
    // Need to avoid conflicts while updating rows...
    insertCostumeInfoCommand.CommandText = $"UPDATE [{(Identifier)tableName}] SET [__RowIndex] = [__RowIndex] + 1000000001 WHERE [__RowIndex] >= $rowIndex";
    insertCostumeInfoCommand.Parameters.Add(new SqliteParameter("$rowIndex", rowIndex));
    insertCostumeInfoCommand.ExecuteNonQuery();

    // And now we can subtract the insertion count so that we effectively added 1 to all rows
    // (for those rows indexed at or after the new one).
    using var calculateRowIndexCommand = Handle.CreateCommand();
    calculateRowIndexCommand.CommandText = $"UPDATE [{(Identifier)tableName}] SET [__RowIndex] = [__RowIndex] - 1000000000 WHERE [__RowIndex] >= $rowIndex";
    calculateRowIndexCommand.Parameters.Add(new SqliteParameter("$rowIndex", rowIndex));
    calculateRowIndexCommand.ExecuteNonQuery();
  }

  /// <summary>
  /// Removes the row at rowIndex and closes the gap by lowering every later index by 1. The rows
  /// are first lifted by 1000000000 and then lowered by 1000000001, the reverse of the shift.
  /// Example: deleting row 4 from rows 3 to 6 moves 5 and 6 to 1000000005 and 1000000006, then to 4
  /// and 5.
  /// </summary>
  public void DeleteRow(string tableName, int rowIndex)
  {
    using var deleteCommand = Handle.CreateCommand();
    deleteCommand.CommandText = $"DELETE FROM [{(Identifier)tableName}] WHERE [__RowIndex] = $rowIndex";
    deleteCommand.Parameters.Add(new SqliteParameter("rowIndex", rowIndex));
    deleteCommand.ExecuteNonQuery();

    using var deleteCommand2 = Handle.CreateCommand();
    deleteCommand2.CommandText = $"UPDATE [{(Identifier)tableName}] SET [__RowIndex] = [__RowIndex] + 1000000000 WHERE [__RowIndex] >= $rowIndex";
    deleteCommand2.Parameters.Add(new SqliteParameter("$rowIndex", rowIndex));
    deleteCommand2.ExecuteNonQuery();

    using var deleteCommand3 = Handle.CreateCommand();
    deleteCommand3.CommandText = $"UPDATE [{(Identifier)tableName}] SET [__RowIndex] = [__RowIndex] - 1000000001 WHERE [__RowIndex] >= $rowIndex";
    deleteCommand3.Parameters.Add(new SqliteParameter("$rowIndex", rowIndex));
    deleteCommand3.ExecuteNonQuery();
  }

  /// <summary>
  /// Adds a column through sqlite3_exec and reports SQLite's result code and message instead of
  /// throwing. The declared type comes from SqlTypeForCSharpType.
  /// </summary>
  public (bool success, int errorCode, string errors) AddColumn(string tableName, string name, Type type)
  {
    int err;
    string errStr;
    err = raw.sqlite3_exec(Handle.Handle, $"ALTER TABLE [{(Identifier)tableName}] ADD [{(Identifier)name}] {SqlTypeForCSharpType(type)}", null, null, out errStr);
    if (err != raw.SQLITE_OK)
      return (false, err, errStr);
    return (true, err, errStr);
  }

  /// <summary>
  /// Probes with a query that matches no rows, so only compiling it matters. A missing column
  /// raises a "no such column" error and gives false, while other errors, such as a missing table,
  /// are not caught.
  /// </summary>
  public bool ColumnExists(string tableName, string columnName)
  {
    using var exists = Handle.CreateCommand();
    try
    {
      exists.CommandText = $"SELECT [{(Identifier)columnName}] FROM [{(Identifier)tableName}] WHERE 1=0";
      using var existsReader = exists.ExecuteReader();
      return true;
    }
    catch (SqliteException ex) when (ex.Message.ToLower().Contains("no such column"))
    {
      return false;
    }
  }

  /// <summary>
  /// Failures, such as a missing column, surface as exceptions from ExecuteNonQuery rather than as
  /// a result tuple.
  /// </summary>
  public void DropColumn(string tableName, string name)
  {
    using var insertCostumeInfoCommand = Handle.CreateCommand();
    insertCostumeInfoCommand.CommandText = $"ALTER TABLE [{(Identifier)tableName}] DROP COLUMN [{(Identifier)name}]";
    insertCostumeInfoCommand.ExecuteNonQuery();
  }

 
  /// <summary>
  /// Uses the same result shape as AddColumn. When the connection has no native handle it returns
  /// code -1 and a null message.
  /// </summary>
  public (bool success, int errorCode, string errors) RenameColumn(string tableName, string oldName, string newName)
  {
    if (Handle.Handle == null)
      return (false, -1, null!);
    int err;
    string errStr;
    err = raw.sqlite3_exec(Handle.Handle, $"ALTER TABLE [{(Identifier)tableName}] RENAME COLUMN [{(Identifier)oldName}] TO [{(Identifier)newName}]", null, null, out errStr);
    if (err != raw.SQLITE_OK)
      return (false, err, errStr);
    return (true, err, errStr);
  }

  /// <summary>
  /// Creates the table with only the integer __RowIndex primary key, WITHOUT ROWID so that key
  /// orders storage, then adds each column, all in one transaction. A failed CREATE, such as for an
  /// existing table, is caught and reported as created = false, and the columns are still added.
  /// Each failed ADD is caught, so the remaining columns are still tried.
  /// </summary>
  public (bool created, bool didAddAllColumns) CreateTable(string tableName, ColumnDefinition[] columns)
  {
    bool created = false;
    bool didAddAllColumns = false;
    using var tran = Handle.BeginTransaction();
    using var createTableCommand = Handle.CreateCommand();
    createTableCommand.CommandText = $"CREATE TABLE [{(Identifier)tableName}] (__RowIndex INTEGER PRIMARY KEY) WITHOUT ROWID";
    try
    {
      createTableCommand.ExecuteNonQuery();
      created = true;
    }
    catch
    {
      created = false;
    }

    foreach (var c in columns)
    {
      using var addColCommand = Handle.CreateCommand();
      addColCommand.CommandText = $"ALTER TABLE [{(Identifier)tableName}] ADD [{(Identifier)c.GetName()}] {SqlTypeForCSharpType(c.GetColumnType())}";
      try
      {
        addColCommand.ExecuteNonQuery();
        didAddAllColumns = true;
      }
      catch
      {
        didAddAllColumns = false;
      }
    }

    tran.Commit();
    return (created, didAddAllColumns);
  }

  /// <summary>
  /// Returns false instead of throwing when the DROP fails, such as for a missing table.
  /// </summary>
  public bool DropTable(string tableName)
  {
    using var insertCostumeInfoCommand = Handle.CreateCommand();
    insertCostumeInfoCommand.CommandText = $"DROP TABLE [{(Identifier)tableName}]";
    try
    {
      insertCostumeInfoCommand.ExecuteNonQuery();
      return true;
    }
    catch { }
    return false;
  }

  /// <summary>
  /// Returns (false, null) for an identical name. If a table with the new name already exists,
  /// ignoring case, it returns success without renaming anything. Errors from the ALTER come back
  /// as the exception message.
  /// </summary>
  public (bool Success, string? Error) RenameTable(string tableName, string tableNameNew)
  {
    if (tableName == tableNameNew)
      return (false, null);
    // The requested new name and current names are the same except for capitalization...  So, we need a workaround,
    // because SQLite does not support that unless "recursive triggers" is turned on, which I'm not keen on getting into.
    if (string.Compare(tableName, tableNameNew, StringComparison.OrdinalIgnoreCase) == 0)
    {
      // Example: renaming Sales to SALES first renames Sales to "Table_" plus 32 hex digits, then
      // that name to SALES. By then the old name is gone, so the existence check does not stop the
      // second step.
      var tempName = "Table_" + Guid.NewGuid().ToString("N");
      var r = RenameTable(tableName, tempName);
      if (!r.Success)
        return (false, r.Error);
      var r2 = RenameTable(tempName, tableNameNew);
      if (!r2.Success)
        return (false, r2.Error);
      return (true, null);
    }

    bool alreadyExists = false;
    using (var exists = Handle.CreateCommand())
    {
      // COLLATE NOCASE finds the name in any capitalization, matching how SQLite compares table
      // names.
      exists.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name=$tableName COLLATE NOCASE";
      exists.Parameters.Add(new SqliteParameter("$tableName", tableNameNew));

      using var existsReader = exists.ExecuteReader();
      if (existsReader.Read() && string.Compare(existsReader[0].ToString(), tableNameNew, StringComparison.OrdinalIgnoreCase) == 0)
      {
        alreadyExists = true;
      }
    }

    if (alreadyExists)
      return (true, null);

    using var insertCostumeInfoCommand = Handle.CreateCommand();
    insertCostumeInfoCommand.CommandText = $"ALTER TABLE [{(Identifier)tableName}] RENAME TO [{(Identifier)tableNameNew}]";
    try
    {
      insertCostumeInfoCommand.ExecuteNonQuery();
      return (true, null);
    }
    catch (Exception ex)
    {
      return (false, ex.Message);
    }
  }

  /// <summary>
  /// VACUUM INTO writes a compacted copy of the whole database to path. The path is embedded as an
  /// SQL string literal, so single quotes are doubled, turning a'b into 'a''b'.
  /// </summary>
  public void BackupTo(string path)
  {
    using var cmd = Handle.CreateCommand();
    cmd.CommandText = "VACUUM INTO '" + path.Replace("'", "''") + "'";
    cmd.ExecuteNonQuery();
  }

  /// <summary>
  /// Returns one past the largest stored index, so rows 0 to 4 give 5. MAX is NULL on an empty
  /// table, which gives 0, and any error, such as a missing table, gives -1.
  /// </summary>
  public int GetNextRowIndex(string tableName)
  {
    using var command = Handle.CreateCommand();
    command.CommandText = $"SELECT MAX(__RowIndex) FROM [{(Identifier)tableName}]";
    try
    {
      using var reader = command.ExecuteReader();
      if (reader.Read())
      {
        var result = reader.GetValue(0);
        if (result == null || result == DBNull.Value) return 0;
        return Convert.ToInt32(result) + 1;
      }
      return 0;
    }
    catch
    {
      return -1;
    }
  }

  /// <summary>
  /// Maps C# types to SQL types.
  /// </summary>
  /// <param name="clileType">the c# type</param>
  /// <returns>sql type</returns>
  private static string SqlTypeForCSharpType(Type clileType)
  {
    // BOOLEAN and DATETIME are only declared type names, to which SQLite gives numeric affinity.
    // Unlisted types, string included, map to TEXT, matching the text fallback in GetBinder.
    if (clileType == typeof(double)) return "REAL";
    if (clileType == typeof(int)) return "INTEGER";
    if (clileType == typeof(bool)) return "BOOLEAN";
    if (clileType == typeof(DateTime?) || clileType == typeof(DateTime)) return "DATETIME";
    return "TEXT";
  }
}
