using System;
using System.Linq;
using SQLitePCL;
using Microsoft.Data.Sqlite;
using BradeLor.Internal.GridData;
using App.ResourceLocations;
using Querying;

namespace Commands;

/// <summary>
/// Provides low-level operations on a SQLite grid table keyed by
/// dorvetec_row_number: CREATE TABLE, DROP TABLE, ALTER TABLE (statistics
/// column addition), prepared statements, row selection and row removal.
/// </summary>
/// <remarks>
/// <para>
/// - PRIMARY KEY: WITHOUT ROWID auto-indexed on dorvetec_row_number.
/// - Each value column is stored as six statistics columns: expected value,
///   lower and upper percentile, and the within-bounds, above-lower-bound and
///   below-upper-bound probabilities.
/// </para>
/// </remarks>
internal readonly struct SqliteGridTable
{
	private readonly SqliteConnection _connection;
	private readonly SqlIdentifier _tableName;

	public SqliteGridTable(SqliteConnection connection, SqlIdentifier tableName)
	{
		_connection = connection;
		_tableName = tableName;
	}

	// ================================================================
	// CREATE TABLE
	// ================================================================

	/// <summary>
	/// Creates the table if it does not already exist.  The PRIMARY KEY
	/// (dorvetec_row_number) and WITHOUT ROWID keywords are always included.
	/// </summary>
	public void CreateTable()
	{
		// The table name is spliced into the SQL inside brackets because identifiers cannot be
		// bound as parameters; IF NOT EXISTS makes repeated calls a no-op, so an existing table
		// keeps its current columns.
		var createSql =
			$"CREATE TABLE IF NOT EXISTS [{_tableName}] ( " +
			$"dorvetec_row_number INTEGER NOT NULL, " +
			$"PRIMARY KEY (dorvetec_row_number) " +
			$") WITHOUT ROWID";

		using (var cmd = _connection.CreateCommand())
		{
			cmd.CommandText = createSql;
			cmd.ExecuteNonQuery();
		}
	}

	// ================================================================
	// DROP TABLE
	// ================================================================

	/// <summary>
	/// Drops the table if it exists.
	/// Silently succeeds if it does not.
	/// </summary>
	public void DropTable()
	{
		var dropSql = $"DROP TABLE IF EXISTS [{_tableName}]";

		using (var cmd = _connection.CreateCommand())
		{
			cmd.CommandText = dropSql;
			cmd.ExecuteNonQuery();
		}
	}

	/// <summary>
	/// Checks whether the table object exists in the database.
	/// </summary>
	public bool TableExists()
	{
		using (var cmd = _connection.CreateCommand())
		{
			cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name=$name";
			// The name is bound without brackets because sqlite_master stores the bare table name.
			cmd.Parameters.AddWithValue("$name", $"{_tableName}");
			// ExecuteScalar returns null when no row matches, so the type test is false exactly
			// when the table is absent.
			return cmd.ExecuteScalar() is string;
		}
	}

	// ================================================================
	// Column naming helpers
	// ================================================================

	public static string ExpectedValueColumn(SqlIdentifier column) => $"{column}_ExpectedValue";
	public static string LowerPercentileColumn(SqlIdentifier column) => $"{column}_LowerPercentile";
	public static string UpperPercentileColumn(SqlIdentifier column) => $"{column}_UpperPercentile";
	public static string WithinBoundsProbabilityColumn(SqlIdentifier column) => $"{column}_WithinBoundsProbability";
	public static string AboveLowerBoundProbabilityColumn(SqlIdentifier column) => $"{column}_AboveLowerBoundProbability";
	public static string BelowUpperBoundProbabilityColumn(SqlIdentifier column) => $"{column}_BelowUpperBoundProbability";

	// ================================================================
	// ALTER TABLE – statistics column addition
	// ================================================================

	/// <summary>
	/// Adds the 6 related columns for a dataset column via ALTER TABLE:
	/// {ColName}_ExpectedValue, {ColName}_LowerPercentile, {ColName}_UpperPercentile,
	/// {ColName}_WithinBoundsProbability, {ColName}_AboveLowerBoundProbability,
	/// {ColName}_BelowUpperBoundProbability.
	/// </summary>
	public void AddStatisticsColumns(SqlIdentifier column, SqliteColumnType sqlType)
	{
		// Only the expected value and the two percentiles take the caller's type; the three
		// probabilities are always REAL, whatever the value column's type.
		var statements = new[]
		{
			$"ALTER TABLE [{_tableName}] ADD COLUMN [{ExpectedValueColumn(column)}] {sqlType}",
			$"ALTER TABLE [{_tableName}] ADD COLUMN [{LowerPercentileColumn(column)}] {sqlType}",
			$"ALTER TABLE [{_tableName}] ADD COLUMN [{UpperPercentileColumn(column)}] {sqlType}",
			$"ALTER TABLE [{_tableName}] ADD COLUMN [{WithinBoundsProbabilityColumn(column)}] REAL",
			$"ALTER TABLE [{_tableName}] ADD COLUMN [{AboveLowerBoundProbabilityColumn(column)}] REAL",
			$"ALTER TABLE [{_tableName}] ADD COLUMN [{BelowUpperBoundProbabilityColumn(column)}] REAL",
		};

		// Each column needs its own statement because ALTER TABLE adds one column at a time; if a
		// later statement fails, the columns already added stay in the table.
		foreach (var sql in statements)
		{
			using var cmd = _connection.CreateCommand();
			cmd.CommandText = sql;
			cmd.ExecuteNonQuery();
		}
	}

	// ================================================================
	// Prepared statements
	// ================================================================

	/// <summary>
	/// Prepares a pre-compiled INSERT statement that writes only
	/// dorvetec_row_number.
	/// </summary>
	public sqlite3_stmt CreateRowNumberStatement(
		out ColumnBinder insertBinding)
	{
		var stmt = SqliteTableExtensions.PrepareInsert(
			_connection,
			_tableName,
			new[] { ("dorvetec_row_number", SqliteColumnType.INTEGER) },
			Enumerable.Empty<(string, SqliteColumnType)>(),
			out var bindings);

		// Only one column is passed to PrepareInsert, so the list holds exactly one binder.
		insertBinding = bindings[0];

		return stmt;
	}

	/// <summary>
	/// Prepares a pre-compiled statement that writes the six statistics
	/// columns of a value column for the row identified by dorvetec_row_number.
	/// </summary>
	public sqlite3_stmt CreateValueColumnStatement(
		string column,
		SqliteColumnType sqlType,
		out ColumnBinder rowNumberBinding,
		out ColumnBinder expectedValueBinding,
		out ColumnBinder lowerPctBinding,
		out ColumnBinder upperPctBinding,
		out ColumnBinder withinBoundsProbBinding,
		out ColumnBinder aboveLowerProbBinding,
		out ColumnBinder belowUpperProbBinding)
	{
		var colName = new SqlIdentifier(column);
		var insertColumns = new ReadOnlyArrayList<(string, SqliteColumnType)>(new[]
		{
			(ExpectedValueColumn(colName), sqlType),
			(LowerPercentileColumn(colName), sqlType),
			(UpperPercentileColumn(colName), sqlType),
			(WithinBoundsProbabilityColumn(colName), SqliteColumnType.REAL),
			(AboveLowerBoundProbabilityColumn(colName), SqliteColumnType.REAL),
			(BelowUpperBoundProbabilityColumn(colName), SqliteColumnType.REAL)
		});

		// The statement is built by PrepareUpdate and keyed on dorvetec_row_number, so the row must
		// already exist, for example through the row-number insert.
		var insertStmt = SqliteTableExtensions.PrepareUpdate(
			_connection,
			_tableName,
			(SqlIdentifier)"dorvetec_row_number",
			insertColumns,
			out rowNumberBinding,
			out var bindings,
			SqliteColumnType.INTEGER);

		// These binders follow the order of insertColumns, so reordering that array changes which
		// statistic each out parameter binds.
		expectedValueBinding = bindings[0];
		lowerPctBinding = bindings[1];
		upperPctBinding = bindings[2];
		withinBoundsProbBinding = bindings[3];
		aboveLowerProbBinding = bindings[4];
		belowUpperProbBinding = bindings[5];

		return insertStmt;
	}

	/// <summary>
	/// Gets the maximum dorvetec_row_number value present in the table.
	/// Returns <c>null</c> when the table is empty.
	/// </summary>
	public int? GetMaxRowNumber()
	{
		using (var cmd = _connection.CreateCommand())
		{
			// ORDER BY DESC LIMIT 1 on the primary key reads one index entry; an empty table
			// yields null, which falls to the default arm.
			cmd.CommandText = $"SELECT dorvetec_row_number FROM [{_tableName}] ORDER BY dorvetec_row_number DESC LIMIT 1";

			var result = cmd.ExecuteScalar();

			return result switch
			{
				int i => i,
				long l => (int)l,
				_ => null
			};
		}
	}

	/// <summary>
	/// Creates a reader that returns the statistics values of a value
	/// column for a given dorvetec_row_number.
	/// </summary>
	public IRowValueReader CreateRowValueReader(string column) =>
		new RowValueReader(column, _connection, _tableName);

	// ================================================================
	// SELECT (by rowIndex)
	// ================================================================

	/// <summary>
	/// Creates a SELECT command that selects a single row from the table
	/// by its dorvetec_row_number (the PRIMARY KEY).
	/// </summary>
	public SqliteCommand CreateRowSelectCommand(int rowIndex)
	{
		var cmd = _connection.CreateCommand();
		var rowIndexParam = cmd.CreateParameter();
		rowIndexParam.ParameterName = "$rowIndex";
		rowIndexParam.Value = rowIndex;
		cmd.Parameters.Add(rowIndexParam);

		cmd.CommandText = $"SELECT * FROM [{_tableName}] WHERE dorvetec_row_number = $rowIndex";

		return cmd;
	}

	// ================================================================
	// Row operations
	// ================================================================

	public void DeleteRow(int rowIndex)
	{
		SqliteTableExtensions.DeleteRowAt(_connection, _tableName, (SqlIdentifier)"dorvetec_row_number", rowIndex);
	}

	/// <summary>
	/// PurgeRow deletes the row through DeleteRowAt, as DeleteRow above also does.
	/// </summary>
	public void PurgeRow(int rowIndex)
	{
		SqliteTableExtensions.DeleteRowAt(_connection, _tableName, (SqlIdentifier)"dorvetec_row_number", rowIndex);
	}

	// ================================================================
	// Static helpers
	// ================================================================

	/// <summary>
	/// Maps a string type name to the corresponding <see cref="SqliteColumnType"/>.
	/// Defaults to REAL for unrecognized type names.
	/// </summary>
	public static SqliteColumnType ParseColumnType(string typeName) =>
		typeName switch
		{
			"Integer" => SqliteColumnType.INTEGER,
			"Real" => SqliteColumnType.REAL,
			"DateTime" => SqliteColumnType.DATETIME,
			"Boolean" => SqliteColumnType.BOOLEAN,
			_ => SqliteColumnType.REAL
		};

	private class RowValueReader : SqliteGridTable.IRowValueReader, IDisposable
	{
		private readonly SqliteParameter _rowIndexParameter;
		private readonly SqliteCommand _selectCommand;
		/// <summary>
		/// -1 marks a statistics column that was not found in the schema; ReadTargetRowValue then
		/// reports null for it.
		/// </summary>
		private readonly int _expectedValueOrdinal = -1;
		private readonly int _lowerPercentileOrdinal = -1;
		private readonly int _upperPercentileOrdinal = -1;
		private readonly int _withinBoundsOrdinal = -1;
		private readonly int _aboveLowerBoundOrdinal = -1;
		private readonly int _belowUpperBoundOrdinal = -1;

		public RowValueReader(string column, SqliteConnection connection, SqlIdentifier tableName)
		{
			using (var schemaCmd = connection.CreateCommand())
			{
				schemaCmd.CommandText = $"PRAGMA table_info([{tableName}])";

				using var pragmaReader = schemaCmd.ExecuteReader();
				while (pragmaReader.Read())
				{
					var columnName = pragmaReader.GetString(1);

					// Names are compared case-sensitively against the helper names, so a column
					// whose case differs is not matched.
					if (columnName == SqliteGridTable.ExpectedValueColumn(new SqlIdentifier(column)))
						_expectedValueOrdinal = pragmaReader.GetInt32(0);
					else if (columnName == SqliteGridTable.LowerPercentileColumn(new SqlIdentifier(column)))
						_lowerPercentileOrdinal = pragmaReader.GetInt32(0);
					else if (columnName == SqliteGridTable.UpperPercentileColumn(new SqlIdentifier(column)))
						_upperPercentileOrdinal = pragmaReader.GetInt32(0);
					else if (columnName == SqliteGridTable.WithinBoundsProbabilityColumn(new SqlIdentifier(column)))
						_withinBoundsOrdinal = pragmaReader.GetInt32(0);
					else if (columnName == SqliteGridTable.AboveLowerBoundProbabilityColumn(new SqlIdentifier(column)))
						_aboveLowerBoundOrdinal = pragmaReader.GetInt32(0);
					else if (columnName == SqliteGridTable.BelowUpperBoundProbabilityColumn(new SqlIdentifier(column)))
						_belowUpperBoundOrdinal = pragmaReader.GetInt32(0);
				}
			}

			_selectCommand = connection.CreateCommand();
			_rowIndexParameter = _selectCommand.CreateParameter();
			_rowIndexParameter.ParameterName = "$rowIndex";
			_selectCommand.Parameters.Add(_rowIndexParameter);

			// Include all columns so the ordinals from the table schema match
			// the columns of the result.
			_selectCommand.CommandText = $"SELECT * FROM [{tableName}] WHERE dorvetec_row_number = $rowIndex";
		}

		public bool ReadTargetRowValue(
			int rowIndex,
			out object? expectedValue,
			out object? lowerBound,
			out object? upperBound,
			out double? probWithinBounds,
			out double? probAboveLowerBound,
			out double? probBelowUpperBound)
		{
			// The command is prepared once and reused, so only the parameter value changes per
			// call.
			_rowIndexParameter.Value = rowIndex;

			using var reader = _selectCommand.ExecuteReader();
			// A missing row returns false with every out value null, the same values an existing
			// row gives when all its columns are NULL.
			if (reader.HasRows && reader.Read())
			{
				expectedValue = _expectedValueOrdinal == -1 ? null : reader.IsDBNull(_expectedValueOrdinal) ? null : reader.GetValue(_expectedValueOrdinal);
				lowerBound = _lowerPercentileOrdinal == -1 ? null : reader.IsDBNull(_lowerPercentileOrdinal) ? null : reader.GetValue(_lowerPercentileOrdinal);
				upperBound = _upperPercentileOrdinal == -1 ? null : reader.IsDBNull(_upperPercentileOrdinal) ? null : reader.GetValue(_upperPercentileOrdinal);
				// GetDouble is used for the probability columns because they are declared REAL.
				probWithinBounds = _withinBoundsOrdinal != -1 ? (reader.IsDBNull(_withinBoundsOrdinal) ? null : reader.GetDouble(_withinBoundsOrdinal)) : null;
				probAboveLowerBound = _aboveLowerBoundOrdinal != -1 ? (reader.IsDBNull(_aboveLowerBoundOrdinal) ? null : reader.GetDouble(_aboveLowerBoundOrdinal)) : null;
				probBelowUpperBound = _belowUpperBoundOrdinal != -1 ? (reader.IsDBNull(_belowUpperBoundOrdinal) ? null : reader.GetDouble(_belowUpperBoundOrdinal)) : null;
				return true;
			}

			expectedValue = null;
			lowerBound = null;
			upperBound = null;
			probWithinBounds = null;
			probAboveLowerBound = null;
			probBelowUpperBound = null;
			return false;
		}

		public void Dispose()
		{
			_selectCommand.Dispose();
		}
	}

	/// <summary>
	/// Reads the statistics values of one value column for a given row.
	/// </summary>
	public interface IRowValueReader : IDisposable
	{
		bool ReadTargetRowValue(int rowIndex, out object? expectedValue, out object? lowerBound, out object? upperBound, out double? probWithinBounds, out double? probAboveLowerBound, out double? probBelowUpperBound);
	}
}
