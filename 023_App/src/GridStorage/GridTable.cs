/*
 * Manages one SQLite table named after the series identifier and keyed by the integer
 * dorvetec_row_number. It creates, drops and probes that table, adds six value columns per value
 * name, and hands out prepared insert statements, row queries and a row reader. The static suffix
 * helpers build the column names for each value, and the same helpers are used when adding
 * columns, binding inserts and locating columns for reading, so all three agree on names. A
 * workable order is CreateTable, then AddValueColumns for each value, then the insert statements
 * or InsertRowNumber, then OpenRowReader for reads. All work runs on the connection given to the
 * constructor, which nothing here opens, closes or disposes.
 */
using App.OwnerGantt;
using Microsoft.Data.Sqlite;
using BradeLor.Internal.GridData;
using System;
using System.Linq;
using System.Text;

namespace GridStorage
{
    /// <summary>
    /// As a struct, every copy shares the same connection and table name. default(GridTable) has a
    /// null connection, so an instance must come from the constructor before any method is called.
    /// </summary>
    internal struct GridTable
    {
        public GridTable(SqliteConnection connection, CodeIdentifier seriesColumnName)
        {
            _connection = connection;
            _seriesColumnName = seriesColumnName;
        }

        private SqliteConnection _connection { get; }
        /// <summary>
        /// Used as the table name and wrapped in square brackets in every SQL string below.
        /// </summary>
        private CodeIdentifier _seriesColumnName { get; }

        public void CreateTable()
        {
            using (var command = _connection.CreateCommand())
            {
                // WITHOUT ROWID needs an explicit primary key. Here dorvetec_row_number is that key,
                // so the table holds at most one row per row number.
                command.CommandText =
                    $"CREATE TABLE IF NOT EXISTS [{_seriesColumnName}] ( " +
                    $"dorvetec_row_number INTEGER NOT NULL, " +
                    $"PRIMARY KEY (dorvetec_row_number) ) WITHOUT ROWID";

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// IF EXISTS turns dropping an absent table into a no-op instead of an error.
        /// </summary>
        public void DropTable()
        {
            using (var command = _connection.CreateCommand())
            {
                command.CommandText = $"DROP TABLE IF EXISTS [{_seriesColumnName}]";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Looks the name up in sqlite_master through a bound parameter. ExecuteScalar yields the
        /// name string when a table matches and null when none does, so the result is true only for
        /// an existing table.
        /// </summary>
        public bool TableExists()
        {
            using (var command = _connection.CreateCommand())
            {
                command.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name=$name";
                command.Parameters.AddWithValue("$name", $"{_seriesColumnName}");
                return command.ExecuteScalar() is string;
            }
        }

        /// <summary>
        /// Each value name maps to six column names by suffix; a value named Sales gets
        /// Sales_ExpectedValue, Sales_LowerPercentile, Sales_UpperPercentile,
        /// Sales_WithinBoundsProbability, Sales_AboveLowerBoundProbability and
        /// Sales_BelowUpperBoundProbability.
        /// </summary>
        public static string ExpectedValueColumn(CodeIdentifier columnName) => $"{columnName}_ExpectedValue";
        public static string LowerPercentileColumn(CodeIdentifier columnName) => $"{columnName}_LowerPercentile";
        public static string UpperPercentileColumn(CodeIdentifier columnName) => $"{columnName}_UpperPercentile";
        public static string WithinBoundsProbabilityColumn(CodeIdentifier columnName) => $"{columnName}_WithinBoundsProbability";
        public static string AboveLowerBoundProbabilityColumn(CodeIdentifier columnName) => $"{columnName}_AboveLowerBoundProbability";
        public static string BelowUpperBoundProbabilityColumn(CodeIdentifier columnName) => $"{columnName}_BelowUpperBoundProbability";

        /// <summary>
        /// Adds the six columns for one value: the expected value and both percentiles take the
        /// caller's columnType, while the three probabilities are always REAL.
        /// </summary>
        public void AddValueColumns(CodeIdentifier columnName, SqliteColumnType columnType)
        {
            var commands = new[]
            {
                $"ALTER TABLE [{_seriesColumnName}] ADD COLUMN [{ExpectedValueColumn(columnName)}] {columnType}",
                $"ALTER TABLE [{_seriesColumnName}] ADD COLUMN [{LowerPercentileColumn(columnName)}] {columnType}",
                $"ALTER TABLE [{_seriesColumnName}] ADD COLUMN [{UpperPercentileColumn(columnName)}] {columnType}",
                $"ALTER TABLE [{_seriesColumnName}] ADD COLUMN [{WithinBoundsProbabilityColumn(columnName)}] REAL",
                $"ALTER TABLE [{_seriesColumnName}] ADD COLUMN [{AboveLowerBoundProbabilityColumn(columnName)}] REAL",
                $"ALTER TABLE [{_seriesColumnName}] ADD COLUMN [{BelowUpperBoundProbabilityColumn(columnName)}] REAL",
            };

            // Each ALTER runs as its own command because SQLite adds one column per ALTER TABLE.
            // Nothing here wraps them in a transaction, so if one fails, for example on a column
            // that already exists, the loop stops and the columns added before it remain.
            foreach (var commandText in commands)
            {
                using (var command = _connection.CreateCommand())
                {
                    command.CommandText = commandText;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Gets a statement from SqliteTableOps.CreateInsertRowCommand with dorvetec_row_number as
        /// the only INTEGER column and an empty second list. It passes out the single binding so
        /// the caller can set a row number before stepping; no table is created here.
        /// </summary>
        public SQLitePCL.sqlite3_stmt CreateRowNumberTable(out ColumnInfo rowIndexColumn)
        {
            var stmt = SqliteTableOps.CreateInsertRowCommand(
                _connection,
                _seriesColumnName,
                new[] { ("dorvetec_row_number", SqliteColumnType.INTEGER) },
                Enumerable.Empty<(string, SqliteColumnType)>(),
                out var bindings);

            rowIndexColumn = bindings[0];

            return stmt;
        }

        /// <summary>
        /// Builds a statement for the key column plus the six value columns of columnName, in the
        /// same order and with the same types as AddValueColumns. The code takes bindings[0] to
        /// bindings[5] in the order of the tuple array, from expected value through
        /// below-upper-bound probability, so reordering one list without the other binds values to
        /// the wrong columns.
        /// </summary>
        public SQLitePCL.sqlite3_stmt CreateValueTableWithBounds(string columnName, SqliteColumnType columnType, out ColumnInfo rowIndexColumnBinding, out ColumnInfo predictedMeanColumnBinding, out ColumnInfo lowerBoundColumnBinding, out ColumnInfo upperBoundColumnBinding, out ColumnInfo withinProbabilityColumnBinding, out ColumnInfo aboveProbabilityColumnBinding, out ColumnInfo belowProbabilityColumnBinding)
        {
            // The plain string is wrapped so the same suffix helpers used by AddValueColumns and
            // the reader produce the column names.
            var valueColumnName = new CodeIdentifier(columnName);

            var stmt = SqliteTableOps.CreateInsertRowCommand(
                _connection,
                _seriesColumnName,
                (CodeIdentifier)"dorvetec_row_number",
                new[]
                {
                    (ExpectedValueColumn(valueColumnName), columnType),
                    (LowerPercentileColumn(valueColumnName), columnType),
                    (UpperPercentileColumn(valueColumnName), columnType),
                    (WithinBoundsProbabilityColumn(valueColumnName), SqliteColumnType.REAL),
                    (AboveLowerBoundProbabilityColumn(valueColumnName), SqliteColumnType.REAL),
                    (BelowUpperBoundProbabilityColumn(valueColumnName), SqliteColumnType.REAL),
                },
                out rowIndexColumnBinding, out var bindings,
                SqliteColumnType.INTEGER);

            predictedMeanColumnBinding = bindings[0];
            lowerBoundColumnBinding = bindings[1];
            upperBoundColumnBinding = bindings[2];
            withinProbabilityColumnBinding = bindings[3];
            aboveProbabilityColumnBinding = bindings[4];
            belowProbabilityColumnBinding = bindings[5];

            return stmt;
        }

        /// <summary>
        /// Sorts descending and keeps one row to get the largest row number. ExecuteScalar gives
        /// null for an empty table, so the result is null then. An int or long result is returned
        /// as int, and any other type also yields null.
        /// </summary>
        public int? GetMaxRowNumber()
        {
            using (var command = _connection.CreateCommand())
            {
                command.CommandText = $"SELECT dorvetec_row_number FROM [{_seriesColumnName}] ORDER BY dorvetec_row_number DESC LIMIT 1";
                var x = command.ExecuteScalar();
                return x is int i ? i
                    : x is long j ? (int?)j
                    : null;
            }
        }

        /// <summary>
        /// The reader resolves its column positions once, when opened, so columns added later with
        /// AddValueColumns read as null through it. Dispose it when done.
        /// </summary>
        public IRowValueReader OpenRowReader(string columnName)
        {
            return new RowValueReader(columnName, _connection, _seriesColumnName);
        }

        /// <summary>
        /// Returns an unexecuted command that selects the whole row with the given number. The
        /// primary key lets at most one row match, and an absent row gives an empty result. The row
        /// number is bound as $rowIndex, not spliced into the SQL. The caller owns the command and
        /// must dispose it.
        /// </summary>
        public SqliteCommand CreateRowQuery(int rowIndex)
        {
            var command = _connection.CreateCommand();

            var param_rowIndex = command.CreateParameter();
            param_rowIndex.ParameterName = "$rowIndex";
            param_rowIndex.Value = rowIndex;

            command.Parameters.Add(param_rowIndex);

            command.CommandText = $"SELECT * FROM [{_seriesColumnName}] WHERE dorvetec_row_number = $rowIndex";
            return command;
        }

        public void InsertRowNumber(int rowIndex)
        {
            SqliteTableOps.A(this._connection, this._seriesColumnName, (CodeIdentifier)"dorvetec_row_number", rowIndex);
        }

        public void DeleteRowNumber(int rowIndex)
        {
            SqliteTableOps.DeleteRowsToEnd(this._connection, this._seriesColumnName, (CodeIdentifier)"dorvetec_row_number", rowIndex);
        }

        /// <summary>
        /// Matching is case-sensitive: "Integer" gives INTEGER, but "integer", an unknown name or
        /// null falls to the default and gives REAL.
        /// </summary>
        public static SqliteColumnType ParseColumnType(string columnType)
        {
            switch (columnType)
            {
                case "Integer":
                    return SqliteColumnType.INTEGER;

                case "Real":
                    return SqliteColumnType.REAL;

                case "DateTime":
                    return SqliteColumnType.DATETIME;

                case "Boolean":
                    return SqliteColumnType.BOOLEAN;

                default:
                    return SqliteColumnType.REAL;
            }
        }

        public interface IRowValueReader : IDisposable
        {
            /// <summary>
            /// Returns false with all six outputs null when no row has that number. A row that is
            /// present can still give nulls for columns that are missing or hold SQL NULL.
            /// </summary>
            bool ReadTargetRowValue(int rowIndex, out object predictedMean, out object lowerBound, out object upperBound, out double? withinProbability, out double? aboveProbability, out double? belowProbability);
        }


        /// <summary>
        /// Finds the ordinal of each of the six value columns once, then reuses one parameterized
        /// SELECT * for every read and picks values by those ordinals.
        /// </summary>
        private class RowValueReader : IRowValueReader
        {
            private readonly SqliteParameter parameter_rowIndex;
            private readonly SqliteCommand selectCommand;
            
            /// <summary>
            /// An index stays -1 when the table has no such column, and -1 makes the matching
            /// output null on every read.
            /// </summary>
            private readonly int columnIndex_lowerBound = -1;
            private readonly int columnIndex_predictedMean = -1;
            private readonly int columnIndex_upperBound = -1;
            private readonly int columnIndex_withinProb = -1;
            private readonly int columnIndex_aboveProb = -1;
            private readonly int columnIndex_belowProb = -1;

            public RowValueReader(
                string name, 
                SqliteConnection connection,
                CodeIdentifier tableName)
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = $"PRAGMA table_info([{tableName}])";

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var rowColumnName = reader.GetString(1);
                            // Names are compared with C# string equality, so a match needs exactly
                            // the text the suffix helpers produce. A column matching none of the
                            // six is ignored.
                            if (rowColumnName == ExpectedValueColumn(new CodeIdentifier(name)))
                                this.columnIndex_predictedMean = reader.GetInt32(0);
                            else if (rowColumnName == LowerPercentileColumn(new CodeIdentifier(name)))
                                this.columnIndex_lowerBound = reader.GetInt32(0);
                            else if (rowColumnName == UpperPercentileColumn(new CodeIdentifier(name)))
                                this.columnIndex_upperBound = reader.GetInt32(0);
                            else if (rowColumnName == WithinBoundsProbabilityColumn(new CodeIdentifier(name)))
                                this.columnIndex_withinProb = reader.GetInt32(0);
                            else if (rowColumnName == AboveLowerBoundProbabilityColumn(new CodeIdentifier(name)))
                                this.columnIndex_aboveProb = reader.GetInt32(0);
                            else if (rowColumnName == BelowUpperBoundProbabilityColumn(new CodeIdentifier(name)))
                                this.columnIndex_belowProb = reader.GetInt32(0);
                        }
                    }

                    // The select command outlives this using block and serves every read. Only the
                    // parameter value changes between calls, and Dispose releases the command.
                    this.selectCommand = connection.CreateCommand();
                    this.parameter_rowIndex = this.selectCommand.CreateParameter();
                    parameter_rowIndex.ParameterName = "$rowIndex";
                    this.selectCommand.Parameters.Add(parameter_rowIndex);

                    this.selectCommand.CommandText = $"SELECT * FROM [{tableName}] WHERE dorvetec_row_number = $rowIndex";
                }
            }

            public bool ReadTargetRowValue(int rowIndex, out object predictedMean, out object lowerBound, out object upperBound, out double? withinProbability, out double? aboveProbability, out double? belowProbability)
            {
                // Setting the shared parameter's value before executing is what picks the row for
                // this call.
                parameter_rowIndex.Value = rowIndex;

                using (var reader = this.selectCommand.ExecuteReader())
                {
                    // The primary key allows at most one matching row, so only the first row is
                    // read.
                    if (reader.HasRows && reader.Read())
                    {
                        // Each value follows the same rule: an unresolved column (-1) or SQL NULL
                        // gives null, otherwise GetValue returns the value in the type SQLite
                        // stored it with.
                        predictedMean = this.columnIndex_predictedMean == -1 ? null
                            : reader.IsDBNull(this.columnIndex_predictedMean) ? null
                            : reader.GetValue(this.columnIndex_predictedMean);

                        lowerBound = this.columnIndex_lowerBound == -1 ? null 
                            : reader.IsDBNull(this.columnIndex_lowerBound) ? null 
                            : reader.GetValue(this.columnIndex_lowerBound);

                        upperBound = this.columnIndex_upperBound == -1 ? null
                            : reader.IsDBNull(this.columnIndex_upperBound) ? null
                            : reader.GetValue(this.columnIndex_upperBound);

                        // The probabilities are read with GetDouble and returned as nullable
                        // doubles, not as objects like the three values above.
                        withinProbability = this.columnIndex_withinProb == -1 ? null :
                            reader.IsDBNull(this.columnIndex_withinProb) ? null :
                            (double?)reader.GetDouble(this.columnIndex_withinProb);

                        aboveProbability = this.columnIndex_aboveProb == -1 ? null :
                            reader.IsDBNull(this.columnIndex_aboveProb) ? null :
                            (double?)reader.GetDouble(this.columnIndex_aboveProb);

                        belowProbability = this.columnIndex_belowProb == -1 ? null :
                            reader.IsDBNull(this.columnIndex_belowProb) ? null :
                            (double?)reader.GetDouble(this.columnIndex_belowProb);

                        return true;
                    }

                    // Out parameters must be assigned on every path, so the not-found branch
                    // clears all six before returning false.
                    lowerBound = null;
                    predictedMean = null;
                    upperBound = null;
                    withinProbability = null;
                    aboveProbability = null;
                    belowProbability = null;
                    return false;
                }
            }

            /// <summary>
            /// Only the select command is disposed; the connection belongs to whoever created the
            /// GridTable.
            /// </summary>
            public void Dispose()
            {
                selectCommand.Dispose();
            }
        }
    }
}
