using App.OwnerGantt;
using Microsoft.Data.Sqlite;
using SQLitePCL;
using BradeLor.Internal.GridData;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace GridStorage
{
    /// <summary>
    /// Supports interaction with the underlying SQLite table for a Grid
    /// </summary>
    internal readonly struct SqliteGridTable
    {
        /// <summary>
        /// The struct holds only the connection, so copies share it and nothing here opens, closes
        /// or disposes it. The owner must keep it open while any command or statement from this
        /// type is in use.
        /// </summary>
        private readonly SqliteConnection theConnection;
        public SqliteGridTable(SqliteConnection connection)
        {
            theConnection = connection;
        }

        private SqliteConnection Connection => theConnection;

        /// <summary>
        /// Searches for rows in the table based on a specified key column and the
        /// value that needs to match in that column.  The SqliteCommand object that
        /// is returned can then be prepared and iterated through using a returned
        /// SqliteDataReader if there are matches for the key data.
        /// </summary>
        /// <param name="keyColumnName">The column we want to search on.</param>
        /// <param name="theKeyValue">The value we want to match in the searched column.</param>
        /// <returns>The SqliteCommand object that can then be used to retrieve any matching rows.</returns>
        public SqliteCommand CreateKeyLookupCommand(CodeIdentifier keyColumnName, object theKeyValue)
        {
            var command = Connection.CreateCommand();
            // When several rows share the key, ORDER BY with LIMIT 1 returns only the one with the
            // lowest row number. The returned command is not disposed here; the caller owns it.
            command.CommandText = string.Format("SELECT * FROM TheTable WHERE [{0}] = $keyValue ORDER BY dorvetec_row_number LIMIT 1", keyColumnName);
            var keyParam = command.CreateParameter();
            keyParam.ParameterName = "$keyValue";
            // A DBNull key never matches, because = compared with NULL is never true in SQL.
            keyParam.Value = theKeyValue;
            command.Parameters.Add(keyParam);

            return command;
        }

        /// <summary>
        /// Gets the schema information for the table.
        /// </summary>
        /// <returns>The names and data type names of the columns in the table.</returns>
        public FieldDescriptor[] GetColumns()
        {
            using (var command = Connection.CreateCommand())
            {
                // The column list comes from the statement, not from a row, so an empty table
                // still reports its columns. dorvetec_row_number is among them.
                command.CommandText = "SELECT * FROM TheTable LIMIT 1";
                using (var reader = command.ExecuteReader())
                {
                    var fields = new List<FieldDescriptor>();
                    for (int i = 0; i < reader.FieldCount; ++i)
                    {
                        fields.Add(new FieldDescriptor(reader.GetName(i), reader.GetDataTypeName(i)));
                    }
                    return fields.ToArray();
                }
            }
        }

        /// <summary>
        /// Gets all of the rows from the underlying SQLite table.
        /// </summary>
        /// <returns>A SqliteCommand object that can be used to traverse all of the rows.</returns>
        public SqliteCommand CreateSelectAllCommand()
        {
            var command = Connection.CreateCommand();
            // Rows come back in row-number order. The caller owns and disposes the command.
            command.CommandText = "SELECT * FROM TheTable ORDER BY dorvetec_row_number";
            return command;
        }

        /// <summary>
        /// Retrieves all matching rows from the underlying SQLite table based on the specified column and
        /// matching key value.
        /// </summary>
        /// <param name="keyColumnName">The name of the key column to search on.</param>
        /// <param name="theKeyValue">The key value to match on in the specified column.</param>
        /// <returns>A SqliteCommand object that can be used to traverse all of the rows.</returns>
        public SqliteCommand CreateTextKeyLookupCommand(CodeIdentifier keyColumnName, string theKeyValue)
        {
            var command = Connection.CreateCommand();
            // Unlike CreateKeyLookupCommand, this returns every match, in row-number order. The
            // caller disposes the command.
            command.CommandText = string.Format("SELECT * FROM TheTable WHERE [{0}] = $keyValue ORDER BY dorvetec_row_number", keyColumnName);
            var keyParam = command.CreateParameter();
            keyParam.ParameterName = "$keyValue";
            keyParam.Value = theKeyValue;
            command.Parameters.Add(keyParam);

            return command;
        }

        /// <summary>
        /// Wraps the query of the maximum value we want to use as the starting point
        /// for new rows which is based on a count value from an implicit dorvetec_row_number
        /// column that is inserted when new rows are added.
        /// </summary>
        /// <param name="aggregatedQuery">The value returned by the query performing the count aggregation and calling MAX.</param>
        /// <returns>An integer that was converted from the queried Object.</returns>
        public int? ToNullableInt(object aggregatedQuery)
        {
            // A null argument gives 0 and DBNull gives null. A long outside the int range throws
            // OverflowException.
            if (aggregatedQuery is DBNull)
            {
                return null;
            }
            return Convert.ToInt32(aggregatedQuery);
        }
        
        /// <summary>
        /// Creates the underlying SQLite table for the Grid.  Which is always named TheTable.
        /// </summary>
        public void CreateTable()
        {
            using (var command = Connection.CreateCommand())
            {
                // WITHOUT ROWID stores rows by dorvetec_row_number itself, so an insert that repeats
                // a row number fails on the primary key. This fails if TheTable already exists, so
                // call it once per database. Every other column is added later through AddColumn.
                command.CommandText = "CREATE TABLE TheTable ( dorvetec_row_number INTEGER NOT NULL, PRIMARY KEY (dorvetec_row_number) ) WITHOUT ROWID";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes all of the rows from the underlying SQLite table.
        /// </summary>
        public void ClearRows()
        {
            using (var command = Connection.CreateCommand())
            {
                // Only the rows are removed; the table and its columns remain. GetMaxRowNumber
                // returns 0 afterwards.
                command.CommandText = "DELETE FROM TheTable";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Gets a set of all duplicate values in the specified column.  The SQLite statement groups
        /// by the key column values and then filters for only the values that occur in more than
        /// one row.
        /// </summary>
        /// <param name="keyColumnName">The column to filter duplicates on to determine which
        /// values exist in that column more than once.</param>
        /// <returns>The set of non-blank values that occur more than once.</returns>
        public HashSet<string> GetDuplicateValues(CodeIdentifier keyColumnName)
        {
            using (var command = Connection.CreateCommand())
            {
                // count([col]) counts only non-NULL values, so the group of NULL keys has a count
                // of 0 and is never returned. The HAVING clause filters on the alias, so only
                // values found in two or more rows come back.
                command.CommandText = string.Format("SELECT [{0}], count([{1}]) as dorvetec_duplicate_value_count FROM TheTable GROUP BY [{2}] HAVING dorvetec_duplicate_value_count > 1", keyColumnName, keyColumnName, keyColumnName);
                using (var reader = command.ExecuteReader())
                {
                    // The selected key column keeps its own name in the result, so its ordinal is
                    // found by that name rather than assumed to be 0.
                    var ordinal = reader.GetOrdinal(keyColumnName.ToString());
                    // Enumerating the reader yields each row as a record. Values are compared as
                    // text after ToString, and blank or whitespace values are dropped even when
                    // they repeat. Two SQL groups that print the same, such as 1 and '1', collapse
                    // into one entry in the set.
                    return new HashSet<string>(reader.OfType<IDataRecord>().Select(r => r.GetValue(ordinal)?.ToString()).Where(a => !string.IsNullOrWhiteSpace(a)).Select(a => a));
                }
            }
        }

        /// <summary>
        /// Adds a column to the JSON Grid.
        /// </summary>
        /// <param name="name">The name of the column to add.</param>
        /// <param name="type">The data type to use for the column.</param>
        public void AddColumn(CodeIdentifier name, SqliteColumnType type)
        {
            using (var command = Connection.CreateCommand())
            {
                // The type is written as the enum member's name, for example INTEGER. Rows that
                // already exist get NULL in the new column.
                command.CommandText = string.Format("ALTER TABLE TheTable ADD COLUMN [{0}] {1}", name, type);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Prepares an insert statement by replacing all of the values that
        /// need to be part of the Insert with $ values.  The statement is
        /// returned so that it can be prepared and parameters can have values
        /// bound to it when it's executed.
        /// </summary>
        /// <param name="columns">The list of columns which need to have parameter values
        /// that are turned into $ values in the SQLite insert statement that is returned.</param>
        /// <param name="theRowNumberParameter">Out parameter that allows the code
        /// preparing the insert statement to bind the key value in dorvetec_row_number
        /// so that rows can be retrieved and modified after an insert is done inside
        /// a grid.</param>
        /// <param name="columnParameters">Out parameter that's the list of column
        /// parameters right-shifted by one so that users can use it to access the
        /// columns that were actually inserted.</param>
        /// <returns>sqlite3_stmt that represents the Insert statement.</returns>
        public sqlite3_stmt PrepareInsert(IEnumerable<InsertColumnSchema> columns, out ColumnInfo theRowNumberParameter, out List<ColumnInfo> columnParameters)
        {
            // The key column list holds dorvetec_row_number alone, so the insert always binds a row
            // number in addition to the caller's columns.
            var theResult = SqliteTableOps.PrepareInsert(
                Connection,
                (CodeIdentifier)"TheTable",
                new (string, SqliteColumnType)[]
                {
                    ("dorvetec_row_number", SqliteColumnType.INTEGER)
                },
                columns.Select(c => (c.Name, ParseColumnType(c.DataType))),
                out var parameters);

            // Element 0 is taken as the row-number parameter, so this relies on the parameters
            // coming back in the order passed: the single key column first, then the data columns.
            // With columns A and B, the list [row, A, B] yields theRowNumberParameter = row and
            // columnParameters = [A, B].
            theRowNumberParameter = parameters[0];
            // Read element 0 before removing it. After the removal, index 0 of columnParameters
            // lines up with the first entry of columns.
            parameters.RemoveAt(0);
            columnParameters = parameters;
            return theResult;
        }

        /// <summary>
        /// Prepares a statement keyed on the dorvetec_row_number column. The method
        /// returns the SQLite statement to the caller with the parameters that need to be provided
        /// to the statement before executing it.
        /// </summary>
        /// <param name="columns">IEnumerable instance that contains all of the columns that should
        /// be part of the statement.</param>
        /// <param name="theRowNumberParameter">Out parameter provides the row number value we
        /// want to use when binding values to the statement and executing it.</param>
        /// <param name="columnParameters">Out parameter that is a list of the column parameters that
        /// allow us to map values to the column names when binding before executing the statement.</param>
        /// <returns>sqlite3_stmt object that represents the prepared statement.</returns>
        public sqlite3_stmt PrepareInsertWithRowKey(IEnumerable<InsertColumnSchema> columns, out ColumnInfo theRowNumberParameter, out List<ColumnInfo> columnParameters)
        {
            // The key type is fixed to INTEGER here to match the declaration of dorvetec_row_number
            // in CreateTable.
            return SqliteTableOps.PrepareKeyedStatement(
                Connection,
                (CodeIdentifier)"TheTable",
                (CodeIdentifier)"dorvetec_row_number",
                columns.Select(c => (c.Name, ParseColumnType(c.DataType))),
                out theRowNumberParameter,
                out columnParameters,
                SqliteColumnType.INTEGER);
        }

        /// <summary>
        /// Prepares a statement with a given column for the search condition... so basically
        /// it finds a row based on a specified column rather than the dorvetec_row_number column.
        /// </summary>
        /// <param name="columns">The columns that need to be correcty mapped when writing a row.</param>
        /// <param name="keyColumnName">The key column name to use in the search condition.</param>
        /// <param name="keyPredicateColumnType">The column type for the search condition.</param>
        /// <param name="theRowKeyPredicateParameter">Out parameter that provides the parameter the caller needs
        /// to bind for the search condition.</param>
        /// <param name="columnParameters">Out parameter that lists all of the column parameters so they are therefore
        /// not bound as part of the where condition for the modification.</param>
        /// <returns>sqlite3_stmt object representing the prepared statement.</returns>
        public sqlite3_stmt PrepareInsertWithKeyColumn(IEnumerable<InsertColumnSchema> columns, string keyColumnName, SqliteColumnType keyPredicateColumnType, out ColumnInfo theRowKeyPredicateParameter, out List<ColumnInfo> columnParameters)
        {
            // The caller supplies the key column's type, and it should match how that column was
            // added.
            return SqliteTableOps.PrepareKeyedStatement(
                Connection,
                (CodeIdentifier)"TheTable",
                (CodeIdentifier)keyColumnName,
                columns.Select(c => (c.Name, ParseColumnType(c.DataType))),
                out theRowKeyPredicateParameter,
                out columnParameters,
                keyPredicateColumnType);
        }

        /// <summary>
        /// Deletes a row from the SQLite table in the Grid.
        /// </summary>
        /// <param name="theRowNumber">This is the dorvetec_row_number column value we're deleting.</param>
        public void DeleteRow(int theRowNumber)
        {
            SqliteTableOps.DeleteRow(Connection, (CodeIdentifier)"TheTable", (CodeIdentifier)"dorvetec_row_number", theRowNumber);
        }

        /// <summary>
        /// Updates the row of the SQLite table in the Grid that has the given dorvetec_row_number value.
        /// </summary>
        /// <param name="theRowNumber">The dorvetec_row_number column value of the row.</param>
        public void UpdateRow(int theRowNumber)
        {
            SqliteTableOps.UpdateRow(Connection, (CodeIdentifier)"TheTable", (CodeIdentifier)"dorvetec_row_number", theRowNumber);
        }

        /// <summary>
        /// Gets the max value from the dorvetec_row_number column in the SQLite table for the Grid.
        /// </summary>
        /// <returns>Integer value from the statement or 0 if the statement didn't give us an integer result.</returns>
        public int GetMaxRowNumber()
        {
            using (var command = Connection.CreateCommand())
            {
                command.CommandText = "SELECT MAX(dorvetec_row_number) FROM TheTable";
                // MAX over an empty table yields NULL, which arrives as DBNull and falls to the
                // default case, so an empty table reports 0. Integer results normally arrive as
                // long.
                switch (command.ExecuteScalar())
                {
                    case int theResult:
                        return theResult;
                    case long longRresult:
                        // A value above int.MaxValue wraps to a negative number here unless the
                        // build checks arithmetic overflow.
                        return (int)longRresult;
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Creates an index for the SQLite table in the Grid.
        /// </summary>
        /// <param name="column">The name of the column for the index.</param>
        public void CreateIndex(CodeIdentifier column)
        {
            using (var command = Connection.CreateCommand())
            {
                // Both placeholders receive the same column, so a column Qty gives the index
                // TheTable_Qty_idx. Without IF NOT EXISTS, a second call for the same column
                // throws.
                command.CommandText = string.Format("CREATE INDEX TheTable_{0}_idx ON TheTable ([{1}])", column, column);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Maps the specified Data Type string to the correct constant
        /// that SQLite recognizes.
        /// </summary>
        /// <param name="dataTypeString">What we got from the DataType string.</param>
        /// <returns>SQLite constant that represents the mapped type.</returns>
        public static SqliteColumnType ParseColumnType(string dataTypeString)
        {
            // TEXT is the fallback for any other string, including null. The comparisons are
            // ordinal and case-sensitive, so "integer" also maps to TEXT.
            SqliteColumnType theResult = SqliteColumnType.TEXT;
            if (dataTypeString == "Integer")
            {
                theResult = SqliteColumnType.INTEGER;
            }
            else if (dataTypeString == "Real")
            {
                theResult = SqliteColumnType.REAL;
            }
            else if (dataTypeString == "Boolean")
            {
                theResult = SqliteColumnType.BOOLEAN;
            }
            else if (dataTypeString == "DateTime")
            {
                theResult = SqliteColumnType.DATETIME;
            }
            return theResult;
        }

        /// <summary>
        /// Captures the names of columns and their data types as strings.
        /// </summary>
        public readonly struct FieldDescriptor : IEquatable<FieldDescriptor>
        {
            private readonly string name;
            private readonly string fieldType;
            /// <summary>
            /// Creates an instance of the FieldDescriptor structure with the given name, type.
            /// </summary>
            public FieldDescriptor(string name, string fieldType)
            {
                this.name = name;
                this.fieldType = fieldType;
            }

            /// <summary>
            /// The unique identifier within an element for this field.
            /// </summary>
            public string Name
            {
                get { return name; }
                // An init accessor may assign the readonly field, so object initializers and
                // with-expressions can set Name after the constructor runs.
                init { name = value; }
            }

            /// <summary>
            /// The data type name of the field.
            /// </summary>
            public string FieldType
            {
                get { return fieldType; }
                init { fieldType = value; }
            }

            /// <summary>
            /// Overrides string method for debuggability.
            /// </summary>
            /// <returns>Returns a string that represents the value of the structure.</returns>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("FieldInfo");
                sb.Append(" { ");
                // PrintMembers always returns true, so a space always precedes the closing brace,
                // giving for example "FieldInfo { Name = Id, FieldType = INTEGER }".
                if (PrintMembers(sb)) sb.Append(' ');
                sb.Append('}');
                return sb.ToString();
            }

            /// <summary>
            /// Appends the members of the structure to the passed StringBuilder object.
            /// </summary>
            /// <returns>Always true.</returns>
            private bool PrintMembers(StringBuilder sb)
            {
                sb.Append("Name = ");
                sb.Append(Name);
                sb.Append(", FieldType = ");
                sb.Append(FieldType);
                return true;
            }

            public static bool operator !=(FieldDescriptor left, FieldDescriptor right)
            {
                return !(left == right);
            }
            public static bool operator ==(FieldDescriptor left, FieldDescriptor right)
            {
                return left.Equals(right);
            }
            /// <summary>Returns the hash code for this instance.</summary>
            /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
            public override int GetHashCode()
            {
                unchecked {
                    // The default string comparer hashes a null name to 0. Inside unchecked, the
                    // product wraps instead of throwing. With hashes 1 and 2 the result is
                    // -1521134295 + 2 = -1521134293.
                    int numPtr = System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(name);
                    return (numPtr * -1521134295) + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(fieldType);
                }
            }
            /// <summary>Indicates whether this instance and a specified object are equal.</summary>
            /// <returns>true if <paramref name="obj" /> and this instance are the same type and represent the same value; otherwise, false.</returns>
            /// <param name="obj">
            ///   <see cref="T:System.Object" /> to compare with the current structure.</param>
            public override bool Equals(object obj)
            {
                // A null or a boxed value of another type returns false.
                return obj is FieldDescriptor && Equals((FieldDescriptor)obj);
            }
            /// <summary>Indicates whether the value of this instance is equal to the value of the specified <see cref="FieldDescriptor" /> structure.</summary>
            /// <returns>true if this instance and <paramref name="other" /> have equal field values; otherwise, false.</returns>
            /// <param name="other">The <see cref="FieldDescriptor" /> structure to compare with the current structure.</param>
            public bool Equals(FieldDescriptor other)
            {
                // Both fields are compared ordinally and case-sensitively, and two null names
                // count as equal.
                return System.Collections.Generic.EqualityComparer<string>.Default.Equals(name, other.name) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(fieldType, other.fieldType);
            }

            /// <summary>
            /// Deconstruct the name/type object.
            /// </summary>
            /// <param name="name">Captured name of the column.</param>
            /// <param name="type">Captured data type name.</param>
            public void Deconstruct(out string name, out string type)
            {
                name = Name;
                type = FieldType;
            }
        }

        /// <summary>
        /// Captures the names of columns and their data types as strings.
        /// </summary>
        public readonly struct InsertColumnSchema : IEquatable<InsertColumnSchema>
        {
            private readonly string name;
            private readonly string dataType;
            /// <summary>
            /// Creates an instance of the InsertColumnSchema structure with the given name and dataType.
            /// </summary>
            public InsertColumnSchema(string name, string dataType)
            {
                this.name = name;
                this.dataType = dataType;
            }

            /// <summary>
            /// The unique identifier within an element for this field.
            /// </summary>
            public string Name
            {
                get { return name; }
                init { name = value; }
            }

            /// <summary>
            /// The data type name of the field.
            /// </summary>
            public string DataType
            {
                get { return dataType; }
                init { dataType = value; }
            }

            /// <summary>
            /// Overrides string method for debuggability.
            /// </summary>
            /// <returns>Returns a string that represents the value of the structure.</returns>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("InsertColumnSchema");
                sb.Append(" { ");
                // This gives for example "InsertColumnSchema { Name = Qty, DataType = Integer }".
                if (PrintMembers(sb)) sb.Append(' ');
                sb.Append('}');
                return sb.ToString();
            }

            /// <summary>
            /// Appends the members of the structure to the passed StringBuilder object.
            /// </summary>
            /// <returns>Always true.</returns>
            private bool PrintMembers(StringBuilder sb)
            {
                sb.Append("Name = ");
                sb.Append(Name);
                sb.Append(", DataType = ");
                sb.Append(DataType);
                return true;
            }

            public static bool operator !=(InsertColumnSchema left, InsertColumnSchema right)
            {
                return !(left == right);
            }
            public static bool operator ==(InsertColumnSchema left, InsertColumnSchema right)
            {
                return left.Equals(right);
            }
            /// <summary>Returns the hash code for this instance.</summary>
            /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
            public override int GetHashCode()
            {
                unchecked {
                    // The hash is combined in the same way as for FieldDescriptor, so equal name
                    // and data type pairs hash alike.
                    int numPtr = System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(name);
                    return (numPtr * -1521134295) + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(dataType);
                }
            }
            /// <summary>Indicates whether this instance and a specified object are equal.</summary>
            /// <returns>true if <paramref name="obj" /> and this instance are the same type and represent the same value; otherwise, false.</returns>
            /// <param name="obj">
            ///   <see cref="T:System.Object" /> to compare with the current structure.</param>
            public override bool Equals(object obj)
            {
                return obj is InsertColumnSchema && Equals((InsertColumnSchema)obj);
            }
            /// <summary>Indicates whether the value of this instance is equal to the value of the specified <see cref="InsertColumnSchema" /> structure.</summary>
            /// <returns>true if this instance and <paramref name="other" /> have equal field values; otherwise, false.</returns>
            /// <param name="other">The <see cref="InsertColumnSchema" /> structure to compare with the current structure.</param>
            public bool Equals(InsertColumnSchema other)
            {
                // DataType is compared as the raw string, so "Integer" and "integer" are unequal
                // even though ParseColumnType maps the second to TEXT.
                return System.Collections.Generic.EqualityComparer<string>.Default.Equals(name, other.name) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(dataType, other.dataType);
            }

            /// <summary>
            /// Deconstruct the name/type object.
            /// </summary>
            /// <param name="name">Captured name of the column.</param>
            /// <param name="type">Captured data type name.</param>
            public void Deconstruct(out string name, out string type)
            {
                name = Name;
                type = DataType;
            }
        }
    }
}
