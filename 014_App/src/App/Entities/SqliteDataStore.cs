/*
 * Keeps temporary tables in a SQLite database file and opens a fresh connection from one stored
 * connection string for each operation. Most writes and schema changes first pass the table name
 * to the row cache's A and then delegate the SQL to SqliteTable. Cell reads in GetValueAt go
 * through the same cache, which is handed the connection factory. A last row index per table is
 * kept in memory; it is seeded lazily from the table and adjusted by inserts, removals and clears.
 * Dispose marks the store disposed, clears the connection pool and passes the store to the
 * options' A.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Globalization;
using System.IO;

using DataStorage;
using Microsoft.Data.Sqlite;

namespace App.Entities
{
    internal class SqliteDataStore : App.Batching.ITempTableStore, IDisposable
    {
        /// <summary>
        /// Built once in the constructor from the file path and the pooling setting; every
        /// connection this store opens uses it.
        /// </summary>
        private readonly string connectionString;
        private readonly string filePath;
        private readonly PQ options;
        private readonly App.Batching.gC rowCache = new();
        private readonly Func<SqliteConnection> connectionFactory;
        private readonly int ownerThreadId;
        /// <summary>
        /// Last row index per table name. Missing entries are seeded from GetTableCount on first
        /// use, and an entry is removed only when TryRemoveTable drops its table.
        /// </summary>
        private readonly Dictionary<string, int> lastRowIndexes = new();
        /// <summary>
        /// Checked by ThrowIfDisposed at the start of most public operations; GetTableCount,
        /// ConvertValueToType and NotifyTableColumnOrderChanged do not check it.
        /// </summary>
        private bool disposed;

        private string GetConnectionString() => this.connectionString;
        internal string GetFilePath() => this.filePath;
        private PQ GetOptions() => this.options;
        private App.Batching.gC GetRowCache() => this.rowCache;
        private Func<SqliteConnection> GetConnectionFactory() => this.connectionFactory;
        private int GetOwnerThreadId() => this.ownerThreadId;

        private SqliteDataStore(string filePath, PQ options)
        {
            this.ownerThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

            // Pooling comes from options.b() and defaults to true when that returns null; Dispose
            // clears the pool for this connection string.
            var builder = new SqliteConnectionStringBuilder { DataSource = filePath, Pooling = options.b() ?? true };
            this.connectionString = builder.ToString();

            this.filePath = filePath;
            this.options = options;

            // Handed to the row cache in GetValueAt so it can open its own connections with this
            // store's connection string.
            this.connectionFactory = this.CreateConnection;

            this.ExecutePragma("PRAGMA journal_mode=WAL", "wal");
            this.ExecutePragma("PRAGMA synchronous=NORMAL", null);
        }

        /// <summary>
        /// Opens a store on the path from the options without writing any initial content.
        /// </summary>
        public static SqliteDataStore Open3(PQ options) => Open(options, null);

        /// <summary>
        /// Copies content, from its current position, into the file from its start before the store
        /// opens it. FileMode.Open requires the file to exist already.
        /// </summary>
        public static SqliteDataStore Open2(PQ options, Stream content)
        {
            return Open(options, initFileAction: (path) =>
            {
                using var file = File.Open(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
                content.CopyTo(file);
            });
        }

        private static SqliteDataStore Open(PQ options, Action<string>? initFileAction)
        {
            var path = ((Conversion.TempFileObjectManager)options.B()).C(null);
            if (initFileAction != null)
            {
                initFileAction(path);
            }

            return new(path, options);
        }

        private void ExecutePragma(string commandText, string? expectedValue)
        {
            using var connection = this.CreateConnection();
            connection.Open();

            using var command = connection.CreateCommand();
            command.CommandText = commandText;

            if (expectedValue != null)
            {
                using var reader = command.ExecuteReader();
                var actualValue = string.Empty;
                if (reader.Read())
                {
                    actualValue = reader.GetString(0);
                }

                Debug.Assert(actualValue == expectedValue);
            }
            else
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the cached value, or derives it as GetTableCount minus one and caches that; a
        /// next row index of 5 gives 4, and 0 caches -1 for an empty table. When GetTableCount
        /// returns -1, nothing is cached and -1 is returned, so the table is read again on the next
        /// call.
        /// </summary>
        private int GetLastRowIndex(string tableName)
        {
            this.ThrowIfDisposed();

            if (this.lastRowIndexes.TryGetValue(tableName, out var lastRowIndex))
            {
                return lastRowIndex;
            }

            lastRowIndex = this.GetTableCount(tableName);
            if (lastRowIndex != -1)
            {
                lastRowIndex = lastRowIndex - 1;
                this.lastRowIndexes[tableName] = lastRowIndex;
                return lastRowIndex;
            }

            return -1;
        }

        private void SetLastRowIndex(string tableName, int lastRowIndex)
        {
            this.ThrowIfDisposed();

            this.lastRowIndexes[tableName] = lastRowIndex;
        }
        private SqliteConnection CreateConnection() =>
            new(this.GetConnectionString());

        /// <summary>
        /// Writes the rows pulled from rowSource, starting at startRowIndex, and returns the last
        /// row index that SqliteTable reports written. The cached index is seeded before the write
        /// so it reflects the earlier table, then raised to the larger of old and written:
        /// rewriting rows 0–9 into a table ending at 49 leaves 49.
        /// </summary>
        public int AddOrUpdateRows(string tableName, App.Batching.ColumnDefinition[] columns, int startRowIndex, App.Batching.RowMatcher rowSource)
        {
            this.ThrowIfDisposed();

            this.GetRowCache().A(tableName, false);
            var lastRowIndex = this.GetLastRowIndex(tableName);
            using var connection = this.CreateConnection();
            connection.Open();
            var writtenLastRowIndex = SqliteTable.Wrap(connection)!.InsertRows(tableName, columns, startRowIndex, rowSource);
            this.SetLastRowIndex(tableName, Math.Max(lastRowIndex, writtenLastRowIndex));
            return writtenLastRowIndex;
        }

        public void ClearAllColumnValues(string tableName, string columnName)
        {
            this.ThrowIfDisposed();

            this.GetRowCache().A(tableName, false);
            using var connection = this.CreateConnection();
            connection.Open();
            SqliteTable.Wrap(connection)!.ClearColumn(tableName, columnName);
        }

        /// <summary>
        /// After the clear, the cached last index is set to -1 directly instead of re-reading the
        /// table.
        /// </summary>
        public void ClearTable(string tableName)
        {
            this.ThrowIfDisposed();

            this.GetRowCache().A(tableName, false);
            using (var connection = this.CreateConnection())
            {
                connection.Open();
                SqliteTable.Wrap(connection)!.ClearTable(tableName);
            }

            this.SetLastRowIndex(tableName, -1);
        }
        /// <summary>
        /// Static and driven by a connection factory rather than store state; each call opens and
        /// closes its own connection and makes no disposal check.
        /// </summary>
        internal static List<object[]> QueryRows(Func<SqliteConnection> connectionFactory, string tableName, int startRowIndex, int rowCount, App.Batching.ColumnDefinition[] columns)
        {
            using var connection = connectionFactory();
            connection.Open();
            var table = SqliteTable.Wrap(connection);
            return table.ReadRows(tableName, startRowIndex, rowCount, columns);
        }

        /// <summary>
        /// Reads through the row cache, which is given the connection factory and getColumns. A
        /// null row, or a columnIndex outside the row, gives null rather than an exception.
        /// </summary>
        public object? GetValueAt(string tableName, int rowIndex, int columnIndex, Func<App.Batching.ColumnDefinition[]> getColumns)
        {
            this.ThrowIfDisposed();

            var row = this.GetRowCache().A(rowIndex, this.GetConnectionFactory(), tableName, getColumns);
            return row == null || columnIndex < 0 || columnIndex >= row.Length
                ? null
                : row[columnIndex];
        }

        /// <summary>
        /// Bypasses the row cache and selects the row whose __RowIndex equals rowIndex, binding the
        /// index as a parameter and passing the table name through Conversion.Identifier. Values
        /// are copied in the order of columnNames, so values must be at least that long. When no
        /// row matches, it returns false and leaves values untouched.
        /// </summary>
        public bool TryGetValuesAt(string tableName, int rowIndex, string[] columnNames, object?[] values)
        {
            this.ThrowIfDisposed();

            using var connection = this.CreateConnection();
            connection.Open();

            using var command = connection.CreateCommand();
            command.CommandText = $"SELECT * FROM [{(Conversion.Identifier)tableName}] WHERE [{"__RowIndex"}] = $rowIndex";
            _ = command.Parameters.Add(new SqliteParameter("$rowIndex", rowIndex));

            using var reader = command.ExecuteReader();
            if (reader.Read())
            {
                var index = 0;
                foreach (var columnName in columnNames)
                {
                    values[index] = reader[((Conversion.Identifier)columnName).ToString()];
                    index += 1;
                }

                return true;
            }

            return false;
        }
        public void SetValueAt(string tableName, string columnName, int rowIndex, object? value)
        {
            this.ThrowIfDisposed();

            this.GetRowCache().A(tableName, false);
            using var connection = this.CreateConnection();
            connection.Open();
            SqliteTable.Wrap(connection)!.SetCell(tableName, columnName, rowIndex, value);
        }
        /// <summary>
        /// Only an index at or before the cached last row index shifts rows; a larger index returns
        /// with no change, so on an empty table (last index -1) even row 0 is ignored. After
        /// ShiftRows the last index grows by one, for example from 9 to 10.
        /// </summary>
        public void InsertRowAt(string tableName, int rowIndex)
        {
            this.ThrowIfDisposed();

            this.GetRowCache().A(tableName, false);
            var lastRowIndex = this.GetLastRowIndex(tableName);
            if (rowIndex > lastRowIndex)
            {
                return;
            }

            using (var connection = this.CreateConnection())
            {
                connection.Open();
                SqliteTable.Wrap(connection)!.ShiftRows(tableName, rowIndex);
            }

            this.SetLastRowIndex(tableName, lastRowIndex + 1);
        }

        /// <summary>
        /// Uses the same bound as InsertRowAt. After DeleteRow the last index drops by one and
        /// reaches -1 when the only row is removed.
        /// </summary>
        public void RemoveRowAt(string tableName, int rowIndex)
        {
            this.ThrowIfDisposed();

            this.GetRowCache().A(tableName, false);
            var lastRowIndex = this.GetLastRowIndex(tableName);
            if (rowIndex > lastRowIndex)
            {
                return;
            }

            using (var connection = this.CreateConnection())
            {
                connection.Open();
                SqliteTable.Wrap(connection)!.DeleteRow(tableName, rowIndex);
            }
            this.SetLastRowIndex(tableName, lastRowIndex - 1);
        }
        /// <summary>
        /// Schema changes pass true to the row cache's A, where row edits pass false. A failure is
        /// traced with SQLite's result code and message and reported as false.
        /// </summary>
        public bool TryAddTableColumn(string tableName, string columnName, Type columnType)
        {
            this.ThrowIfDisposed();

            this.GetRowCache().A(tableName, true);
            using (var connection = this.CreateConnection())
            {
                connection.Open();
                var (succeeded, resultCode, error) = SqliteTable.Wrap(connection)!.AddColumn(tableName, columnName, columnType);
                if (succeeded)
                {
                    System.Diagnostics.Trace.WriteLine($"Added column {(Conversion.Identifier)columnName}' to table '{(Conversion.Identifier)tableName}' in db '{this.GetConnectionString()}'");
                    return true;
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine($"Failed to add column {(Conversion.Identifier)columnName}' to table '{(Conversion.Identifier)tableName}' in db '{this.GetConnectionString()}'. Result code: {resultCode}, Error: {error}");
                }
            }
            return false;
        }

        /// <summary>
        /// Drops the column only when ColumnExists finds it, so removing an absent column changes
        /// nothing. Both calls wrap the same open connection.
        /// </summary>
        public void RemoveTableColumn(string tableName, string columnName)
        {
            this.ThrowIfDisposed();

            this.GetRowCache().A(tableName, true);

            using (var connection = this.CreateConnection())
            {
                connection.Open();

                if (SqliteTable.Wrap(connection)!.ColumnExists(tableName, columnName))
                {
                    SqliteTable.Wrap(connection)!.DropColumn(tableName, columnName);
                    System.Diagnostics.Trace.WriteLine($"Removed column {(Conversion.Identifier)columnName}' from table '{(Conversion.Identifier)tableName}' in db '{this.GetConnectionString()}'");
                }
            }
        }

        /// <summary>
        /// Equal names return false before any database work, although the row cache's A has
        /// already been called. False is also returned when the connection has no native handle
        /// after opening.
        /// </summary>
        public bool TryRenameTableColumn(string tableName, string oldColumnName, string newColumnName)
        {
            this.ThrowIfDisposed();

            this.GetRowCache().A(tableName, true);
            if (oldColumnName == newColumnName)
            {
                return false;
            }

            using (var connection = this.CreateConnection())
            {
                connection.Open();
                if (connection.Handle == null)
                {
                    return false;
                }

                var (succeeded, resultCode, error) = SqliteTable.Wrap(connection)!.RenameColumn(tableName, oldColumnName, newColumnName);
                if (succeeded)
                {
                    System.Diagnostics.Trace.WriteLine($"Renamed column {(Conversion.Identifier)oldColumnName}' to '{(Conversion.Identifier)newColumnName}' in table '{(Conversion.Identifier)tableName}' in db '{this.GetConnectionString()}'");
                    return true;
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine($"Failed to rename column {(Conversion.Identifier)oldColumnName}' to '{(Conversion.Identifier)newColumnName}' in table '{(Conversion.Identifier)tableName}' in db '{this.GetConnectionString()}'. Result code: {resultCode}, Error: {error}");
                }
            }
            return false;
        }

        /// <summary>
        /// Does not call the row cache. Returns true only when tableAdded and columnsAdded are both
        /// true; either flag alone is traced but gives false.
        /// </summary>
        public bool TryCreateTable(string tableName, App.Batching.ColumnDefinition[] columns)
        {
            this.ThrowIfDisposed();

            var result = false;
            using (var connection = this.CreateConnection())
            {
                connection.Open();

                var (tableAdded, columnsAdded) = SqliteTable.Wrap(connection)!.CreateTable(tableName, columns);
                if (tableAdded)
                {
                    System.Diagnostics.Trace.WriteLine($"Added table '{(Conversion.Identifier)tableName}' in db '{this.GetConnectionString()}'");
                }

                if (columnsAdded)
                {
                    System.Diagnostics.Trace.WriteLine($"Added {columns.Length} columns to table '{(Conversion.Identifier)tableName}' in db '{this.GetConnectionString()}'");
                }

                result = tableAdded & columnsAdded;
            }

            return result;
        }

        /// <summary>
        /// The row cache's A and the removal of the cached last index happen only when DropTable
        /// returns true; after a failure both are left as they were.
        /// </summary>
        public bool TryRemoveTable(string tableName)
        {
            this.ThrowIfDisposed();

            using var connection = this.CreateConnection();
            connection.Open();
            if (SqliteTable.Wrap(connection)!.DropTable(tableName))
            {
                this.GetRowCache().A(tableName, true);
                this.lastRowIndexes.Remove(tableName);
                System.Diagnostics.Trace.WriteLine($"Removed table '{(Conversion.Identifier)tableName}' from db '{this.GetConnectionString()}'");
                return true;
            }
            else
            {
                System.Diagnostics.Trace.WriteLine($"Failed to remove table '{(Conversion.Identifier)tableName}' from db '{this.GetConnectionString()}'");
            }

            return false;
        }
        /// <summary>
        /// Both names go to the row cache's A whether or not the rename succeeded, and a failure
        /// with a null message is not traced. The cached last index stays under the old name, so
        /// the new name is seeded from the table on first use.
        /// </summary>
        public bool TryRenameTable(string oldTableName, string newTableName)
        {
            this.ThrowIfDisposed();

            if (oldTableName == newTableName)
            {
                return false;
            }

            using (var connection = this.CreateConnection())
            {
                connection.Open();
                var (succeeded, message) = SqliteTable.Wrap(connection)!.RenameTable(oldTableName, newTableName);
                this.GetRowCache().A(oldTableName, false);
                this.GetRowCache().A(newTableName, false);
                if (succeeded)
                {
                    System.Diagnostics.Trace.WriteLine($"Renamed table '{(Conversion.Identifier)oldTableName}' to '{(Conversion.Identifier)newTableName}' in db '{this.GetConnectionString()}'");
                    return true;
                }
                else if (message != null)
                {
                    System.Diagnostics.Trace.WriteLine($"Failed to rename table '{(Conversion.Identifier)oldTableName}' to '{(Conversion.Identifier)newTableName}' in db '{this.GetConnectionString()}'. Message: {message}");
                }
            }
            return false;
        }

        /// <summary>
        /// Only passes the table to the row cache's A with true; no database work is done.
        /// </summary>
        public void NotifyTableColumnOrderChanged(string tableName, App.Batching.ColumnDefinition[] columns) =>
            this.GetRowCache().A(tableName, true);

        /// <summary>
        /// Backs the database up to a second path from the options' TempFileObjectManager, then
        /// streams that file into destination. The finally block passes the backup path to c even
        /// when the backup or the copy throws.
        /// </summary>
        public void WriteTo(Stream destination)
        {
            this.ThrowIfDisposed();

            var backupPath = ((Conversion.TempFileObjectManager)this.GetOptions().B()).C(null);
            try
            {
                using (var connection = this.CreateConnection())
                {
                    connection.Open();
                    SqliteTable.Wrap(connection)!.BackupTo(backupPath);
                }
                using var backupFile = File.Open(backupPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                backupFile.CopyTo(destination);
            }
            finally
            {
                this.GetOptions().B().c(backupPath);
            }
        }

        /// <summary>
        /// Maps raw SQLite values onto requestedType. DBNull becomes null. For DateTime, a long is
        /// read as ticks and invariant text matching yyyy-MM-dd HH:mm:ss with up to seven fraction
        /// digits is parsed. For double, the text "NaN" becomes double.NaN. Date text that fails to
        /// parse falls through and is returned unchanged.
        /// </summary>
        public object? ConvertValueToType(object? value, Type requestedType)
        {
            if (value == DBNull.Value)
            {
                return null;
            }

            if (requestedType == typeof(DateTime) || requestedType == typeof(DateTime?))
            {
                if (value is long ticks)
                {
                    return new DateTime(ticks);
                }

                if (value is string text && DateTime.TryParseExact(text, "yyyy\\-MM\\-dd HH\\:mm\\:ss.FFFFFFF", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsed))
                {
                    return parsed;
                }
            }

            if (requestedType == typeof(double)
                && value is string z
                && z == "NaN")
            {
                value = double.NaN;
            }

            if (value is long longValue)
            {
                // Integers read narrow to int when they fit and a long is not requested. Values
                // beyond the int range stay long.
                if (requestedType == typeof(bool))
                {
                    // For bool, any nonzero long is true; 2 gives true and 0 gives false.
                    return longValue != 0;
                }

                // For example, 5L requested as int? becomes an int 5, 5L requested as long? stays
                // a long, and 3000000000L stays a long for any request.
                if (requestedType != typeof(long) && requestedType != typeof(long?) && longValue >= int.MinValue && longValue <= int.MaxValue)
                {
                    value = (int)longValue;
                }
            }

            // Values that arrived as int are mapped to bool the same way; every other value passes
            // through unconverted.
            return requestedType == typeof(bool) && value is int intValue
                ? intValue != 0
                : value;
        }
        /// <summary>
        /// Returns SqliteTable's next row index for the table. GetLastRowIndex treats this value as
        /// one past the last row, and -1 as unknown.
        /// </summary>
        public int GetTableCount(string tableName)
        {
            using var connection = this.CreateConnection();
            connection.Open();
            var table = SqliteTable.Wrap(connection)!;
            return table.GetNextRowIndex(tableName);
        }

        private void ThrowIfDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("SqliteDbStore");
            }
        }

        ~SqliteDataStore() =>
            this.Dispose(false);
        /// <summary>
        /// The flag is set before cleanup so any later call throws. SuppressFinalize stops the
        /// finalizer from repeating the cleanup.
        /// </summary>
        public void Dispose()
        {
            this.disposed = true;
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// An unopened connection is enough for ClearPool, which targets the pool for this
        /// connection string.
        /// </summary>
        internal void ClearConnectionPool()
        {
            using var connection = this.CreateConnection();
            SqliteConnection.ClearPool(connection);
        }
        /// <summary>
        /// Runs for both explicit disposal and finalization. The pool is cleared and the store is
        /// passed to the options' A either way; disposing is not consulted.
        /// </summary>
        private void Dispose(bool disposing)
        {
            this.ClearConnectionPool();
            this.GetOptions().A(this);
        }
    }
}
