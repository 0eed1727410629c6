/*
 * Composes SQLite text for paged, filtered and sorted reads, and for row counts, over data tables
 * joined on dorvetec_row_number. Both public methods build the SQL in a fixed order: an optional
 * WITH prefix of lookup tables for foreign-key checks, the SELECT list, LEFT JOINs plus the user
 * filter as WHERE, error-column conditions, then ORDER BY, LIMIT and OFFSET. Filter values and
 * duplicate keys travel as numbered command parameters, while table and column names are written
 * into the text. When error columns are requested but none can be expressed, the command text is
 * emptied, and callers read that as no result: a null command or a count of zero.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using App.OwnerGantt;
using Microsoft.Data.Sqlite;
using BrideLin;
using BrideLin.Queries;

namespace GridStorage
{
    /// <summary>
    /// Builds SELECT and COUNT commands over one or more data tables that share dorvetec_row_number,
    /// with the first table as the driving table that every other table is left-joined to.
    /// </summary>
    internal readonly struct DataTableQuery
    {
        private readonly SqliteConnection connection;
        /// <summary>
        /// Names are written straight into the SQL through their string form, the first after
        /// main., the rest unqualified in the joins.
        /// </summary>
        private readonly CodeIdentifier[] tableNames;
        /// <summary>
        /// Each name becomes an extra column that is always NULL, added after the selected columns
        /// in the select query and in the filtered count query.
        /// </summary>
        private readonly List<string> quotedColumnNames;

        public DataTableQuery(SqliteConnection connection, CodeIdentifier[] tableNames, List<string> quotedColumnNames)
        {
            this.connection = connection;
            this.tableNames = tableNames;
            this.quotedColumnNames = quotedColumnNames;
        }

        public SqliteConnection Connection => this.connection;

        public CodeIdentifier[] TableNames => this.tableNames;

        public List<string> QuotedColumnNames => this.quotedColumnNames;

        /// <summary>
        /// Returns a new command that the caller owns, or null when error columns are given but
        /// none of them has a matching duplicate-key or foreign-key entry.
        /// </summary>
        public SqliteCommand CreateSelectCommand(int? take = null, int? skip = null, ColumnFilterExpression filter = null, ColumnSort[] columnSorts = null, Dictionary<string, HashSet<string>> duplicateKeys = null, string[] errorColumns = null, Dictionary<string, Tuple<string, string>> innerJoinInfoList = null, string[] selectedColumns = null)
        {
            if (this.TableNames.Length == 0)
            {
                throw new ArgumentException("Must provide at least one table name", nameof(this.TableNames));
            }

            // if selectedColumns is not null, then the columns are coming from our tool UI and need to be safe as
            // they can be used not just in paramaterized queries
            if (selectedColumns != null && selectedColumns.Any(CodeIdentifier.InvalidCharPattern.IsMatch))
            {
                throw new ArgumentException("Column name can only contain letters, numbers and underscores.", nameof(selectedColumns));
            }

            var command = this.Connection.CreateCommand();
            // Called first, on empty command text, so any WITH prefix lands ahead of SELECT; the
            // returned text is either a single space, an empty string, or a leading comma followed
            // by the __Missing_FK__ columns, spliced in after the chosen columns.
            var additionalColumnsString = this.UpdateConnectionCommandWithInnerJoin(command, innerJoinInfoList: innerJoinInfoList, addBadFKColumns: true);

            // NOTE: The order of things here is important and must follow this order of operations to successfully build a query:

            // 1) SELECT Section
            string selectedColumnsString = selectedColumns != null && selectedColumns.Length > 0 ? string.Join(", ", selectedColumns.Select(x => $"[{new CodeIdentifier(x).Identifier}]")) : "*";
            // Example: selectedColumns [A, B] and placeholder x give SELECT [A], [B], NULL AS [x]
            // FROM main.T, followed by any __Missing_FK__ columns.
            if (this.QuotedColumnNames.Count == 0)
            {
                command.CommandText += $"SELECT {selectedColumnsString}{additionalColumnsString} FROM main.{this.TableNames[0]} ";
            }
            else
            {
                command.CommandText += $"SELECT {selectedColumnsString}, {string.Join(", ", this.QuotedColumnNames.Select(x => $"NULL AS [{new CodeIdentifier(x)}]"))}{additionalColumnsString} FROM main.{this.TableNames[0]} ";
            }

            // 2) JOINS Section
            BuildTableJoins(command, this.TableNames, filter);

            // 3) WHERE (filter & error columns) Section
            if (errorColumns != null && errorColumns.Any())
            {
                // true here means BuildTableJoins has already written a WHERE for the filter, so
                // the error conditions start with AND.
                UpdateConnectionCommandWithFilterOrErrorColumns(
                    command, filter != null, duplicateKeys, errorColumns, innerJoinInfoList, filterBadFK: true);
                // Emptied text means no error condition could be built; the whole query, including
                // any WITH prefix, is dropped.
                if (string.IsNullOrEmpty(command.CommandText))
                {
                    return null;
                }
            }

            // 4) ORDER BY Section - Must come before LIMIT and OFFSET
            var commaSeparatedOrderBy = string.Join(", ", columnSorts?.Select(AsOrderByString).Where(IsNotNullOrWhitespace) ?? Enumerable.Empty<string>());
            // Sorts with a blank column name or an unknown order are dropped; if none remain, the
            // driving table's row number gives a fixed order for paging.
            if (!string.IsNullOrWhiteSpace(commaSeparatedOrderBy))
            {
                command.CommandText += $"ORDER BY {commaSeparatedOrderBy} ";
            }
            else
            {
                command.CommandText += $"ORDER BY main.{this.TableNames[0]}.dorvetec_row_number ";
            }

            // 5) LIMIT Section
            if (take.HasValue)
            {
                command.CommandText += $"LIMIT {take} ";
            }

            // 6) OFFSET Section
            if (skip.HasValue)
            {
                // SQLite only accepts OFFSET after LIMIT, so a skip without a take uses
                // LIMIT -1, which means no limit.
                if (!take.HasValue)
                {
                    command.CommandText += "LIMIT -1 ";
                }

                command.CommandText += $"OFFSET {skip} ";
            }

            // Strips the trailing space each section leaves behind.
            command.CommandText = command.CommandText.Trim();
            return command;
        }

        /// <summary>
        /// Counts the rows the select command would return for the same filter and error columns,
        /// without sorting or paging; returns 0 when no error condition can be built and null when
        /// the scalar is neither int nor long.
        /// </summary>
        public int? GetDataRowCount(ColumnFilterExpression filter = null, Dictionary<string, HashSet<string>> duplicateKeys = null, string[] errorColumns = null, Dictionary<string, Tuple<string, string>> innerJoinInfoList = null)
        {
            if (this.TableNames.Length == 0)
            {
                throw new ArgumentException("Must provide at least one table name", nameof(this.TableNames));
            }

            using (var command = this.Connection.CreateCommand())
            {
                // This plain count is run as is, with no joins, when there is neither a filter
                // with sub-expressions nor error columns.
                command.CommandText = $"SELECT COUNT(*) FROM main.{this.TableNames[0]} ";

                if (filter?.SubExpressions != null)
                {
                    // With placeholder columns, the rows are first selected with the same NULL
                    // columns as the select command and then counted through a subquery wrapped
                    // around them below.
                    if (this.QuotedColumnNames.Count > 0)
                    {
                        command.CommandText = $"SELECT *, {string.Join(", ", this.QuotedColumnNames.Select(x => $"NULL AS [{new CodeIdentifier(x)}]"))} FROM main.{this.TableNames[0]} ";
                    }

                    BuildTableJoins(command, this.TableNames, filter);

                    if (errorColumns != null && errorColumns.Any())
                    {
                        // true because BuildTableJoins has just written a WHERE for the filter;
                        // filterBadFK stays false since the count query has no __Missing_FK__
                        // columns, so the inline lookup test is used.
                        UpdateConnectionCommandWithFilterOrErrorColumns(
                            command, true, duplicateKeys, errorColumns, innerJoinInfoList);
                        if (string.IsNullOrEmpty(command.CommandText))
                        {
                            return 0;
                        }
                    }

                    if (this.QuotedColumnNames.Count > 0)
                    {
                        command.CommandText = $"SELECT COUNT(*) FROM ({command.CommandText}) ";
                    }
                }
                else if (errorColumns != null && errorColumns.Any())
                {
                    // Without a filter BuildTableJoins writes only the joins, so the first error
                    // condition starts with WHERE.
                    BuildTableJoins(command, this.TableNames);
                    UpdateConnectionCommandWithFilterOrErrorColumns(
                        command, false, duplicateKeys, errorColumns, innerJoinInfoList);
                    if (string.IsNullOrEmpty(command.CommandText))
                    {
                        return 0;
                    }
                }

                // Prepended last, after the body is built, so the lookup CTEs exist for the NOT IN
                // tests; no flag columns are added and the returned text is ignored.
                this.UpdateConnectionCommandWithInnerJoin(command, innerJoinInfoList: innerJoinInfoList);
                // Microsoft.Data.Sqlite returns integers as long; the value is narrowed to int
                // without a range check, and any other result type yields null.
                switch (command.ExecuteScalar())
                {
                    case int value:
                        return value;
                    case long value:
                        return (int)value;
                    default:
                        return default;
                }
            }
        }

        /// <summary>
        /// Prepends one CTE per foreign-key entry and, when addBadFKColumns is true, builds
        /// matching flag columns. Example: key ParentId with (Parents, Id) yields
        /// __ParentId_lookup__ AS (SELECT Parents.TheTable.Id AS __KeyValue__ FROM
        /// Parents.TheTable) and a column __Missing_FK__ParentId holding 'Parents' when ParentId is
        /// not null and absent from the lookup, otherwise ''. With a null or empty list the text is
        /// untouched and an empty string is returned.
        /// </summary>
        private string UpdateConnectionCommandWithInnerJoin(SqliteCommand command, Dictionary<string, Tuple<string, string>> innerJoinInfoList = null, bool? addBadFKColumns = false)
        {
            string additionalColumns = string.Empty;
            if (innerJoinInfoList != null && innerJoinInfoList.Any())
            {
                string sharedTableExpressions = "WITH ";
                // Starts with a comma so the result can follow the select list directly; each
                // entry adds a trailing comma that is trimmed below.
                additionalColumns = ",";
                foreach (var innerJoinInfo in innerJoinInfoList)
                {
                    sharedTableExpressions += $"__{(CodeIdentifier)innerJoinInfo.Key}_lookup__ AS (SELECT {(CodeIdentifier)innerJoinInfo.Value.Item1}.TheTable.{(CodeIdentifier)innerJoinInfo.Value.Item2} AS __KeyValue__ FROM {(CodeIdentifier)innerJoinInfo.Value.Item1}.TheTable),";

                    if (addBadFKColumns.GetValueOrDefault())
                    {
                        additionalColumns += $"CASE WHEN {(CodeIdentifier)innerJoinInfo.Key} IS NOT NULL AND {(CodeIdentifier)innerJoinInfo.Key} NOT IN (SELECT __KeyValue__ FROM __{(CodeIdentifier)innerJoinInfo.Key}_lookup__) THEN '{(CodeIdentifier)innerJoinInfo.Value.Item1}' ELSE '' END AS __Missing_FK__{(CodeIdentifier)innerJoinInfo.Key},";
                    }
                }

                // The trailing space keeps the WITH prefix apart from the SELECT that follows;
                // when no flag columns were added, additionalColumns becomes a single space.
                sharedTableExpressions = sharedTableExpressions.TrimEnd(',') + " ";
                additionalColumns = additionalColumns.TrimEnd(',') + " ";
                command.CommandText = sharedTableExpressions + command.CommandText;
            }

            return additionalColumns;
        }

        /// <summary>
        /// Appends error conditions, each opened with WHERE or AND, for duplicate-key and
        /// foreign-key entries whose key is listed in errorColumns; isFilterEmpty is true when a
        /// WHERE is already present. If no condition is added, CommandText is set to empty, which
        /// callers read as no matching rows.
        /// </summary>
        private void UpdateConnectionCommandWithFilterOrErrorColumns(SqliteCommand command, bool isFilterEmpty, Dictionary<string, HashSet<string>> duplicateKeys = null, string[] errorColumns = null, Dictionary<string, Tuple<string, string>> innerJoinInfoList = null, bool? filterBadFK = false)
        {
            bool areErrorColumnsSpecified = false;
            if (duplicateKeys != null && duplicateKeys.Any() || innerJoinInfoList != null && innerJoinInfoList.Any())
            {
                var filterAlreadyAdded = isFilterEmpty;

                if (innerJoinInfoList != null && innerJoinInfoList.Any())
                {
                    // Foreign-key entries whose key is not among the error columns are ignored.
                    var innerJoinInfoToInclude = innerJoinInfoList?.Where(x => errorColumns?.Contains(x.Key) == true).ToArray();
                    if (innerJoinInfoToInclude != null && innerJoinInfoToInclude.Any())
                    {
                        areErrorColumnsSpecified = true;
                        foreach (var innerJoinInfo in innerJoinInfoToInclude)
                        {
                            // The select query can test its __Missing_FK__ flag column; the count
                            // query lacks it and repeats the lookup test inline.
                            if (filterBadFK.GetValueOrDefault())
                            {
                                command.CommandText += $"{(filterAlreadyAdded ? "AND" : "WHERE")} __Missing_FK__{innerJoinInfo.Key} <> '' ";
                            }
                            else
                            {
                                command.CommandText += $"{(filterAlreadyAdded ? "AND" : "WHERE")} ({innerJoinInfo.Key} IS NOT NULL AND {innerJoinInfo.Key} NOT IN (SELECT __KeyValue__ FROM __{innerJoinInfo.Key}_lookup__)) ";
                            }
                            // Every later condition joins with AND.
                            filterAlreadyAdded = true;
                        }
                    }
                }

                if (duplicateKeys != null && duplicateKeys.Any())
                {
                    var columnDuplicateKeys = duplicateKeys?.Where(x => errorColumns?.Contains(x.Key) == true).ToArray();
                    if (columnDuplicateKeys?.Any() == true)
                    {
                        areErrorColumnsSpecified = true;
                        for (var index = 0; index < columnDuplicateKeys.Length; index++)
                        {
                            var quotedParams = new List<string>();
                            foreach (var keyValue in columnDuplicateKeys[index].Value)
                            {
                                var parameter = command.CreateParameter();
                                // Numbered from the current parameter count so names never collide
                                // with ones added earlier on this command. Example: with two
                                // filter parameters already present, values {a, b} become
                                // $DupFKParam3 and $DupFKParam4, giving key IN
                                // ($DupFKParam3,$DupFKParam4).
                                var parameterKey = $"$DupFKParam{command.Parameters.Count + 1}";
                                parameter.ParameterName = parameterKey;
                                parameter.Value = keyValue;

                                quotedParams.Add(parameterKey);

                                command.Parameters.Add(parameter);
                            }

                            var columnOrExpression = innerJoinInfoList != null && innerJoinInfoList.Any() ? $"{columnDuplicateKeys[index].Key}" : columnDuplicateKeys[index].Key;
                            command.CommandText += $"{(filterAlreadyAdded ? "AND" : "WHERE")} {columnOrExpression} IN ({string.Join(",", quotedParams)}) ";
                            filterAlreadyAdded = true;
                        }
                    }
                }
            }
            else
            {
                // With neither duplicate keys nor foreign-key entries, no error condition is
                // possible.
                command.CommandText = "";
            }

            // Clears the text whenever no listed error column matched any entry, even if a filter
            // WHERE was written before.
            command.CommandText = areErrorColumnsSpecified ? command.CommandText : "";
        }

        /// <summary>
        /// Example: tables [A, B, C] give LEFT JOIN B ON B.dorvetec_row_number =
        /// main.A.dorvetec_row_number followed by the same for C; LEFT JOIN keeps every
        /// driving-table row even when another table has no row with that number. A non-null filter
        /// always produces exactly one WHERE.
        /// </summary>
        private static void BuildTableJoins(SqliteCommand command, CodeIdentifier[] tableNames, ColumnFilterExpression filter = null)
        {
            //Joins data tables using the first table
            for (int index = 1; index < tableNames.Length; index++)
            {
                CodeIdentifier t2 = tableNames[index];
                command.CommandText += $"LEFT JOIN {t2} ON {t2}.dorvetec_row_number = main.{tableNames[0]}.dorvetec_row_number ";
            }

            if (filter != null)
            {
                // Filter values are added to the command as parameters while the clause text is
                // built.
                string whereClause = CreateFilterClause(filter, command);
                // When every sub-condition is dropped, the clause is null and an always-true
                // condition keeps the WHERE valid for any conditions added after it.
                command.CommandText += $"WHERE {whereClause ?? "1"} ";
            }
        }

        /// <summary>
        /// Maps a target column kind to its stored column name through the GridTable2 and GridTable
        /// helpers; any other kind, or no kind, keeps the name as given.
        /// </summary>
        private static string CreateDatabaseTableColumnName(string columnName, TableColumnKindType? columnType)
        {
            return columnType switch
            {
                TableColumnKindType.TargetStatus => GridTable2.StatusColumnName((CodeIdentifier)columnName),
                TableColumnKindType.TargetValue => GridTable2.ValueColumnName((CodeIdentifier)columnName),
                TableColumnKindType.TargetLowerBound => GridTable2.LowerBoundColumnName((CodeIdentifier)columnName),
                TableColumnKindType.TargetUpperBound => GridTable2.UpperBoundColumnName((CodeIdentifier)columnName),
                TableColumnKindType.TargetExpectedValue => GridTable.ExpectedValueColumn((CodeIdentifier)columnName),
                TableColumnKindType.TargetWithinBoundsProbability => GridTable.WithinBoundsProbabilityColumn((CodeIdentifier)columnName),
                _ => columnName,
            };
        }

        /// <summary>
        /// Returns null for a blank name or an unrecognised sort order, and CreateSelectCommand
        /// drops those; names are bracket-quoted after passing through CodeIdentifier.
        /// </summary>
        private static string AsOrderByString(ColumnSort columnSort)
        {
            if (string.IsNullOrWhiteSpace(columnSort.ColumnName))
            {
                return null;
            }

            CodeIdentifier columnName = new CodeIdentifier(CreateDatabaseTableColumnName(columnSort.ColumnName, columnSort.ColumnType));
            switch (columnSort.SortOrder)
            {
                case ColumnSortOrder.Ascending:
                    return $"[{columnName}] ASC";
                case ColumnSortOrder.Descending:
                    return $"[{columnName}] DESC";
                default:
                    return null;
            }
        }

        private static bool IsNotNullOrWhitespace(string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// Builds one comparison as [column] op $FilterParamN and adds its value as a parameter;
        /// returns null, adding nothing, when the column is blank, the value is null or the
        /// comparison is unknown.
        /// </summary>
        private static string CreateFilterClause(ColumnFilterComparison filterComparison, SqliteCommand command)
        {
            if (string.IsNullOrWhiteSpace(filterComparison.ColumnName))
            {
                return null;
            }
            if (filterComparison.Value == null)
            {
                return null;
            }

            CodeIdentifier columnName = new CodeIdentifier(CreateDatabaseTableColumnName(filterComparison.ColumnName, filterComparison.ColumnType));
            string comparison;
            switch (filterComparison.Comparison)
            {
                case ColumnValueComparison.Equals:
                    comparison = "==";
                    break;
                case ColumnValueComparison.NotEquals:
                    comparison = "!=";
                    break;
                case ColumnValueComparison.LessThan:
                    comparison = "<";
                    break;
                case ColumnValueComparison.LessThanOrEqual:
                    comparison = "<=";
                    break;
                case ColumnValueComparison.GreaterThan:
                    comparison = ">";
                    break;
                case ColumnValueComparison.GreaterThanOrEqual:
                    comparison = ">=";
                    break;
                case ColumnValueComparison.Contains:
                case ColumnValueComparison.BeginsWith:
                case ColumnValueComparison.EndsWith:
                    // BeginsWith, EndsWith and Contains differ only in where the % wildcards are
                    // placed, which is decided below.
                    comparison = "LIKE";
                    break;
                case ColumnValueComparison.NotContains:
                    comparison = "NOT LIKE";
                    break;
                default:
                    return null;
            }

            SqliteParameter parameter = command.CreateParameter();
            // Numbered from the current parameter count, so each comparison in a nested filter
            // gets a distinct name.
            string parameterKey = $"$FilterParam{command.Parameters.Count + 1}";
            parameter.ParameterName = parameterKey;
            if (filterComparison.Comparison == ColumnValueComparison.Contains ||
                filterComparison.Comparison == ColumnValueComparison.BeginsWith ||
                filterComparison.Comparison == ColumnValueComparison.EndsWith ||
                filterComparison.Comparison == ColumnValueComparison.NotContains)
            {
                var escapeSyntax = string.Empty;
                object filterValue = filterComparison.Value;
                var filterValueString = filterValue.ToString();
                // Literal % and _ would act as LIKE wildcards, so they are backslash-escaped and
                // an ESCAPE clause is added. Example: Contains 5%_off becomes the pattern
                // %5\%\_off% with ESCAPE '\'.
                if (filterValueString != null && (filterValueString.Contains("%") || filterValueString.Contains("_")))
                {
                    filterValueString = filterValueString.Replace("%", "\\%");
                    filterValueString = filterValueString.Replace("_", "\\_");
                    filterValue = filterValueString;

                    escapeSyntax = $" ESCAPE '\\'";
                }

                // Example: BeginsWith ab gives ab%, EndsWith gives %ab, Contains and NotContains
                // give %ab%; the value is bound as text in every case.
                parameter.Value = filterComparison.Comparison == ColumnValueComparison.BeginsWith
                    ? $"{filterValue}%"
                    : filterComparison.Comparison == ColumnValueComparison.EndsWith
                        ? $"%{filterValue}"
                        : $"%{filterValue}%";

                command.Parameters.Add(parameter);
                return $"[{columnName}] {comparison} {parameterKey}{escapeSyntax}";
            }

            // Comparisons other than the LIKE forms bind the value unchanged.
            parameter.Value = filterComparison.Value;
            command.Parameters.Add(parameter);
            return $"[{columnName}] {comparison} {parameterKey}";
        }

        /// <summary>
        /// Recursively turns an expression tree into SQL: each sub-expression is either a nested
        /// expression or a comparison, blank results are dropped, and the rest are parenthesised
        /// and joined. Example: And over a = 1 and (b &lt; 2 Or c &gt; 3) gives ([a] ==
        /// $FilterParam1) AND (([b] &lt; $FilterParam2) OR ([c] &gt; $FilterParam3)). Returns null
        /// when there are no sub-expressions or all are dropped.
        /// </summary>
        internal static string CreateFilterClause(ColumnFilterExpression filterExpression, SqliteCommand command)
        {
            if (filterExpression.SubExpressions == null)
            {
                return null;
            }

            // ToList runs the lazy Select now, in order, so parameters are numbered in the order
            // their clauses appear.
            List<string> filterClauses = filterExpression.SubExpressions
                .Select(x =>
                {
                    if (x.Expression != null)
                    {
                        return CreateFilterClause(x.Expression, command);
                    }

                    if (x.Comparison != null)
                    {
                        return CreateFilterClause(x.Comparison, command);
                    }

                    return null;
                })
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ToList();
            if (filterClauses.Count == 0)
            {
                return null;
            }

            string combinator;
            switch (filterExpression.Combinator)
            {
                case ColumnValueFilterCombinator.And:
                    combinator = " AND ";
                    break;
                case ColumnValueFilterCombinator.Or:
                    combinator = " OR ";
                    break;
                // An unknown combinator falls back to AND.
                default:
                    combinator = " AND ";
                    break;
            }

            return string.Join(combinator, filterClauses.Select(x => $"({x})"));
        }
    }
}
