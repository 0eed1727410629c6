/*
 * Stores tables in a temporary SQLite file; each operation opens a fresh connection from the
 * stored connection string, runs one SqlExecutor call and closes it. Open2 and OpenFromStream get
 * a temp file path from the factory's temp-file manager, optionally fill it from a stream, then
 * construct the store, which sets WAL journaling. Single-cell reads go through a TableRowCache
 * that keeps one page of rows per table, and every mutating method invalidates that table's cached
 * page first. Row inserts and removals keep a per-table count in rowCounts. Dispose and the
 * finalizer clear the connection pool and unregister from the factory, which releases the temp
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using AddInLoader;
using App.ResourceLocations;
using Constraints;
using Querying;
using PathResolver = App.OwnerGantt.TempFileLockManager;

namespace App.FunctionBases;

internal class SqliteDbStore : ITempDbStore, IDisposable
{
	readonly string connectionString;
	readonly string filePath;
	readonly SqliteStoreFactory factory;
	readonly Func<Microsoft.Data.Sqlite.SqliteConnection> connectionFactory;
	readonly int creatorThreadId;
	bool disposed;

	string GetConnectionString() => this.connectionString;
	internal string GetFilePath() => this.filePath;
	SqliteStoreFactory GetFactory() => this.factory;
	TableRowCache GetRowCache() => this.rowCache;
	Func<Microsoft.Data.Sqlite.SqliteConnection> GetConnectionFactory() => this.connectionFactory;
	int GetCreatorThreadId() => this.creatorThreadId;
	/// <summary>
	/// Holds one cached page per table for GetValueAt; mutators reset it, and schema changes drop
	/// it so its column list is rebuilt.
	/// </summary>
	readonly TableRowCache rowCache = new();
	/// <summary>
	/// Cached row count per table name; a missing key or -1 means the count must be fetched again
	/// from the database.
	/// </summary>
	readonly Dictionary<string, int> rowCounts = new();

	SqliteDbStore(string path, SqliteStoreFactory owner)
	{
		this.creatorThreadId = Environment.CurrentManagedThreadId;

		var builder = new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder
			{DataSource = path, Pooling = owner.GetPooling() ?? true};

		this.connectionString = builder.ToString();
		this.filePath = path;
		factory = owner;
		// Handed to the row cache so RowChunk can open connections through QueryRows without
		// holding the store.
		connectionFactory = this.CreateConnection;

		// These run in the constructor, so the file at path must already be usable before the
		// store exists.
		this.ExecutePragma("PRAGMA journal_mode=WAL", "wal");
		this.ExecutePragma("PRAGMA synchronous=NORMAL", null);
	}

	public static SqliteDbStore Open2(SqliteStoreFactory c)
	{
		return SqliteDbStore.Create(c, null);
	}

	public static SqliteDbStore OpenFromStream(SqliteStoreFactory c, Stream stream)
	{
		return SqliteDbStore.Create(c, path =>
			{
				// FileMode.Open throws if no file exists at path. The copy starts at the stream's
				// current position and writes from offset 0 without truncating the file.
				using var output = File.Open(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
				stream.CopyTo(output);
			}
		);
	}

	static SqliteDbStore Create(SqliteStoreFactory c, Action<string> initFileAction)
	{
		var path = ((PathResolver)c.GetTempFiles()).CreateTempFile(null);
		initFileAction?.Invoke(path);
		return new SqliteDbStore(path, c);
	}

	void ExecutePragma(string query, string expectedValue)
	{
		using var con = CreateConnection();
		con.Open();
		using var com = con.CreateCommand();
		com.CommandText = query;
		if (expectedValue is not null)
		{
			using var reader = com.ExecuteReader();
			if (reader.Read())
				reader.GetString(0);
		}
		else
		{
			com.ExecuteNonQuery();
		}
	}

	/// <summary>
	/// Counts are cached per table, and -1 means unknown. The value from GetTableCount is
	/// cached as it is returned.
	/// </summary>
	int GetRowCount(string tableName)
	{
		ThrowIfDisposed();
		// A cached -1 is treated like a missing entry and triggers a database count.
		if (rowCounts.TryGetValue(tableName, out int rowCount) && rowCount != -1)
			return rowCount;

		rowCount = GetTableCount(tableName);
		if (rowCount != -1)
		{
			// For example, a raw count of 11 is stored as 11.
			rowCounts[tableName] = rowCount;
			return rowCount;
		}

		// A -1 from GetTableCount is not cached, so the next call queries again.
		return -1;
	}

	void SetRowCount(string tableName, int rowCount)
	{
		ThrowIfDisposed();
		rowCounts[tableName] = rowCount;
	}

	Microsoft.Data.Sqlite.SqliteConnection CreateConnection()
	{
		return new Microsoft.Data.Sqlite.SqliteConnection(this.GetConnectionString());
	}

	public int AddOrUpdateRows(string tableName, ColumnDefinition[] columns, int absoluteRowIndex, RowVisitor valueToString)
	{
		this.ThrowIfDisposed();
		this.GetRowCache().Invalidate(tableName);
		int oldRowCount = this.GetRowCount(tableName);
		using var conn = this.CreateConnection();
		conn.Open();
		int newRowCount = SqlExecutor.A(conn).A(tableName, columns, absoluteRowIndex, valueToString);
		// newRowCount is treated as a row index, so the count becomes at least that plus one; e.g.
		// an old count of 10 and a return of 14 store 15, while a return of 3 keeps 10.
		this.SetRowCount(tableName, Math.Max(oldRowCount, newRowCount + 1));
		return newRowCount;
	}

	public void ClearAllColumnValues(string tableName, string column)
	{
		this.ThrowIfDisposed();
		this.GetRowCache().Invalidate(tableName);
		using var conn = this.CreateConnection();
		conn.Open();
		SqlExecutor.A(conn).A(tableName, column);
	}

	public void ClearTable(string tableName)
	{
		this.ThrowIfDisposed();
		this.GetRowCache().Invalidate(tableName);
		using (var conn = this.CreateConnection())
		{
			conn.Open();
			SqlExecutor.A(conn).A(tableName);
		}
		// Stored as -1 (unknown) rather than 0, so the next GetRowCount asks the database.
		this.SetRowCount(tableName, -1);
	}
	/// <summary>
	/// Static so RowChunk can load a page with only the connection delegate; each page load opens
	/// its own connection.
	/// </summary>
	internal static List<object[]> QueryRows(Func<Microsoft.Data.Sqlite.SqliteConnection> conFactory, string table, int startRow, int count, ColumnDefinition[] columns)
	{
		using var con = conFactory();
		con.Open();
		var lib = SqlExecutor.A(con);
		return lib.A(table, startRow, count, columns);
	}

	public object GetValueAt(string table, int row, int column, Func<ColumnDefinition[]> getColumns)
	{
		this.ThrowIfDisposed();

		// Served from the cached page; a row beyond the table's end or a column index outside the
		// row's values yields null instead of an exception.
		var rows = this.GetRowCache().GetRowValues(row, this.GetConnectionFactory(), table, getColumns);
		if (rows is null)
			return null;

		if (column < 0 || column >= rows.Length)
			return null;

		return rows[column];
	}

	public bool TryGetValuesAt(string table, int row, string[] columns, object[] values)
	{
		this.ThrowIfDisposed();
		// Bypasses the row cache and reads straight from the database by __RowIndex. values needs
		// room for columns.Length entries and is filled by column name in the same order; false
		// means no row has that index.
		using var connection = this.CreateConnection();
		connection.Open();
		using var command = connection.CreateCommand();
		command.CommandText = $"SELECT * FROM [{(SqlIdentifier)table}] WHERE [__RowIndex] = $rowIndex";
		command.Parameters.Add(new Microsoft.Data.Sqlite.SqliteParameter("$rowIndex", row));
		using var reader = command.ExecuteReader();
		if (reader.Read())
		{
			int i = 0;
			foreach (string column in columns)
			{
				values[i] = reader[((SqlIdentifier)column).ToString()];
				++i;
			}
			return true;
		}
		return false;
	}

	public void SetValueAt(string table, string column, int row, object value)
	{
		this.ThrowIfDisposed();
		this.GetRowCache().Invalidate(table);
		using (var conn = this.CreateConnection())
		{
			conn.Open();
			SqlExecutor.A(conn).A(table, column, row, value);
		}
	}

	public void InsertRowAt(string table, int absoluteRowIndex)
	{
		this.ThrowIfDisposed();
		this.GetRowCache().Invalidate(table);
		int count = this.GetRowCount(table);
		// Inserting at count appends; e.g. with 5 rows index 5 is allowed and the count becomes 6,
		// while 6 is ignored. With an unknown count of -1 every non-negative index returns early.
		if (absoluteRowIndex > count)
			return;

		using (var conn = this.CreateConnection())
		{
			conn.Open();
			SqlExecutor.A(conn).A(table, absoluteRowIndex);
		}

		this.SetRowCount(table, count + 1);
	}

	/// <summary>
	/// An index equal to or larger than the cached count is ignored, so the cached count is
	/// decremented only after a row was actually removed.
	/// </summary>
	public void RemoveRowAt(string table, int absoluteRowIndex)
	{
		this.ThrowIfDisposed();
		this.GetRowCache().Invalidate(table);
		int count = this.GetRowCount(table);
		// With an unknown count of -1, every non-negative index returns early.
		if (absoluteRowIndex >= count)
			return;

		using (var conn = this.CreateConnection())
		{
			conn.Open();
			SqlExecutor.A(conn).a(table, absoluteRowIndex);
		}

		this.SetRowCount(table, count - 1);
	}

	public bool TryAddTableColumn(string table, string column, Type columnType)
	{
		this.ThrowIfDisposed();
		// Passing true removes the snapshot instead of resetting it, because RowChunk keeps its
		// column list for its whole life.
		this.GetRowCache().Invalidate(table, true);
		using (var conn = this.CreateConnection())
		{
			conn.Open();
			var tuple = SqlExecutor.A(conn).A(table, column, columnType);
			bool success = tuple.Item1;
			int sqliteErrorCode = tuple.Item2;
			string sqliteErrorText = tuple.Item3;
			if (success)
			{
				Trace.WriteLine($@"Added column {(SqlIdentifier)column}' to table '{(SqlIdentifier)table}' in db '{this.GetConnectionString()}'");
				return true;
			}

			Trace.WriteLine($@"Failed to add column {(SqlIdentifier)column}' to table '{(SqlIdentifier)table}' in db '{this.GetConnectionString()}'. Result code: {sqliteErrorCode}, Error: {sqliteErrorText}");
		}

		return false;
	}

	public void RemoveTableColumn(string table, string column)
	{
		this.ThrowIfDisposed();
		this.GetRowCache().Invalidate(table, true);
		using (var conn = this.CreateConnection())
		{
			conn.Open();
			// B runs only when a returns true; nothing is logged otherwise.
			if (SqlExecutor.A(conn).a(table, column))
			{
				SqlExecutor.A(conn).B(table, column);
				Trace.WriteLine($@"Removed column {(SqlIdentifier)column}' from table '{(SqlIdentifier)table}' in db '{this.GetConnectionString()}'");
			}
		}
	}

	public bool TryRenameTableColumn(string table, string oldColumnName, string newColumnName)
	{
		this.ThrowIfDisposed();
		// The snapshot is dropped even when the names are equal and false is returned.
		this.GetRowCache().Invalidate(table, true);
		if (oldColumnName == newColumnName)
			return false;

		using (var conn = this.CreateConnection())
		{
			conn.Open();

			// An open connection without a native handle returns false without logging.
			if (conn.Handle is null)
				return false;

			var tuple = SqlExecutor.A(conn).A(table, oldColumnName, newColumnName);
			bool success = tuple.Item1;
			int sqliteErrorCode = tuple.Item2;
			string sqliteErrorText = tuple.Item3;
			if (success)
			{
				Trace.WriteLine($@"Renamed column {(SqlIdentifier)oldColumnName}' to '{(SqlIdentifier)newColumnName}' in table '{(SqlIdentifier)table}' in db '{this.GetConnectionString()}'");
				return true;
			}

			Trace.WriteLine($@"Failed to rename column {(SqlIdentifier)oldColumnName}' to '{(SqlIdentifier)newColumnName}' in table '{(SqlIdentifier)table}' in db '{this.GetConnectionString()}'. Result code: {sqliteErrorCode}, Error: {sqliteErrorText}");
		}

		return false;
	}

	public bool TryCreateTable(string table, ColumnDefinition[] columns)
	{
		this.ThrowIfDisposed();
		bool success = false;
		using (var conn = this.CreateConnection())
		{
			conn.Open();
			var tuple = SqlExecutor.A(conn).A(table, columns);
			bool tableCreated = tuple.Item1;
			bool columnsCreated = tuple.Item2;
			if (tableCreated)
			{
				Trace.WriteLine($@"Added table '{(SqlIdentifier)table}' in db '{this.GetConnectionString()}'");
			}
			if (columnsCreated)
			{
				Trace.WriteLine($@"Added {columns.Length} columns to table '{(SqlIdentifier)table}' in db '{this.GetConnectionString()}'");
			}
			// Each flag is logged on its own, but the result is true only when both are true.
			success = tableCreated && columnsCreated;
		}
		return success;
	}

	public bool TryRemoveTable(string table)
	{
		this.ThrowIfDisposed();
		using (var conn = this.CreateConnection())
		{
			conn.Open();
			if (SqlExecutor.A(conn).a(table))
			{
				// The snapshot and the cached count are dropped only after the removal succeeds.
				this.GetRowCache().Invalidate(table, true);
				this.rowCounts.Remove(table);
				Trace.WriteLine($@"Removed table '{(SqlIdentifier)table}' from db '{this.GetConnectionString()}'");
				return true;
			}

			Trace.WriteLine($@"Failed to remove table '{(SqlIdentifier)table}' from db '{this.GetConnectionString()}'");
		}

		return false;
	}

	public bool TryRenameTable(string oldName, string newName)
	{
		this.ThrowIfDisposed();
		if (oldName == newName)
			return false;

		using (var conn = this.CreateConnection())
		{
			conn.Open();
			var tuple = SqlExecutor.A(conn).b(oldName, newName);
			bool success = tuple.Item1;
			string sqliteErrorMsg = tuple.Item2;
			this.GetRowCache().Invalidate(oldName); // Invalidate any snapshots of the table
			this.GetRowCache().Invalidate(newName); // Invalidate any snapshots of the table
			if (success)
			{
				Trace.WriteLine($@"Renamed table '{(SqlIdentifier)oldName}' to '{(SqlIdentifier)newName}' in db '{this.GetConnectionString()}'");
				return true;
			}

			// A failure with a null message is not logged.
			if (sqliteErrorMsg is not null)
				Trace.WriteLine($"Failed to rename table '{(SqlIdentifier)oldName}' to '{(SqlIdentifier)newName}' in db '{this.GetConnectionString()}'. Message: {sqliteErrorMsg}");
		}

		return false;
	}

	public void NotifyTableColumnOrderChanged(string table, ColumnDefinition[] newColumns)
	{
		// Dropping the snapshot makes the next GetValueAt build a new RowChunk with columns from
		// its getColumns delegate.
		this.GetRowCache().Invalidate(table, true);
	}

	public void WriteTo(Stream outStream)
	{
		this.ThrowIfDisposed();
		// After SqlExecutor's B call with tempPath, the file at tempPath is copied to outStream;
		// finally releases that temp file even when the export or the copy throws.
		var tempPath = ((PathResolver)this.GetFactory().GetTempFiles()).CreateTempFile(null);
		try
		{
			using (var conn = this.CreateConnection())
			{
				conn.Open();
				SqlExecutor.A(conn).B(tempPath);
			}

			using var input = File.Open(tempPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			input.CopyTo(outStream);
		}
		finally
		{
			this.GetFactory().GetTempFiles().ReleaseTempFile(tempPath);
		}
	}

	public object ConvertValueToType(object value, Type requestedType)
	{
		// DBNull from SQLite becomes null for every requestedType.
		if (ReferenceEquals(value, DBNull.Value))
			return null;

		// A long is read as ticks and a string must match the exact pattern with up to seven
		// fractional digits; any other value falls through unchanged.
		if (requestedType == typeof(DateTime) || requestedType == typeof(DateTime?))
		{
			if (value is long longValue)
				return new DateTime(longValue);
			if (value is string stringValue && DateTime.TryParseExact(stringValue, @"yyyy\-MM\-dd HH\:mm\:ss.FFFFFFF", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out var dateTime))
				return dateTime;
		}

		// Only the exact string "NaN" is converted, and only when double is requested.
		if (requestedType == typeof(double) && value is string str && str == "NaN")
			value = double.NaN;

		// SQLite turns some results into long (which are 64 bits)
		if (value is long originallyFromInt)
			value = (int)originallyFromInt;
		if (requestedType == typeof(bool) && value is int intValue)
			value = intValue != 0;
		return value;
	}

	public int GetTableCount(string tableName)
	{
		// Uncached and unguarded by ThrowIfDisposed; each call opens its own connection.
		using var conn = this.CreateConnection();
		conn.Open();
		var lib = SqlExecutor.A(conn);
		return lib.b(tableName);
	}

	void ThrowIfDisposed()
	{
		if (this.disposed)
			throw new ObjectDisposedException("SqliteDbStore");
	}

	~SqliteDbStore()
	{
		// The finalizer runs the same cleanup as Dispose, because Dispose(bool) does not consult
		// disposing.
		this.Dispose(false);
	}

	public void Dispose()
	{
		// Set before cleanup so any later call on the store throws ObjectDisposedException.
		this.disposed = true;
		this.Dispose(true);
		GC.SuppressFinalize(this);
	}

	internal void ClearConnectionPool()
	{
		// Unless you do this, SQL connections may hang around long after their parent has been garbage collected.
		using var con = this.CreateConnection();
		// ClearPool needs only a connection with the same connection string, so this connection is
		// never opened.
		Microsoft.Data.Sqlite.SqliteConnection.ClearPool(con);
	}

	void Dispose(bool disposing)
	{
		this.ClearConnectionPool();
		// Unregister also releases the store's temp file.
		this.GetFactory().Unregister(this);
	}
}
