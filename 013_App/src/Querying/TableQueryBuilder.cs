using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using App.ResourceLocations;
using Commands;
using Microsoft.Data.Sqlite;
using BrideLin;
using BrideLin.Queries;

namespace Querying
{
    /// <summary>
    /// This class contains methods that build and run queries in a Sqlite database.
    /// </summary>
    [SuppressMessage("Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "Eh, prototype code so fine.")]
    internal readonly struct TableQueryBuilder
    {
        #region Members and Constructors
        private readonly SqliteConnection _conn;
        private readonly SqlIdentifier[] _tableNames;
        private readonly List<string> _selectedColumns;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="conn">The database connection to use.</param>
        /// <param name="tableNames">A collection of table names to use.</param>
        /// <param name="selectedColumns">A collection of column names that are missing from the tables and are selected as NULL.</param> 
        public TableQueryBuilder(SqliteConnection conn, SqlIdentifier[] tableNames, List<string> selectedColumns)
        {
            _conn = conn;
            _tableNames = tableNames;
            _selectedColumns = selectedColumns;
        }

        /// <summary>
        /// The database connection to use.
        /// </summary>
        public SqliteConnection Connection => _conn;

        /// <summary>
        /// The tables to query.  The first one is the base table.
        /// </summary>
        public SqlIdentifier[] TableNames => _tableNames;

        /// <summary>
        /// The columns that are missing from the tables and are selected as NULL.
        /// </summary>
        public List<string> MissingColumns => _selectedColumns;
        #endregion

        #region Methods
        /// <summary>
        /// This method composes a Sqlite command object that queries the database.
        /// </summary>
        /// <param name="topRows"> Limits the query results to the top n rows.</param>
        /// <param name="skipRows">Skip this number of rows from the beginning of the result.</param>
        /// <param name="filter">An Expression that will filter the set being queried.</param>
        /// <param name="columnSorts">An array of columns and respective sort order. Use the column name as entity's property.</param>
        /// <param name="duplicateKeys">A collection of keys and their respective cohort of values that have been identified as duplicates.  This allows
        /// filtering out of duplicate values.</param>
        /// <param name="errorColumns">List of column names that contain error flags.</param>
        /// <param name="innerJoinInfoList"> A dictionary containing the list of tables that should be referenced on the foreign key columns.
        /// The dictionary's key is the column containing the foreign key (and will be the joined column name), the 
        /// Tuple's Item1 is the table name to reference, and a Tuple's Item2 is the column name containing the primary 
        /// keys that should be specified by the query.</param>
        /// <param name="selectedColumns">The columns to be selected.</param>
        /// <returns>A Sqlite command object that can query the database.</returns>
        public SqliteCommand BuildSelectCommand(int? topRows = default, int? skipRows = default, ColumnFilterExpression filter = default, ColumnSort[] columnSorts = default,
            Dictionary<string, HashSet<string>> duplicateKeys = default, string[] errorColumns = default, Dictionary<string, Tuple<string, string>> innerJoinInfoList = default, string[] selectedColumns = default)
        {
            if (TableNames.Length == 0)
            {
                throw new ArgumentException("Must provide at least one table name", nameof(TableNames));
            }
            
            if (selectedColumns != null && selectedColumns.Any(x1 => SqlIdentifier.InvalidCharactersRegex.IsMatch(x1)))
            {
                //This isn't bulletproof, but it gives fast feedback for the obvious things.
                throw new ArgumentException("Column name can only contain letters, numbers and underscores.", nameof(selectedColumns));
            }

            SqliteCommand cmd = this.Connection.CreateCommand();
            // The WITH clause for the foreign-key lookups has to come first. It is prepended to
            // the command text, which is still empty at this point, and the SELECT is appended
            // after it. The returned string starts with "," and holds the __Missing_FK__ flag
            // columns for the select list, or is empty when there are no joins.
            string fromList = this.BuildBaseTable(cmd, innerJoinInfoList, true);
            // With no explicit columns every column is selected. Each requested name is sanitized
            // and bracketed, so "Qty" becomes "[Qty]".
            string columnsList = selectedColumns != null && selectedColumns.Length > 0 ? string.Join(", ", selectedColumns.Select(x2 => "[" + new SqlIdentifier(x2).TableNameSanitized + "]")) : "*";
            if (MissingColumns.Count == 0)
            {
                cmd.CommandText += $"SELECT {columnsList}{fromList} FROM main.{this.TableNames[0]} ";
            }
            else
            {
                // Columns the tables lack are still exposed as NULL under their own names, so a
                // filter or sort on them does not fail for an unknown column.
                cmd.CommandText += $"SELECT {columnsList}, {string.Join(", ", MissingColumns.Select(x => $"NULL AS [{new SqlIdentifier(x)}]"))}{fromList} FROM main.{this.TableNames[0]} ";
            }

            // Returns whether a WHERE was written, so the error filters that follow know to start
            // with AND instead of WHERE.
            bool hasWhere = BuildBaseTableListQuery(cmd, this.TableNames, filter);

            if (errorColumns != null && errorColumns.Any())
            {
                // An empty command text after this call means none of the requested error columns
                // matched a duplicate set or a join. The caller gets null rather than a query.
                this.QueryableGeneratedQuery(cmd, hasWhere, duplicateKeys, errorColumns, innerJoinInfoList, true);
                if (string.IsNullOrEmpty(cmd.CommandText))
                {
                    return null;
                }
            }

            string delimiter = ", ";
            // Sorts with a blank name or an unrecognised order come back null and are dropped
            // here. If nothing remains, the row-number ordering below is used instead.
            string sortOrder = string.Join(delimiter, columnSorts?.Select(x => OrderByClause(x)).Where(x => !string.IsNullOrWhiteSpace(x)) ?? Enumerable.Empty<string>());
            if (!string.IsNullOrWhiteSpace(sortOrder))
            {
                cmd.CommandText = $"{cmd.CommandText}ORDER BY {sortOrder} ";
            }
            else
            {
                // Without an explicit sort, rows are ordered by dorvetec_row_number so that LIMIT and
                // OFFSET pages stay consistent between calls.
                cmd.CommandText += $"ORDER BY main.{this.TableNames[0]}.dorvetec_row_number ";
            }

            if (topRows.HasValue || skipRows.HasValue)
            {
                // LIMIT is written before OFFSET, which is the order SQLite's grammar requires.
                cmd.CommandText += $"LIMIT {topRows ?? -1} ";
            }

            if (skipRows.HasValue)
            {
                cmd.CommandText += $"OFFSET {skipRows} ";
            }

            cmd.CommandText = cmd.CommandText.Trim();

            return cmd;
        }

        /// <summary>
        /// This method queries the database and returns the total count of the queried dataset.
        /// </summary>
        /// <param name="filter">An Expression that will filter the set being queried.</param>
        /// <param name="duplicateKeys">A collection of keys and their respective cohort of values that have been identified as duplicates.  This allows
        /// filtering out of duplicate values.</param>
        /// <param name="errorColumns">List of column names that contain error flags.</param>
        /// <param name="innerJoinInfoList"> A dictionary containing the list of tables that should be referenced on the foreign key columns.
        /// The dictionary's key is the column containing the foreign key (and will be the joined column name), the 
        /// Tuple's Item1 is the table name to reference, and a Tuple's Item2 is the column name containing the primary 
        /// keys that should be specified by the query.</param>
        /// <returns>The total count of the queried dataset.</returns>
        public int? CountRows(ColumnFilterExpression filter = default, Dictionary<string, HashSet<string>> duplicateKeys = default, string[] errorColumns = default, Dictionary<string, Tuple<string, string>> innerJoinInfoList = default)
        {
            if (TableNames.Length == 0)
            {
                throw new ArgumentException("Must provide at least one table name", nameof(TableNames));
            }

            using SqliteCommand cmd = this.Connection.CreateCommand();
            // Without a filter, this COUNT(*) is the whole query, apart from the lookup WITH
            // clause added later.
            cmd.CommandText = $"SELECT COUNT(*) FROM main.{this.TableNames[0]} ";

            if (filter?.SubExpressions != null)
            {
                if (MissingColumns.Count > 0)
                {
                    // When columns are missing, the filter may reference the NULL placeholders, so
                    // the rows are selected with them and counted by the wrapper at the end of
                    // this branch.
                    cmd.CommandText = $"SELECT *, {string.Join(", ", MissingColumns.Select(x => $"NULL AS [{new SqlIdentifier(x)}]"))} FROM main.{this.TableNames[0]} ";
                }

                bool hasWhere = BuildBaseTableListQuery(cmd, this.TableNames, filter);

                if (errorColumns != null && errorColumns.Any())
                {
                    // false makes the error filters test the lookup tables directly, because the
                    // __Missing_FK__ flag columns are never selected in a count.
                    this.QueryableGeneratedQuery(cmd, hasWhere, duplicateKeys, errorColumns, innerJoinInfoList, false);
                    if (string.IsNullOrEmpty(cmd.CommandText))
                    {
                        // No requested error column applies, so the count is reported as zero.
                        return 0;
                    }
                }

                if (MissingColumns.Count > 0)
                {
                    // Wraps the filtered selection so COUNT(*) runs over it, for example SELECT
                    // COUNT(*) FROM (SELECT *, NULL AS [X] FROM main.T WHERE ...).
                    cmd.CommandText = "SELECT COUNT(*) FROM (" + cmd.CommandText + ") ";
                }
            }
            else if (errorColumns != null && errorColumns.Any())
            {
                bool hasWhere = BuildBaseTableListQuery(cmd, this.TableNames);
                this.QueryableGeneratedQuery(cmd, hasWhere, duplicateKeys, errorColumns, innerJoinInfoList, false);
                if (string.IsNullOrEmpty(cmd.CommandText))
                {
                    return 0;
                }
            }

            // This runs last so the WITH clause ends up outermost, ahead of any COUNT wrapper. The
            // lookup tables it defines are what the NOT IN subqueries read. The returned flag
            // columns are not used here.
            this.BuildBaseTable(cmd, innerJoinInfoList, false);

            object result = cmd.ExecuteScalar();
            // Microsoft.Data.Sqlite returns integer results as long. The long is narrowed to int,
            // and any other result type gives null.
            int? value = result switch
            {
                int a => a,
                long l => (int)l,
                _ => null
            };
            return value;
        }

        /// <summary>
        /// This method prepends a lookup table of the referenced keys for each foreign key column to the command text.
        /// </summary>
        /// <param name="cmd">The command to prepend the lookup tables to.</param>
        /// <param name="innerJoinInfoList">The list of tables/columns to consider.</param>
        /// <param name="append">Determines if columns flagging missing foreign keys should be produced.</param>
        /// <returns>A string to append to a command's selected columns.</returns>
        private string BuildBaseTable(SqliteCommand cmd, Dictionary<string, Tuple<string, string>> innerJoinInfoList = default,
            bool? append = false)
        {
            // Stays empty when there are no joins, so nothing is added to the select list.
            string appendString = "";

            if (innerJoinInfoList != null && innerJoinInfoList.Any())
            {
                string jsonTable = "WITH ";
                appendString = ",";

                foreach (KeyValuePair<string, Tuple<string, string>> joinInfo in innerJoinInfoList)
                {
                    // For each foreign-key column this defines one lookup table of the keys it may
                    // reference. For key "PartId" with Item1 "Parts" and Item2 "Id" this gives
                    // __PartId_lookup__ AS (SELECT Parts.TheTable.Id AS __KeyValue__ FROM
                    // Parts.TheTable).
                    jsonTable += $"__{(SqlIdentifier)joinInfo.Key}_lookup__ AS (SELECT {(SqlIdentifier)joinInfo.Value.Item1}.TheTable.{(SqlIdentifier)joinInfo.Value.Item2} AS __KeyValue__ FROM {(SqlIdentifier)joinInfo.Value.Item1}.TheTable),";
                    if (append.GetValueOrDefault())
                    {
                        // The flag holds the referenced table name when a non-null key is absent
                        // from the lookup, and '' otherwise. A NULL key is never flagged. The
                        // filter in QueryableGeneratedQuery tests this column with <> ''.
                        appendString += $"CASE WHEN {(SqlIdentifier)joinInfo.Key} IS NOT NULL AND {(SqlIdentifier)joinInfo.Key} NOT IN (SELECT __KeyValue__ FROM __{(SqlIdentifier)joinInfo.Key}_lookup__) THEN '{(SqlIdentifier)joinInfo.Value.Item1}' ELSE '' END AS __Missing_FK__{(SqlIdentifier)joinInfo.Key},";
                    }
                }

                // Strips the trailing comma the loop leaves after the last lookup definition.
                jsonTable = jsonTable.TrimEnd(',') + " ";
                appendString = appendString.TrimEnd(',') + " ";

                cmd.CommandText = jsonTable + cmd.CommandText;
            }

            return appendString;
        }

        /// <summary>
        /// This method creates a query on the data.  It can be combined with other query methods to build up a complex query.
        /// </summary>
        /// <param name="cmd">Command to use for the query</param>
        /// <param name="append">Whether or not to use an 'and' clause or assume the 'where' was already added to the string.</param>
        /// <param name="duplicateKeys">A collection of keys and their respective cohort of values that have been identified as duplicates.  This allows
        /// filtering out of duplicate values.</param>
        /// <param name="errorColumns">List of column names that contain error flags.</param>
        /// <param name="innerJoinInfoList"> A dictionary containing the list of tables that should be referenced on the foreign key columns.
        /// The dictionary's key is the column containing the foreign key (and will be the joined column name), the 
        /// Tuple's Item1 is the table name to reference, and a Tuple's Item2 is the column name containing the primary 
        /// keys that should be specified by the query.</param>
        /// <param name="useMissingFkColumns">Whether to filter on the selected missing foreign key columns instead of the lookup tables.</param>
        private void QueryableGeneratedQuery(SqliteCommand cmd, bool append, Dictionary<string, HashSet<string>> duplicateKeys = default,
            string[] errorColumns = default, 
            Dictionary<string, Tuple<string, string>> innerJoinInfoList = default, bool? useMissingFkColumns = false)
        {
            bool usefulErrorQuery = false;

            if ((duplicateKeys != null && duplicateKeys.Any()) || (innerJoinInfoList != null && innerJoinInfoList.Any()))
            {
                // Starts as true when a WHERE already exists, so every added condition then joins
                // with AND.
                bool foundErrorColumns = append;
                if (innerJoinInfoList != null && innerJoinInfoList.Any())
                {
                    // Only joins whose key is also listed in errorColumns are used as filters.
                    // Other joins still contribute lookup tables but no condition.
                    KeyValuePair<string, Tuple<string, string>>[] requestedInnerJoins = innerJoinInfoList?.Where(y => errorColumns != null && errorColumns.Contains(y.Key)).ToArray();
                    if (requestedInnerJoins != null && requestedInnerJoins.Any())
                    {
                        usefulErrorQuery = true;
                        foreach (KeyValuePair<string, Tuple<string, string>> requestedInnerJoin in requestedInnerJoins)
                        {
                            if (useMissingFkColumns.GetValueOrDefault())
                            {
                                // This form relies on the __Missing_FK__ column having been
                                // selected in the same query.
                                cmd.CommandText += (foundErrorColumns ? "AND" : "WHERE") + " __Missing_FK__" + (SqlIdentifier)requestedInnerJoin.Key + " <> '' ";
                            }
                            else
                            {
                                cmd.CommandText += $"{(foundErrorColumns ? "AND" : "WHERE")} ({(SqlIdentifier)requestedInnerJoin.Key} IS NOT NULL AND {(SqlIdentifier)requestedInnerJoin.Key} NOT IN (SELECT __KeyValue__ FROM __{(SqlIdentifier)requestedInnerJoin.Key}_lookup__)) ";
                            }

                            foundErrorColumns = true;
                        }
                    }
                }

                if (duplicateKeys != null && duplicateKeys.Any())
                {
                    KeyValuePair<string, HashSet<string>>[] requestedDuplicates = duplicateKeys.Where(x => errorColumns?.Contains(x.Key) == true).ToArray();

                    if (requestedDuplicates.Any())
                    {
                        usefulErrorQuery = true;
                        for (int i = 0; i < requestedDuplicates.Count(); ++i)
                        {
                            List<string> parameterList = [];
                            foreach (string keyVal in requestedDuplicates[i].Value)
                            {
                                SqliteParameter param = cmd.CreateParameter();
                                // Numbering follows the command's current parameter count, so
                                // these names never collide with filter parameters. After two
                                // filter parameters the first one here is $DupFKParam3.
                                string paramName = $"$DupFKParam{cmd.Parameters.Count + 1}";
                                param.ParameterName = paramName;
                                param.Value = keyVal;
                                parameterList.Add(paramName);
                                cmd.Parameters.Add(param);
                            }

                            string groupColumn = innerJoinInfoList != null && innerJoinInfoList.Any()
                                ? requestedDuplicates[i].Key ?? ""
                                : requestedDuplicates[i].Key;

                            // Keeps only rows whose key value is one of the reported duplicates
                            // for that column. Each requested column adds its own AND condition.
                            cmd.CommandText += $"{(foundErrorColumns ? "AND" : "WHERE")} {(SqlIdentifier)groupColumn} IN ({string.Join(",", parameterList)}) ";
                            foundErrorColumns = true;
                        }
                    }
                }
            }
            else
            {
                // Nothing can be filtered, so the text is cleared. Callers read empty text as "no
                // rows".
                cmd.CommandText = "";
            }

            // Also clears the text when sets were supplied but none of their keys appear in
            // errorColumns.
            cmd.CommandText = usefulErrorQuery ? cmd.CommandText : "";
        }

        /// <summary>
        /// Builds a query that will be the base table lists, along with the query's where clause part.
        /// </summary>
        /// <param name="cmd">The command to add to</param>
        /// <param name="tableNames">The table names to query</param>
        /// <param name="filter">The query's where clause part to append.</param>
        /// <returns>Whether a where clause was added.</returns>
        private static bool BuildBaseTableListQuery(SqliteCommand cmd, SqlIdentifier[] tableNames, ColumnFilterExpression filter = default)
        {
            // Index 0 is the base table. Every other table is attached by row number, so each
            // result row combines the same row across all tables.
            for (int z = 1; z < tableNames.Length; ++z)
            {
                SqlIdentifier tableName = tableNames[z];
                // A LEFT JOIN keeps base rows that have no matching row in a secondary table, with
                // that table's columns as NULL.
                cmd.CommandText += $"LEFT JOIN {tableName} ON {tableName}.dorvetec_row_number = main.{tableNames[0]}.dorvetec_row_number ";
            }
            
            if(filter != null)
            {
                string filterCommand = BuildFilterClause(filter, cmd);
                if (!string.IsNullOrEmpty(filterCommand))
                {
                    cmd.CommandText = cmd.CommandText + "WHERE " + filterCommand + " ";
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Maps a column kind to the stored column that is sorted or filtered. An unrecognised or
        /// null kind uses the name unchanged.
        /// </summary>
        private static string GetCompleteColumnName(string columnName, TableColumnKindType? columnType)
        {
            return columnType switch
            {
                TableColumnKindType.PlanStatus => GridTable.StatusColumnName((SqlIdentifier)columnName),
                TableColumnKindType.PlanValue => GridTable.ValueColumnName((SqlIdentifier)columnName),
                TableColumnKindType.PlanLowerBound => GridTable.LowerBoundColumnName((SqlIdentifier)columnName),
                TableColumnKindType.PlanUpperBound => GridTable.UpperBoundColumnName((SqlIdentifier)columnName),
                TableColumnKindType.RiskAverage => global::Commands.SqliteGridTable.ExpectedValueColumn((SqlIdentifier)columnName),
                TableColumnKindType.RiskProbability => global::Commands.SqliteGridTable.WithinBoundsProbabilityColumn((SqlIdentifier)columnName),
                _ => columnName
            };
        }

        /// <summary>
        /// This method builds the order by part for a column sort.
        /// </summary>
        /// <param name="sort">The column sort to use.</param>
        /// <returns>The order by part, or null if the sort can't be used.</returns>
        private static string OrderByClause(ColumnSort sort)
        {
            // A blank name yields null, which the caller drops from the ORDER BY list.
            if (string.IsNullOrWhiteSpace(sort.ColumnName))
            {
                return null;
            }

            SqlIdentifier columnName = new(GetCompleteColumnName(sort.ColumnName, sort.ColumnType));

            return sort.SortOrder switch
            {
                ColumnSortOrder.Ascending => $"[{columnName}] ASC",
                ColumnSortOrder.Descending => $"[{columnName}] DESC",
                _ => null
            };
        }

        /// <summary>
        /// This method takes a filter expression and builds the actual string of the filter.
        /// </summary>
        /// <param name="expression">The filter expression to use</param>
        /// <param name="cmd">The command to use for the filter.</param>
        /// <returns>The string representing the filter, along with parameters into the command.</returns>
        internal static string BuildFilterClause(ColumnFilterExpression expression, SqliteCommand cmd)
        {
            // Null sub-expressions produce no clause, so the caller adds no WHERE.
            if (expression.SubExpressions == null)
            {
                return null;
            }

            List<string> saveMyResultStrings = expression.SubExpressions.Select(subExpr =>
            {
                // Nested expressions are built recursively. Entries with neither an expression nor
                // a comparison, and comparisons that yield nothing, are discarded.
                return subExpr.Expression != null ? BuildFilterClause(subExpr.Expression, cmd) : subExpr.Comparison != null ? BuildFilterCommandBasedOnColumnFilterComparison(subExpr.Comparison, cmd) : null;
            }).Where(x1 => !string.IsNullOrWhiteSpace(x1)).ToList();

            if (saveMyResultStrings.Count == 0)
            {
                return null;
            }

            // An unrecognised combinator falls back to AND.
            string combinator = expression.Combinator switch
            {
                ColumnValueFilterCombinator.And => " AND ",
                ColumnValueFilterCombinator.Or => " OR ",
                _ => " AND "
            };

            // Each part is parenthesised so nesting keeps its precedence, for example (a) OR ((b)
            // AND (c)).
            return string.Join(combinator, saveMyResultStrings.Select(x => "(" + x + ")"));
        }

        /// <summary>
        /// This method takes a column filter comparison expression and builds the actual string of the filter for it.
        /// Note, the comparison will just sort of lose its comparison if it doesn't evaluate in a way that makes
        /// sense for the column's specified type.
        /// </summary>
        /// <param name="comparison">The comparison to use.</param>
        /// <param name="cmd">The command to use for the parameter.</param>
        /// <returns>A string containing the expression, with parameters.</returns>
        private static string BuildFilterCommandBasedOnColumnFilterComparison(ColumnFilterComparison comparison, SqliteCommand cmd)
        {
            if (string.IsNullOrWhiteSpace(comparison.ColumnName))
            {
                return null;
            }
            // A null value drops the comparison entirely rather than producing a comparison
            // against NULL.
            if (comparison.Value == null)
            {
                return null;
            }

            SqlIdentifier columnName = new(GetCompleteColumnName(comparison.ColumnName, comparison.ColumnType));

            var op = comparison.Comparison switch
            {
                ColumnValueComparison.Equal => "==",
                ColumnValueComparison.NotEqual => "!=",
                ColumnValueComparison.LessThan => "<",
                ColumnValueComparison.LessThanOrEqual => "<=",
                ColumnValueComparison.GreaterThan => ">",
                ColumnValueComparison.GreaterThanOrEqual => ">=",
                ColumnValueComparison.Contains or ColumnValueComparison.StartsWith or ColumnValueComparison.EndsWith => "LIKE",
                ColumnValueComparison.DoesNotContain => "NOT LIKE",
                _ => null,
            };

            // An unrecognised comparison kind is skipped.
            if (op == null)
            {
                return null;
            }

            SqliteParameter param = cmd.CreateParameter();
            // Named from the current parameter count so the name is unique within the command.
            string parameterName = $"$FilterParam{cmd.Parameters.Count + 1}";
            param.ParameterName = parameterName;

            if (comparison.Comparison is ColumnValueComparison.Contains
                or ColumnValueComparison.DoesNotContain or ColumnValueComparison.StartsWith
                or ColumnValueComparison.EndsWith)
            {
                string specifier = string.Empty;
                object queryVal = comparison.Value;
                string queryText = queryVal.ToString();

                //Sqlite 'like' queries require escaping the wildcards, if they're part of the actual query.
                if (queryText != null && (queryText.Contains('%') || queryText.Contains('_')))
                {
                    // For example, "5%" becomes "5\%" with ESCAPE '\', so the percent sign matches
                    // literally. A contains search then binds "%5\%%".
                    queryText = queryText.Replace("%", "\\%");
                    queryText = queryText.Replace("_", "\\_");
                    queryVal = queryText;
                    specifier = @" ESCAPE '\'";
                }

                // Starts-with appends the wildcard, ends-with prepends it, and contains or
                // doesn't-contain wraps the value in both.
                param.Value = comparison.Comparison == ColumnValueComparison.StartsWith ? $"{queryVal}%" : comparison.Comparison == ColumnValueComparison.EndsWith ? $"%{queryVal}" : $"%{queryVal}%";
                cmd.Parameters.Add(param);

                return $"[{columnName}] {op} {parameterName}{specifier}";
            }
            else
            {
                param.Value = comparison.Value;
                cmd.Parameters.Add(param);

                return $"[{columnName}] {op} {parameterName}";
            }
        }
        #endregion
    }
}
