/*
 * Manages a single SQLite table, named by a CodeIdentifier, in which each row is keyed by an
 * integer dorvetec_row_number and each grid column is stored as four physical columns. Those four
 * are a text status plus a value, an upper bound and a lower bound of a chosen type. The table
 * starts out holding only the key, and AddColumns widens it one grid column at a time using names
 * built by the four static naming helpers, which RowValueReader later uses to find the same
 * columns again by position. Rows are looked up by row number, either through a one-off command or
 * through a reader that reuses a single query. All members share the connection passed in at
 * construction, and none of them opens or closes it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using static System.Linq.Enumerable;
using SQLitePCL;
using App.OwnerGantt;
using BradeLor.Internal.GridData;

namespace GridStorage
{    
    /// <summary>
    /// A value type holding only the connection and the table name, so copies address the same
    /// table and carry no state of their own beyond these two references.
    /// </summary>
    internal struct GridTable2
    {
        /// <summary>
        /// Used for every command here; it must already be open when any method runs, and it must
        /// stay open while a reader from CreateRowReader is in use.
        /// </summary>
        private readonly SqliteConnection Connection;
        /// <summary>
        /// Interpolated into SQL inside square brackets as the table name, except in TableExists,
        /// where it is bound as a parameter value instead.
        /// </summary>
        private readonly CodeIdentifier Name;
  
        public GridTable2(SqliteConnection connection, CodeIdentifier name)
        {
            this.Connection = connection;
            this.Name = name;
        }

        public void CreateTable()
        {
            using (var command = Connection.CreateCommand())
            {
                // WITHOUT ROWID makes dorvetec_row_number the storage key itself. Inserting an
                // existing row number fails on the primary key instead of adding a duplicate.
                command.CommandText = $"CREATE TABLE IF NOT EXISTS [{Name}] ( " +
                    "dorvetec_row_number INTEGER NOT NULL, " +
                    "PRIMARY KEY (dorvetec_row_number) " +
                    ") WITHOUT ROWID";
                // IF NOT EXISTS makes a repeat call do nothing, leaving any columns already added
                // by AddColumns in place.
                command.ExecuteNonQuery();
            }
        }

        public void DropTable()
        {
            using (var command = Connection.CreateCommand())
            {
                // IF EXISTS lets this run against a table that was never created without raising
                // an error.
                command.CommandText = $"DROP TABLE IF EXISTS [{Name}]";
                command.ExecuteNonQuery();
            }
        }

        public bool TableExists()
        {
            using (var command = Connection.CreateCommand())
            {
                // Only entries of type 'table' with exactly this name count, so a view or index
                // sharing the name does not make this return true.
                command.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name=$name";
                command.Parameters.AddWithValue("$name", $"{Name}");
                // ExecuteScalar yields null when no row matches, which fails the string test, so a
                // missing table returns false.
                if (command.ExecuteScalar() is string)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Each helper appends a fixed suffix to the grid column name; for a column rendered as
        /// Cost they give Cost_Status, Cost_Value, Cost_UpperBound and Cost_LowerBound. AddColumns,
        /// CreateValueTable and RowValueReader all build names through them, so changing a suffix
        /// changes which physical columns they agree on.
        /// </summary>
        public static string StatusColumnName(CodeIdentifier colName) =>
            $"{colName}_Status";
        public static string ValueColumnName(CodeIdentifier colName) =>
            $"{colName}_Value";
        public static string UpperBoundColumnName(CodeIdentifier colName) =>
            $"{colName}_UpperBound";
        public static string LowerBoundColumnName(CodeIdentifier colName) =>
            $"{colName}_LowerBound";

        /// <summary>
        /// Status is always TEXT, while the other three columns take colType as written into the
        /// SQL. Each ALTER runs as its own command in array order, so if one fails, for example
        /// because the column already exists, the earlier ones stay added and the later ones are
        /// not attempted.
        /// </summary>
        public void AddColumns(CodeIdentifier colName, SqliteColumnType colType)
        {
            string statusColumnName = StatusColumnName(colName);
            string valueColumnName = ValueColumnName(colName);
            string upperBoundColumnName = UpperBoundColumnName(colName);
            string lowerBoundColumnName = LowerBoundColumnName(colName);

            var commandTexts = new string[]
            {
                $"ALTER TABLE [{Name}] ADD COLUMN [{statusColumnName}] TEXT",
                $"ALTER TABLE [{Name}] ADD COLUMN [{valueColumnName}] {colType}",
                $"ALTER TABLE [{Name}] ADD COLUMN [{upperBoundColumnName}] {colType}",
                $"ALTER TABLE [{Name}] ADD COLUMN [{lowerBoundColumnName}] {colType}",
            };

            foreach (var commandText in commandTexts)
            {
                using (var command = Connection.CreateCommand())
                {
                    command.CommandText = commandText;
                    command.ExecuteNonQuery();
                }
            }
        }

        public sqlite3_stmt CreateRowNumberTable(out ColumnInfo rowNumberColIndex)
        {
            // Passes a single column description, dorvetec_row_number as INTEGER, and an empty
            // second list to SqliteTableOps.A, then hands back its statement together with the
            // first ColumnInfo it reports.
            var ret = SqliteTableOps.A(Connection, Name, new (string, SqliteColumnType)[] { ("dorvetec_row_number", SqliteColumnType.INTEGER) }, Enumerable.Empty<(string, SqliteColumnType)>(), out List<ColumnInfo> colInfo);
            // Assumes the list filled above holds at least one entry.
            rowNumberColIndex = colInfo[0];
            return ret;
        }

        public sqlite3_stmt CreateValueTable(
            string colName,
            SqliteColumnType colType,
            out ColumnInfo rowNumberColIndex,
            out ColumnInfo statusColIndex,
            out ColumnInfo valueColIndex,
            out ColumnInfo upperColIndex,
            out ColumnInfo lowerColIndex)
        {
            // Wrapping the string lets the same naming helpers as AddColumns produce the four
            // names, so both paths describe identical columns.
            CodeIdentifier name = new CodeIdentifier(colName);

            var ret = SqliteTableOps.A(
                Connection,
                Name,
                (CodeIdentifier)"dorvetec_row_number",
                new (string, SqliteColumnType)[]
                {
                    (StatusColumnName(name), SqliteColumnType.TEXT),
                    (ValueColumnName(name), colType),
                    (UpperBoundColumnName(name), colType),
                    (LowerBoundColumnName(name), colType),
                },
                out rowNumberColIndex,
                out List<ColumnInfo> colInfo,
                SqliteColumnType.INTEGER);
            // These indexes follow the order of the array passed above; reordering that array
            // without changing these lines would swap the out values.
            statusColIndex = colInfo[0];
            valueColIndex = colInfo[1];
            upperColIndex = colInfo[2];
            lowerColIndex = colInfo[3];
            return ret;
        }

        /// <summary>
        /// Gets the highest row number in the table
        /// </summary>
        public int? GetMaxRowNumber()
        {
            using (var cmd = Connection.CreateCommand())
            {
                // Sorting descending with LIMIT 1 yields the largest key. On an empty table
                // ExecuteScalar returns null, which matches neither pattern below, so the method
                // returns null.
                cmd.CommandText = $"SELECT dorvetec_row_number FROM [{Name}] ORDER BY dorvetec_row_number DESC LIMIT 1";
                object rowIndex = cmd.ExecuteScalar();
                if (rowIndex is int nodeInt)
                {
                    return nodeInt;
                }
                // Microsoft.Data.Sqlite returns INTEGER values as long, so this is the branch
                // normally taken, narrowing the result to int.
                if (rowIndex is long nodeLong)
                {
                    return (int)nodeLong;
                }
            }
            return null;
        }

        public SqliteCommand CreateRowCommand(int rowIndex)
        {
            // The caller owns the returned command and must dispose it. At most one row can match
            // because dorvetec_row_number is the primary key.
            var command = Connection.CreateCommand();
            var rowNumberParameter = command.CreateParameter();
            rowNumberParameter.ParameterName = "$rowIndex";
            rowNumberParameter.Value = rowIndex;
            command.Parameters.Add(rowNumberParameter);
            command.CommandText = $"SELECT * FROM [{Name}] WHERE dorvetec_row_number = $rowIndex";
            return command;
        }

        public IRowValueReader CreateRowReader(string colName)
        {
            // The reader holds a command on this connection until it is disposed and resolves
            // column positions once, so its positions reflect the table as it was at this moment.
            return new RowValueReader(colName, Connection, Name);
        }

        public void InsertRow(int rowIndex)
        {
            SqliteTableOps.A(Connection, Name, (CodeIdentifier)"dorvetec_row_number", rowIndex);
        }

        public void DeleteRow(int rowIndex)
        {
            SqliteTableOps.a(Connection, Name, (CodeIdentifier)"dorvetec_row_number", rowIndex);
        }

        /// <summary>
        /// Maps a column type name to its SQLite column type
        /// </summary>
        public static SqliteColumnType ParseColumnType(string columnType)
        {
            // Matching is exact and case-sensitive, so "integer", null or any unlisted name such
            // as "Text" all fall to the default and yield REAL.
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

        /// <summary>
        /// Reads the four values of one grid column for a given row number. Every call rebinds the
        /// one $rowIndex parameter of the single cached command, so calls must not overlap.
        /// </summary>
        private class RowValueReader : IRowValueReader
        {
            readonly int statusColIndex = -1;
            readonly int valueColIndex = -1;
            readonly int upperColIndex = -1;
            readonly int lowerColIndex = -1;

            private readonly SqliteParameter rowIndexParameter;
            private readonly SqliteCommand command;

            public RowValueReader(string colName, SqliteConnection connection, CodeIdentifier tableName)
            {            
                // Get the column names and map them to their ordinal position for 
                // fast lookup when reading a row.
                using (var cmd = connection.CreateCommand())
                {
                    // table_info gives one row per column in declaration order, which is the order
                    // SELECT * returns, so the position read here can be used directly as a reader
                    // ordinal.
                    cmd.CommandText = $"PRAGMA table_info([{tableName}])";
                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            string colNameFromRdr = rdr.GetString(1); // Column 1 is the name
                            // The names are compared with case-sensitive string equality, so a
                            // column whose case differs from the helper's output is not matched
                            // and keeps -1.
                            if (colNameFromRdr == GridTable2.StatusColumnName(new CodeIdentifier(colName)))
                            {
                                statusColIndex = rdr.GetInt32(0); // Column 0 is the position
                            }
                            else if (colNameFromRdr == GridTable2.ValueColumnName(new CodeIdentifier(colName)))
                            {
                                valueColIndex = rdr.GetInt32(0); // Column 0 is the position
                            }
                            else if (colNameFromRdr == GridTable2.UpperBoundColumnName(new CodeIdentifier(colName)))
                            {
                                upperColIndex = rdr.GetInt32(0); // Column 0 is the position
                            }
                            else if (colNameFromRdr == GridTable2.LowerBoundColumnName(new CodeIdentifier(colName)))
                            {
                                lowerColIndex = rdr.GetInt32(0); // Column 0 is the position
                            }
                        }
                    }
                }
                // Setup the shared rowIndexParameter and the command to query a row
                this.command = connection.CreateCommand();

                this.rowIndexParameter = this.command.CreateParameter();
                this.rowIndexParameter.ParameterName = "$rowIndex";
                this.command.Parameters.Add(rowIndexParameter);
                this.command.CommandText = $"SELECT * FROM [{tableName}] WHERE dorvetec_row_number = $rowIndex";
            }

            public bool ReadTargetRowValue(int rowIndex, out string statusValue, out object valueNum, out object upperNum, out object lowerNum)
            {
                // Rebinding the shared parameter is what selects the row; the same command object
                // serves every call.
                rowIndexParameter.Value = rowIndex;
                using (var rdr = command.ExecuteReader())
                {
                    // When no row has this number, every out value is set to null and false is
                    // returned.
                    if (rdr.HasRows && rdr.Read())
                    {
                        // Status is read as a string, while the other three use GetValue, which
                        // returns whatever SQLite stored (for example long or double) rather than
                        // converting to colType. SQL NULL becomes null in every case.
                        statusValue = this.statusColIndex == -1 ? null : (rdr.IsDBNull(this.statusColIndex) ? null : rdr.GetString(this.statusColIndex));
                        valueNum = this.valueColIndex == -1 ? null : (rdr.IsDBNull(this.valueColIndex) ? null : rdr.GetValue(this.valueColIndex));
                        upperNum = this.upperColIndex == -1 ? null : (rdr.IsDBNull(this.upperColIndex) ? null : rdr.GetValue(this.upperColIndex));
                        lowerNum = this.lowerColIndex == -1 ? null : (rdr.IsDBNull(this.lowerColIndex) ? null : rdr.GetValue(this.lowerColIndex));
                        return true;
                    }

                    statusValue = null;
                    valueNum = null;
                    upperNum = null;
                    lowerNum = null;
                    return false;
                }
            }

            /// <summary>
            /// Releasable resources
            /// </summary>
            public void Dispose()
            {
                // Disposing the command is the only cleanup; the connection belongs to the caller
                // and stays open.
                this.command.Dispose();
            }
        }

        /// <summary>
        /// Interface for reading target row values
        /// </summary>
        public interface IRowValueReader : IDisposable
        {
            /// <summary>
            /// Given a row number read the column values
            /// </summary>
            bool ReadTargetRowValue(int rowIndex, out string statusValue, out object valueNum, out object upperNum, out object lowerNum);
        }
    }
}
