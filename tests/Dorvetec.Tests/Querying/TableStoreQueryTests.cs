extern alias DorvetecApp;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BrideLin;
using BrideLin.DTO;
using BrideLin.Queries;
using DorvetecApp::Commands;
using DorvetecApp::Querying;
using Microsoft.Data.Sqlite;
using SQLitePCL;
using Xunit;

namespace Dorvetec.Tests.Querying
{
    public class TableStoreQueryTests
    {
        private static readonly SqlIdentifier Table = (SqlIdentifier)"TheTable";

        private static SqliteConnection OpenTable(TableCursor.InsertColumn[] columns, params object[][] rows)
        {
            var connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            var cursor = connection.ForTable(Table);
            cursor.CreateTable();
            foreach (var column in columns)
            {
                cursor.AddColumn((SqlIdentifier)column.Name, TableCursor.ParseColumnType(column.DataType));
            }

            sqlite3_stmt insert = cursor.PrepareInsert(columns, out ColumnBinder rowNumber, out List<ColumnBinder> cells);
            try
            {
                for (int row = 0; row < rows.Length; row++)
                {
                    rowNumber.Bind(row + 1);
                    for (int cell = 0; cell < cells.Count; cell++)
                    {
                        cells[cell].Bind(rows[row][cell]);
                    }
                    Assert.Equal(raw.SQLITE_DONE, raw.sqlite3_step(insert));
                    raw.sqlite3_reset(insert);
                }
            }
            finally
            {
                raw.sqlite3_finalize(insert);
            }
            return connection;
        }

        private static List<object[]> ReadRows(SqliteCommand command)
        {
            var rows = new List<object[]>();
            using (command)
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    rows.Add(values);
                }
            }
            return rows;
        }

        [Fact]
        public void A_views_page_keeps_the_rows_its_literal_contains_filter_matches_in_its_sort_order()
        {
            var columns = new[] { new TableCursor.InsertColumn("Name", "Text"), new TableCursor.InsertColumn("Qty", "Integer") };
            using var connection = OpenTable(columns,
                new object[] { "a5%x", 10 }, new object[] { "b5x", 20 }, new object[] { "c5%y", 30 },
                new object[] { "d5%z", 40 }, new object[] { "e", 50 });
            var filter = new ColumnFilterExpression
            {
                Combinator = ColumnValueFilterCombinator.And,
                SubExpressions = new[]
                {
                    new ColumnFilterSubExpression { Comparison = new ColumnFilterComparison { ColumnName = "Name", Comparison = ColumnValueComparison.Contains, Value = "5%" } },
                },
            };
            var sort = new[] { new ColumnSort { ColumnName = "Qty", SortOrder = ColumnSortOrder.Descending } };

            var query = connection.ForTableGroup(new[] { Table }, new List<string>());
            var page = ReadRows(query.BuildSelectCommand(topRows: 2, skipRows: 1, filter: filter, columnSorts: sort, selectedColumns: new[] { "Name" }));

            // "5%" matches literally: b5x is left out, d5%z (the highest Qty) is skipped as the page's offset.
            Assert.Equal(new[] { "c5%y", "a5%x" }, page.ConvertAll(row => (string)row[0]).ToArray());
            Assert.Equal(3, query.CountRows(filter));
        }

        [Fact]
        public void A_page_with_a_skip_count_and_no_row_limit_reads_the_rows_after_the_skipped_ones()
        {
            var columns = new[] { new TableCursor.InsertColumn("Name", "Text") };
            using var connection = OpenTable(columns, new object[] { "a" }, new object[] { "b" }, new object[] { "c" });

            var page = ReadRows(connection.ForTableGroup(new[] { Table }, new List<string>()).BuildSelectCommand(skipRows: 1, selectedColumns: new[] { "Name" }));

            Assert.Equal(new[] { "b", "c" }, page.ConvertAll(row => (string)row[0]).ToArray());
        }

        [Fact]
        public void Counting_the_rows_duplicated_in_two_key_columns_without_a_filter_counts_the_rows_duplicated_in_both()
        {
            var columns = new[] { new TableCursor.InsertColumn("Name", "Text"), new TableCursor.InsertColumn("Code", "Text") };
            using var connection = OpenTable(columns,
                new object[] { "a", "p" }, new object[] { "a", "q" }, new object[] { "b", "p" }, new object[] { "c", "q" });
            var duplicates = new Dictionary<string, HashSet<string>> { ["Name"] = new HashSet<string> { "a" }, ["Code"] = new HashSet<string> { "p" } };

            var query = connection.ForTableGroup(new[] { Table }, new List<string>());

            Assert.Equal(1, query.CountRows(duplicateKeys: duplicates, errorColumns: new[] { "Name", "Code" }));
        }

        [Fact]
        public void A_rows_date_nan_and_infinite_cells_read_back_as_the_values_written()
        {
            var columns = new[] { new TableCursor.InsertColumn("Due", "DateTime"), new TableCursor.InsertColumn("Level", "Level"), new TableCursor.InsertColumn("Count", "Integer") };
            var due = new DateTime(2026, 3, 13, 6, 0, 0).AddTicks(1234567);
            using var connection = OpenTable(columns, new object[] { due, double.NaN, double.PositiveInfinity });

            object[] row = ReadRows(connection.ForTable(Table).SelectRowCommand(1))[0];

            Assert.Equal(due, ValueConverter2.ParseDateOrOffset(row[1], DateTime.MinValue));
            Assert.True(double.IsNaN((double)ValueConverter2.ToDouble(row[2])));
            Assert.Equal(int.MaxValue, ValueConverter2.ToInt(row[3]));
        }

        [Fact]
        public void Inserting_and_removing_a_row_number_shifts_the_rows_after_it()
        {
            var columns = new[] { new TableCursor.InsertColumn("Name", "Text") };
            using var connection = OpenTable(columns, new object[] { "a" }, new object[] { "b" }, new object[] { "c" });
            var cursor = connection.ForTable(Table);

            cursor.ApplyRowNumber(2);
            cursor.RemoveRowNumber(1);

            var rows = ReadRows(connection.WrapConnection().CreateSelectAllCommand());
            Assert.Equal(new object[] { 1L, DBNull.Value }, rows[0]);
            Assert.Equal(new object[] { 2L, "b" }, rows[1]);
            Assert.Equal(new object[] { 3L, "c" }, rows[2]);
            Assert.Equal(3, rows.Count);
        }

        [Fact]
        public void A_row_inserted_before_rows_added_one_by_one_to_a_cleared_state_table_moves_them_down()
        {
            using var factory = new DorvetecApp::App.FunctionBases.SqliteStoreFactory(1, null, false);
            using var store = factory.CreateTempDbStore();
            store.TryCreateTable("States", new[] { new DorvetecApp::Constraints.ColumnDefinition("Name", typeof(string)) });
            store.ClearTable("States");
            // As a table's state columns take a new row: inserted at its index, then its value set.
            foreach (var (row, name) in new[] { (0, "a"), (1, "b"), (0, "z") })
            {
                store.InsertRowAt("States", row);
                store.SetValueAt("States", "Name", row, name);
            }
            store.RemoveRowAt("States", 2);

            var values = new object[1];
            string Name(int row) => store.TryGetValuesAt("States", row, new[] { "Name" }, values) ? (string)values[0] : null;
            Assert.Equal(new[] { "z", "a", null }, new[] { Name(0), Name(1), Name(2) });
        }

        [Fact]
        public void A_rows_empty_integer_real_and_flag_cells_read_back_as_empty()
        {
            using var factory = new DorvetecApp::App.FunctionBases.SqliteStoreFactory(1, null, false);
            using var store = factory.CreateTempDbStore();
            var columns = new[]
            {
                new DorvetecApp::Constraints.ColumnDefinition("Name", typeof(string)), new DorvetecApp::Constraints.ColumnDefinition("Count", typeof(int)),
                new DorvetecApp::Constraints.ColumnDefinition("Level", typeof(double)), new DorvetecApp::Constraints.ColumnDefinition("Done", typeof(bool)),
            };
            store.TryCreateTable("States", columns);
            // Only the name is set on the new row: its other cells stay empty.
            store.SetValueAt("States", "Name", 0, "a");

            object Cell(int column) => store.GetValueAt("States", 0, column, () => columns);
            Assert.Equal("a", Cell(0));
            Assert.Equal(new object[] { null, null, null }, new[] { Cell(1), Cell(2), Cell(3) });
        }

        [Fact]
        public void A_real_cells_text_keeps_its_decimal_point_under_a_culture_with_a_decimal_comma()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("1.5", ValueConverter2.ToNumberString("1.5"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public async Task A_row_past_the_first_page_of_a_table_read_through_an_async_query_is_fetched_when_read_by_index()
        {
            var rows = new[] { new TableRowDataDTO { RowIndex = 0 }, new TableRowDataDTO { RowIndex = 1 }, new TableRowDataDTO { RowIndex = 2 } };
            var cache = new TableQueryCache { TableName = "Jobs", RowQueryFactory = (name, range, detail, joined, sorts, filter, errors, columns) => new GetExperimentRunTableRowData { TableName = name, RowRange = range } };
            Func<IQuery, Task<QueryResult<object>>> query = q => Task.FromResult(q is GetExperimentRunTableRowData { RowRange: { } range }
                ? new QueryResult<object>(rows.Skip(range.StartRow).Take(range.EndRow - range.StartRow + 1).ToArray(), rows.Length)
                : new QueryResult<object>(null));
            QueryTable.pageSizeOverride = 2;
            try
            {
                QueryTable table = await QueryTable.CreateAsync(query, cache);

                Assert.Equal(3, await table.CountAsync());
                Assert.Same(rows[2], table[2]);
            }
            finally
            {
                QueryTable.pageSizeOverride = null;
            }
        }

        [Fact]
        public async Task A_record_whose_name_holds_a_double_underscore_is_found_by_that_name_in_a_query_path()
        {
            var addIn = new AvailableExperimentationAddInsDTO { Name = "Bi__Pass" };
            using var resolver = new QueryPathResolver();

            await resolver.ResolveAsync("/GetAvailableExperimentationAddIns/Bi__Pass", query => Task.FromResult(new QueryResult2<object>(new object[] { addIn }, 1, null)));

            Assert.Null(resolver.ErrorMessage);
        }
    }
}
