/*
 * Runs SQLite work for grid-style tables on one open SqliteConnection: small factories wrap the
 * connection in table objects, GetTableNames lists tables, and AttachDatabase adds another
 * database file under a schema name. PrepareInsert and PrepareUpdate build parameterised
 * statements through the raw SQLitePCL API and return one ColumnBinder per parameter, in the same
 * order as the given columns, so callers bind values by position. InsertRowAt and DeleteRowAt keep
 * a row-index column contiguous by shifting the indices of the rows after the inserted or removed
 * one.
 */
using App.ResourceLocations;
using Commands;
using Microsoft.Data.Sqlite;
using BradeLor.Internal.GridData;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace Querying
{
    static class SqliteTableExtensions
    {
        /// <summary>
        /// Temporary lift used by InsertRowAt; it moves shifted rows into a range above every
        /// existing index, so existing row indices are expected to stay below this value.
        /// </summary>
        const int RowIndexOffset = 1000000000;

        /// <summary>
        /// These factories only construct wrapper objects around the connection; no SQL runs here.
        /// </summary>
        public static SqliteGridTable WrapConnection(this SqliteConnection connection) => new SqliteGridTable(connection);

        public static TableCursor ForTable(this SqliteConnection connection, SqlIdentifier table) => new TableCursor(connection, table);

        public static GridTable ForRows(this SqliteConnection connection, SqlIdentifier table) => new GridTable(connection, table);
        public static global::Commands.SqliteGridTable ForColumns(this SqliteConnection connection, SqlIdentifier table) => new global::Commands.SqliteGridTable(connection, table);

        public static TableQueryBuilder ForTableGroup(this SqliteConnection connection, SqlIdentifier[] tables, List<string> columns) => new TableQueryBuilder(connection, tables, columns);

        /// <summary>
        /// Reads sqlite_master, so only tables of the main schema are returned, not views, indexes
        /// or tables of attached databases; the set is empty when there are none.
        /// </summary>
        public static HashSet<string> GetTableNames(this SqliteConnection connection)
        {
            HashSet<string> tableNames;

            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT name FROM sqlite_master WHERE type='table'";
                using (var reader = command.ExecuteReader())
                {
                    var nameOrdinal = reader.GetOrdinal("name");

                    // The reader is enumerated as IDataRecord rows and every name is copied out
                    // before the reader is disposed.
                    tableNames = new HashSet<string>(reader.OfType<IDataRecord>().Select(record => record.GetString(nameOrdinal)));
                }
            }

            return tableNames;
        }

        /// <summary>
        /// Picks the bind function from the column type; any type other than the four listed falls
        /// back to text binding.
        /// </summary>
        static ColumnBinder CreateBinder(SQLitePCL.sqlite3_stmt statement, string parameterName, SqliteColumnType columnType)
        {
            int parameterIndex;

            Action<SQLitePCL.sqlite3_stmt, int, object> bind = columnType switch
            {
                SqliteColumnType.INTEGER => SqliteBinder.BindInteger,
                SqliteColumnType.REAL => SqliteBinder.BindReal,
                SqliteColumnType.BOOLEAN => SqliteBinder.BindBoolean,
                SqliteColumnType.DATETIME => SqliteBinder.BindDateTime,
                _ => SqliteBinder.BindText,
            };

            // SQLite returns 0 when the statement has no parameter with this name.
            parameterIndex = SQLitePCL.raw.sqlite3_bind_parameter_index(statement, parameterName);

            return new ColumnBinder(bind, statement, parameterIndex);
        }

        /// <summary>
        /// Pairs names and types by index, so columnTypes must have at least as many entries as
        /// parameterNames.
        /// </summary>
        private static List<ColumnBinder> CreateBinders(SQLitePCL.sqlite3_stmt statement, List<string> parameterNames, List<SqliteColumnType> columnTypes)
        {
            var binders = new List<ColumnBinder>(parameterNames.Count);

            for (int index = 0; index < parameterNames.Count; index++)
            {
                binders.Add(CreateBinder(statement, parameterNames[index], columnTypes[index]));
            }

            return binders;
        }

        /// <summary>
        /// Names depend only on the count, not on the column names: ["Name", "Age"] gives
        /// ["$param1", "$param2"], because the counter is pre-incremented and starts at 1.
        /// </summary>
        private static List<string> CreateParameterNames(List<string> columnNames)
        {
            var counter = 0;

            return columnNames.Select(columnName => "$param" + ++counter).ToList();
        }

        internal static SQLitePCL.sqlite3_stmt PrepareInsert(SqliteConnection connection, SqlIdentifier table, IEnumerable<ValueTuple<string, SqliteColumnType>> fixedColumnNames, IEnumerable<ValueTuple<string, SqliteColumnType>> columnNames, out List<ColumnBinder> binders)
        {
            // Fixed columns come first, then the rest; names and types are built in the same
            // order, which fixes the order of the returned binders.
            var names = new List<string>(fixedColumnNames.Select(static column => column.Item1));

            names.AddRange(columnNames.Select(static column => column.Item1));

            var types = new List<SqliteColumnType>(fixedColumnNames.Select(static column => column.Item2));

            types.AddRange(columnNames.Select(static column => column.Item2));

            var parameterNames = CreateParameterNames(names);

            // Column names are wrapped in square brackets in the SQL text, while values go through
            // numbered parameters.
            var columnList = string.Join(", ", names.Select(static name => "[" + new SqlIdentifier(name).A() + "]"));
            var valueList = string.Join(", ", parameterNames);

            var sql = $"INSERT INTO [{table}] ({columnList}) VALUES ({valueList})";
            int result;
            SQLitePCL.sqlite3_stmt statement;

            // The prepared statement is returned to the caller, who binds, runs and releases it;
            // any non-zero result code is treated as a failure.
            result = SQLitePCL.raw.sqlite3_prepare_v2(connection.Handle, sql, out statement);

            if (result != 0)
            {
                throw new InvalidOperationException($"Sqlite error code: {result}");
            }

            binders = CreateBinders(statement, parameterNames, types);

            return statement;
        }

        /// <summary>
        /// The SET columns bind through $param1..$paramN and the WHERE clause through a separate
        /// $row_index_param binder, whose type defaults to INTEGER.
        /// </summary>
        internal static SQLitePCL.sqlite3_stmt PrepareUpdate(SqliteConnection connection, SqlIdentifier table, SqlIdentifier rowIndexColumn, IEnumerable<ValueTuple<string, SqliteColumnType>> columnNames, out ColumnBinder rowIndexBinder, out List<ColumnBinder> binders, SqliteColumnType rowIndexType = SqliteColumnType.INTEGER)
        {
            var names = new List<string>(columnNames.Select(static column => column.Item1));

            var types = new List<SqliteColumnType>(columnNames.Select(static column => column.Item2));

            var parameterNames = CreateParameterNames(names);

            var assignments = names.Zip(parameterNames, static (name, parameterName) => $"[{new SqlIdentifier(name).A()}] = {parameterName}");
            var sql = $"UPDATE [{table}] SET {string.Join(", ", assignments)} WHERE [{rowIndexColumn}] = $row_index_param";

            int result;
            SQLitePCL.sqlite3_stmt statement;

            result = SQLitePCL.raw.sqlite3_prepare_v2(connection.Handle, sql, out statement);

            if (result != 0)
            {
                throw new InvalidOperationException($"Sqlite error code: {result}");
            }

            rowIndexBinder = CreateBinder(statement, "$row_index_param", rowIndexType);

            binders = CreateBinders(statement, parameterNames, types);

            return statement;
        }

        /// <summary>
        /// Makes room at rowIndex and inserts a row holding only the index. Example with rows 0, 1,
        /// 2 and rowIndex 1: the first update turns 1 and 2 into 1000000002 and 1000000003, the
        /// second turns them back into 2 and 3, and the insert adds row 1.
        /// </summary>
        internal static void InsertRowAt(SqliteConnection connection, SqlIdentifier table, SqlIdentifier rowIndexColumn, int rowIndex)
        {
            using (var shiftUpCommand = connection.CreateCommand())
            {
                // Shifting by 1 plus the offset places every moved row above all untouched
                // indices, so no step of this update gives a row an index still held by another
                // row.
                shiftUpCommand.CommandText = $"UPDATE [{table}] SET {rowIndexColumn} = {rowIndexColumn} + 1 + {RowIndexOffset} WHERE {rowIndexColumn} >= $rowIndex";

                var shiftUpParameter = shiftUpCommand.CreateParameter();

                shiftUpParameter.ParameterName = "$rowIndex";
                shiftUpParameter.Value = rowIndex;

                shiftUpCommand.Parameters.Add(shiftUpParameter);

                shiftUpCommand.ExecuteNonQuery();
            }

            using (var restoreCommand = connection.CreateCommand())
            {
                // Matches only rows lifted by the previous update, since each lifted index is at
                // least rowIndex + 1 + offset, and removes the offset, which leaves the net +1.
                restoreCommand.CommandText = $"UPDATE [{table}] SET {rowIndexColumn} = {rowIndexColumn} - {RowIndexOffset} WHERE {rowIndexColumn} > $rowIndex + {RowIndexOffset}";

                var restoreParameter = restoreCommand.CreateParameter();

                restoreParameter.ParameterName = "$rowIndex";
                restoreParameter.Value = rowIndex;

                restoreCommand.Parameters.Add(restoreParameter);

                restoreCommand.ExecuteNonQuery();
            }

            using (var insertCommand = connection.CreateCommand())
            {
                insertCommand.CommandText = $"INSERT INTO [{table}] ({rowIndexColumn}) VALUES ($rowIndex)";

                var insertParameter = insertCommand.CreateParameter();

                insertParameter.ParameterName = "$rowIndex";
                insertParameter.Value = rowIndex;

                insertCommand.Parameters.Add(insertParameter);

                insertCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes the row at rowIndex and closes the gap. Example with rows 0 to 3 and rowIndex 1:
        /// row 1 is deleted, then 2 and 3 become 1 and 2.
        /// </summary>
        internal static void DeleteRowAt(SqliteConnection connection, SqlIdentifier table, SqlIdentifier rowIndexColumn, int rowIndex)
        {
            using (var deleteCommand = connection.CreateCommand())
            {
                // Deleting first frees rowIndex before the row above it moves down into that
                // index.
                deleteCommand.CommandText = $"DELETE FROM [{table}] WHERE {rowIndexColumn} = $rowIndex";

                var deleteParameter = deleteCommand.CreateParameter();

                deleteParameter.ParameterName = "$rowIndex";
                deleteParameter.Value = rowIndex;

                deleteCommand.Parameters.Add(deleteParameter);

                deleteCommand.ExecuteNonQuery();
            }

            using (var shiftDownCommand = connection.CreateCommand())
            {
                shiftDownCommand.CommandText = $"UPDATE [{table}] SET {rowIndexColumn} = {rowIndexColumn} - 1 WHERE {rowIndexColumn} > $rowIndex";

                var shiftDownParameter = shiftDownCommand.CreateParameter();

                shiftDownParameter.ParameterName = "$rowIndex";
                shiftDownParameter.Value = rowIndex;

                shiftDownCommand.Parameters.Add(shiftDownParameter);

                shiftDownCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The file must already exist, and the name is placed inside a single-quoted SQL literal,
        /// so names containing either quote character are rejected with ArgumentException before
        /// any SQL runs.
        /// </summary>
        public static void AttachDatabase(this SqliteConnection connection, string otherFileName, SqlIdentifier schemaName)
        {
            using (var command = connection.CreateCommand())
            {
                if (!File.Exists(otherFileName) || otherFileName.Contains('\'') || otherFileName.Contains('"'))
                {
                    throw new ArgumentException("Invalid file name", nameof(otherFileName));
                }

                command.CommandText = $"ATTACH DATABASE '{otherFileName}' AS [{schemaName}]";

                command.ExecuteNonQuery();
            }
        }
    }
}
