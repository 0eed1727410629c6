/*
 * Presents one table as a read-only, fixed-size list that data-binding code can index and
 * enumerate, and describes its columns through ITypedList. The static factories build a
 * TableQueryContext whose QueryFactory turns a table name, row range, sorts, filter and flags into
 * a row-data query. The constructor installs the sync or async query function on that context and
 * reuses any schema already cached there under the table name. Row access goes through GetViewData
 * or AsyncGatherViewData, which build a TableRowCache from the first block, and through
 * LoadDataForRow, which fetches the block holding a missing row. Setting sorts, error columns, a
 * filter or a foreign key drops the cache, so the next access refetches with the new settings.
 * Synchronous members need the cache to be reachable without awaiting, so a view made with only an
 * async function should await AwaitCount first.
 */
using BrideLin;
using BrideLin.DTO;
using BrideLin.Queries;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using RecordExport.d;

namespace RecordExport
{
    /// <summary>
    /// The non-generic IList is implemented only for reading: the indexer and Count serve binding,
    /// and every mutating member throws NotSupportedException.
    /// </summary>
    internal class TableView : ITypedList, IEnumerable<TableRowDataDTO>, IList, ICollection
    {
        /// <summary>
        /// The constructor writes the query functions into this context, and its schema dictionary
        /// acts as a cache keyed by table name that other views and GetItemProperties read.
        /// </summary>
        private readonly TableQueryContext context;
        /// <summary>
        /// Handed to QueryFactory as the selected columns; only CreateAsync can pass a non-null
        /// value through the constructor.
        /// </summary>
        private string[]? bindingListSelectedColumns;
        /// <summary>
        /// Passed unchanged to every fetch query; null is passed through as is.
        /// </summary>
        private ColumnSort[]? columnSorts;
        /// <summary>
        /// Handed to QueryFactory on every fetch; only the async ForExperimentRunRows factory
        /// copies it into its query.
        /// </summary>
        private string[]? errorColumns;
        /// <summary>
        /// Set once by SetForeignKey, and a non-null name blocks any second call; both name and
        /// value must be non-blank for the equality condition to be added.
        /// </summary>
        private string? foreignKeyColumnName;
        private string? foreignKeyColumnValue;
        /// <summary>
        /// The filter actually sent with fetches; after SetFilter or SetForeignKey it is an And
        /// expression that may also carry the foreign-key comparison.
        /// </summary>
        private ColumnFilterExpression? bindingListFilter;
        /// <summary>
        /// Lazily built row cache; null means the next access fetches the first block and the total
        /// count again.
        /// </summary>
        private TableRowCache? tableViewData;

        /// <summary>
        /// Static, so one value sets the block size for every TableView in the process; null falls
        /// back to 100 rows, or 5000 on a loaded context.
        /// </summary>
        public static int? PageSizeOverride;

        /// <summary>
        /// Only one of the two query functions is non-null from the callers here. Both are written
        /// onto the context, replacing whatever it held, including a function a factory assigned
        /// just before. Schema stays null on a cache miss until LoadTableSchema or
        /// LoadTableSchemaAsync runs.
        /// </summary>
        private TableView(Func<IQuery, QueryResult<object>>? queryFunc, Func<IQuery, Task<QueryResult<object>>>? queryFuncAsync, TableQueryContext context, ColumnFilterExpression? filter = null, string[]? selectedColumns = null)
        {
            if (filter != null)
            {
                this.bindingListFilter = filter;
            }

            if (selectedColumns != null)
            {
                this.bindingListSelectedColumns = selectedColumns;
            }

            this.context = context;
            context.QueryFunc = queryFunc;
            context.AsyncQueryFunc = queryFuncAsync;

            // A schema stored by an earlier view under the same name makes the schema query
            // unnecessary.
            if (this.Context.GetSchemas().TryGetValue(this.Context.Name, out var schema))
            {
                this.Schema = schema;
            }
        }

        /// <summary>
        /// Synchronous entry point for all non-async factories; the returned view already has
        /// Schema set, unless the schema query returned nothing.
        /// </summary>
        public static TableView Create(Func<IQuery, QueryResult<object>> queryFunc, TableQueryContext context)
        {
            var bindingList = new TableView(queryFunc, null, context, null, null);
            bindingList.LoadTableSchema();

            return bindingList;
        }

        /// <summary>
        /// Queries only on a cache miss, passing the context's offset, limit and Key2 as the model
        /// id, experiment run id and published results id. A non-null result is stored back so
        /// later views of the same table skip the query.
        /// </summary>
        private void LoadTableSchema()
        {
            if (this.Schema == null && this.QueryFunc != null)
            {
                this.Schema = TableView.GetTableSchema(this.QueryFunc, this.Context.Name, this.Context.GetOffset(), this.Context.GetLimit(), this.Context.Key2);

                if (this.Schema != null)
                {
                    this.Context.GetSchemas()[this.Context.Name] = this.Schema;
                }
            }
        }

        /// <summary>
        /// Async counterpart of Create, and the only path that hands an initial filter and selected
        /// columns to the constructor. That filter is stored as given, without the And wrapping
        /// that SetFilter applies.
        /// </summary>
        public static async Task<TableView> CreateAsync(Func<IQuery, Task<QueryResult<object>>> queryFunc, TableQueryContext context, ColumnFilterExpression? filter = null, string[]? selectedColumns = null)
        {
            var bindingList = new TableView(null, queryFunc, context, filter, selectedColumns);
            await bindingList.LoadTableSchemaAsync();
            return bindingList;
        }

        /// <summary>
        /// Same cache-then-query logic as LoadTableSchema, awaiting the async function instead.
        /// </summary>
        private async Task LoadTableSchemaAsync()
        {
            if (this.Schema == null && this.AsyncQueryFunc != null)
            {
                this.Schema = await TableView.GetTableSchemaAsync(this.AsyncQueryFunc, this.Context.Name, this.Context.GetOffset(), this.Context.GetLimit(), this.Context.Key2);

                if (this.Schema != null)
                {
                    this.Context.GetSchemas()[this.Context.Name] = this.Schema;
                }
            }
        }

        private TableQueryContext Context => this.context;

        /// <summary>
        /// Both functions are read from the context on each use rather than held by the view, so
        /// any later write to the context's functions changes what this view calls.
        /// </summary>
        private Func<IQuery, QueryResult<object>>? QueryFunc => this.Context.QueryFunc;

        private Func<IQuery, Task<QueryResult<object>>>? AsyncQueryFunc => this.Context.AsyncQueryFunc;

        /// <summary>
        /// Null when no schema was cached or returned; GetItemProperties then yields an empty
        /// descriptor collection.
        /// </summary>
        public TableSchemaDTO? Schema { get; set; }

        /// <summary>
        /// Cached rows are placed by position under the old order, so the whole cache is dropped
        /// instead of being reordered.
        /// </summary>
        public void SetColumnSorts(ColumnSort[]? columnSorts)
        {
            this.columnSorts = columnSorts;
            ResetRowCache();
        }

        /// <summary>
        /// Dropping the cache makes the next fetch pass the new error columns to QueryFactory.
        /// </summary>
        public void SetErrorColumns(string[]? errorColumns)
        {
            this.errorColumns = errorColumns;
            ResetRowCache();
        }

        /// <summary>
        /// May succeed only once per view: a second call throws, even with the same values, and a
        /// blank but non-null name still sets this guard. The key is combined with the current
        /// filter and the cache is dropped. Example: filter F plus key ParentId = 7 gives And[F,
        /// ParentId Equals 7].
        /// </summary>
        public void SetForeignKey(string columnName, string columnValue)
        {
            if (this.foreignKeyColumnName != null)
            {
                throw new InvalidOperationException("Foreign Key Column name and value are already assigned.");
            }

            this.foreignKeyColumnName = columnName;
            this.foreignKeyColumnValue = columnValue;

            SetFilterWithForeignKey(this.bindingListFilter);

            ResetRowCache();
        }

        /// <summary>
        /// Rebuilds bindingListFilter from the given filter plus the stored foreign key. A non-null
        /// result is always an And expression, even with one part. A null filter with no usable key
        /// clears the filter, and a blank key name or value adds no condition.
        /// </summary>
        private void SetFilterWithForeignKey(ColumnFilterExpression? filter)
        {
            var subExpressions = new List<ColumnFilterSubExpression>();

            if (filter != null)
            {
                subExpressions.Add(new ColumnFilterSubExpression() { Expression = filter });
            }

            if (!string.IsNullOrWhiteSpace(this.foreignKeyColumnName) && !string.IsNullOrWhiteSpace(this.foreignKeyColumnValue))
            {
                var fieldFilter = new ColumnFilterSubExpression()
                {
                    Comparison = new ColumnFilterComparison()
                    {
                        ColumnName = this.foreignKeyColumnName,
                        Value = this.foreignKeyColumnValue,
                        Comparison = ColumnValueComparison.Equals
                    }
                };
                subExpressions.Add(fieldFilter);
            }

            if (subExpressions.Count == 0)
            {
                this.bindingListFilter = null;
            }
            else
            {
                var newFilter = new ColumnFilterExpression()
                {
                    Combinator = ColumnValueFilterCombinator.And,
                    SubExpressions = subExpressions.ToArray()
                };
                this.bindingListFilter = newFilter;
            }
        }

        /// <summary>
        /// Replaces the caller's filter but keeps the foreign-key condition, because the key is
        /// reapplied from the stored fields on every call.
        /// </summary>
        public void SetFilter(ColumnFilterExpression? filter)
        {
            SetFilterWithForeignKey(filter);
            ResetRowCache();
        }

        /// <summary>
        /// Delegates to the factory's QueryFactory with the view's current settings. Inner-join
        /// data is requested only when the context flag is set and EnsureCompleteRowDataSelection
        /// has run. A null range gives the unranged query that AsyncGatherViewData uses when no
        /// total count comes back.
        /// </summary>
        private IQuery<TableRowDataDTO> CreateFetchRowsQuery(TableRowRange? rowRange)
        {
            return this.Context.QueryFactory(this.Context.Name, rowRange, this.Context.GetSource().HasFlag(TableViewFlags.IncludeDetailRows), this.Context.GetSource().HasFlag(TableViewFlags.IncludeInnerJoin) && this.hasCompleteDataSelection, this.columnSorts, this.bindingListFilter, this.errorColumns, this.bindingListSelectedColumns);
        }

        /// <summary>
        /// One-way switch: once true it is never reset, not even by ResetRowCache.
        /// </summary>
        private bool hasCompleteDataSelection = false;
        /// <summary>
        /// Turns the switch on and asks an existing cache to reload its page; with no cache there
        /// is nothing to refresh, and the next build already uses the flag.
        /// </summary>
        private void EnsureCompleteRowDataSelection()
        {
            if (this.hasCompleteDataSelection)
            {
                return;
            }

            this.hasCompleteDataSelection = true;

            if (this.tableViewData != null)
            {
                this.tableViewData.ReloadPageDTO();
            }
        }

        /// <summary>
        /// Returns the current cached instance for a row object handed out earlier. On a loaded
        /// context, or when the row is still the cached instance, full data selection is turned on
        /// first. The row's block is then loaded if needed; an index at or past CachedRowCount
        /// returns the caller's own object.
        /// </summary>
        internal TableRowDataDTO GetRow(TableRowDataDTO row)
        {
            var viewData = this.GetViewData();

            if (!this.hasCompleteDataSelection)
            {
                // A reference comparison, so a row object from a cache that has since been dropped
                // does not count as present.
                if (this.Context.GetIsLoaded() || (row == viewData.GetIfPageDTOPresent(row.RowIndex)))
                {
                    this.EnsureCompleteRowDataSelection();
                }
            }

            this.LoadDataForRow(row.RowIndex);
            if (row.RowIndex < viewData.CachedRowCount)
            {
                return viewData.GetIfPageDTOPresent(row.RowIndex);
            }
            else
            {
                return row;
            }
        }

        public void ResetRowCache()
        {
            this.tableViewData = null;
        }

        /// <summary>
        /// Synchronous access to the cache. With a sync function, or once the cache exists,
        /// AsyncGatherViewData finishes without yielding and its result is read directly. A pending
        /// async fetch makes this throw, and the started task keeps running.
        /// </summary>
        private TableRowCache GetViewData()
        {
            var task = AsyncGatherViewData();
            if (task.IsCompleted)
            {
                return task.GetAwaiter().GetResult();
            }
            throw new InvalidOperationException("Cannot synchronously get view data over async path");
        }

        /// <summary>
        /// Builds the cache on first use and returns the same instance until ResetRowCache clears
        /// it. It first asks for rows 0 to FetchBlockSize-1 through the sync function if one is
        /// set. A TotalCount in the result sizes the arrays; without one, a second unranged query
        /// supplies every row.
        /// </summary>
        private async Task<TableRowCache> AsyncGatherViewData()
        {
            if (this.tableViewData == null)
            {
                // Example: with the default block size of 100 the first range is rows 0 to 99.
                var fetchQuery = this.CreateFetchRowsQuery(new TableRowRange() { StartRow = 0, EndRow = FetchBlockSize - 1 });
                QueryResult<TableRowDataDTO>? result = null;
                if (this.QueryFunc != null)
                {
                    result = QueryResultExtensions.ToQueryResult<TableRowDataDTO>(this.QueryFunc, fetchQuery);
                }
                else if (this.AsyncQueryFunc != null)
                {
                    result = await QueryResultAsyncExtensions.ToQueryResultAsync<TableRowDataDTO>(this.AsyncQueryFunc, fetchQuery);
                }

                // Null when neither function is set or the result carries no total; both cases
                // lead to the count query below.
                int? resultTotalCount = result?.TotalCount;
                if (resultTotalCount == null)
                {
                    var countQuery = this.CreateFetchRowsQuery(null);  // Count query
                    TableRowDataDTO[]? countResult = null;
                    if (this.QueryFunc != null)
                    {
                        countResult = QueryResultExtensions.ToQueryResult<TableRowDataDTO>(this.QueryFunc, countQuery).Data;
                    }
                    else if (this.AsyncQueryFunc != null)
                    {
                        countResult = (await QueryResultAsyncExtensions.ToQueryResultAsync<TableRowDataDTO>(this.AsyncQueryFunc, countQuery)).Data;
                    }

                    var countResultRowsLength = countResult?.Length ?? 0;
                    // Every row from the unranged query is flagged valid, and the count passed in
                    // is the number of rows returned; with no function set the cache is empty with
                    // a count of 0.
                    this.tableViewData = new TableRowCache(countResult ?? Array.Empty<TableRowDataDTO>(), Enumerable.Repeat(true, countResult?.Length ?? 0).ToArray(), countResultRowsLength);
                }
                else
                {
                    // Example: a total of 250 with block size 100 gives 250-slot arrays with slots
                    // 0 to 99 filled and flagged valid. On a loaded context the arrays hold
                    // FetchBlockSize slots, 5000 by default, while the real total is still passed
                    // as the count.
                    var actualRowCount = resultTotalCount.Value;
                    var virtualRowCount = actualRowCount;
                    if (this.Context.GetIsLoaded())
                    {
                        virtualRowCount = FetchBlockSize;
                    }

                    var rowResultValid = Enumerable.Repeat(false, virtualRowCount).ToArray();
                    var rowResults = new TableRowDataDTO[virtualRowCount];
                    if (result?.Data != null)
                    {
                        for (var q = 0; q < result.Data.Length; q++)
                        {
                            rowResults[q] = result.Data[q];
                            rowResultValid[q] = true;
                        }
                    }
                    this.tableViewData = new TableRowCache(rowResults, rowResultValid, actualRowCount);
                }
            }
            return this.tableViewData;
        }

        /// <summary>
        /// Sets both the size of the first fetch and the block alignment in QueryDataForRow. It is
        /// read on each call, so changing PageSizeOverride after the cache exists makes later block
        /// boundaries differ from the first fetch.
        /// </summary>
        private int FetchBlockSize
        {
            get
            {
                if (PageSizeOverride != null)
                {
                    return (int)PageSizeOverride;
                }

                return FetchBlockSizeDefault;
            }
        }

        /// <summary>
        /// 5000 rows per block for loaded contexts, which ForPublishedPlanTable and
        /// ForExperimentTable set through SetIsLoaded, and 100 otherwise.
        /// </summary>
        private int FetchBlockSizeDefault
        {
            get
            {
                if (this.Context.GetIsLoaded())
                {
                    return 5000;
                }
                return 100;
            }
        }
        /// <summary>
        /// Blocking wrapper used by the indexer, GetRow and the enumerator. A call with only an int
        /// binds here rather than to the overload with a default parameter, and this method then
        /// calls that overload in sync mode and waits.
        /// </summary>
        private void LoadDataForRow(int rowIndex)
        {
            this.LoadDataForRow(rowIndex, true).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Makes sure the block holding rowIndex is in the cache. Indexes outside 0 to RowCount-1
        /// are ignored without error, and an already loaded row triggers no query.
        /// </summary>
        private async Task LoadDataForRow(int rowIndex, bool useSyncQuery = false)
        {
            TableRowCache viewData;
            if (useSyncQuery)
            {
                viewData = this.AsyncGatherViewData().GetAwaiter().GetResult();
            }
            else
            {
                viewData = await this.AsyncGatherViewData();
            }

            if (rowIndex < 0 || rowIndex >= viewData.RowCount)
            {
                return;
            }

            var isLoaded = viewData.IsRowLoaded(rowIndex);
            if (!isLoaded)
            {
                if (useSyncQuery)
                {
                    this.QueryDataForRow(rowIndex, true).GetAwaiter().GetResult();
                }
                else
                {
                    await this.QueryDataForRow(rowIndex);
                }
            }
        }

        /// <summary>
        /// Fetches the whole aligned block that contains rowIndex and writes its rows into the
        /// cache. Example: rowIndex 257 with block size 100 gives blockStartRow 200 and the range
        /// 200 to 299. Sync mode prefers the sync function and blocks on an async one; async mode
        /// uses only the async function.
        /// </summary>
        private async Task<QueryResult<TableRowDataDTO>> QueryDataForRow(int rowIndex, bool useSyncQuery = false)
        {
            var blockStartRow = rowIndex / this.FetchBlockSize * this.FetchBlockSize;
            var fetchRowsQuery = this.CreateFetchRowsQuery(new TableRowRange() { StartRow = blockStartRow, EndRow = blockStartRow + this.FetchBlockSize - 1 });

            QueryResult<TableRowDataDTO>? result = null;
            if (useSyncQuery)
            {
                if (this.QueryFunc != null)
                {
                    result = QueryResultExtensions.ToQueryResult<TableRowDataDTO>(this.QueryFunc, fetchRowsQuery);
                }
                else if (this.AsyncQueryFunc != null)
                {
                    result = QueryResultAsyncExtensions.ToQueryResultAsync<TableRowDataDTO>(this.AsyncQueryFunc, fetchRowsQuery).GetAwaiter().GetResult();
                }
            }
            else
            {
                if (this.AsyncQueryFunc != null)
                {
                    result = await QueryResultAsyncExtensions.ToQueryResultAsync<TableRowDataDTO>(this.AsyncQueryFunc, fetchRowsQuery);
                }
            }

            // On a loaded context the cache is asked to reload its page before any result is
            // applied, even when the query returned no data.
            if (this.Context.GetIsLoaded())
            {
                var viewData = await this.AsyncGatherViewData();
                viewData.ReloadPageDTO();
            }
            if (result?.Data != null)
            {
                // Loaded contexts also pass the block start to ReplaceRowsInRange before the
                // single rows are written.
                if (this.Context.GetIsLoaded())
                {
                    var viewData = await this.AsyncGatherViewData();
                    viewData.ReplaceRowsInRange(blockStartRow);
                }

                // Rows whose absolute index reaches CachedRowCount are dropped instead of written.
                for (var i = 0; i < result.Data.Length; i++)
                {
                    var currentRowIndex = i + blockStartRow;
                    // Read again on each pass; while the cache exists this returns the same
                    // instance without issuing a query.
                    var viewData = await this.AsyncGatherViewData();
                    if (currentRowIndex < viewData.CachedRowCount)
                    {
                        (await this.AsyncGatherViewData()).ReplaceRow(currentRowIndex, result.Data[i]);
                    }
                }
            }

            // Gives an empty result when no function matches the requested path, for example an
            // async fetch when only a synchronous function is set.
            return result ?? new QueryResult<TableRowDataDTO>(null, null, null);
        }
        /// <summary>
        /// The length is fixed when the enumerator is made: the row count if the cache knows it,
        /// otherwise 0, which yields no rows. Rows are loaded lazily as Current is read.
        /// </summary>
        public IEnumerator<TableRowDataDTO> GetEnumerator()
        {
            return new TableRowEnumerator(this, this.GetViewData().IsRowCountKnown() ? this.GetViewData().RowCount : 0);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Sends a GetModelTableSchema query and returns its first DTO, or null when the result or
        /// its data is null or empty.
        /// </summary>
        private static TableSchemaDTO? GetTableSchema(Func<IQuery, QueryResult<object>> queryFunc, string tableName, int? modelId, int? experimentRunId, string? publishedResultsId)
        {
            var result = QueryResultExtensions.ToQueryResult<TableSchemaDTO>(queryFunc, new GetModelTableSchema()
            {
                TableName = tableName,
                ModelId = modelId,
                ExperimentRunId = experimentRunId,
                PublishedResultsId = publishedResultsId
            });

            return result?.Data?.FirstOrDefault();
        }

        /// <summary>
        /// Async twin of GetTableSchema with the same null and empty handling.
        /// </summary>
        private static async Task<TableSchemaDTO?> GetTableSchemaAsync(Func<IQuery, Task<QueryResult<object>>> queryFunc, string tableName, int? modelId, int? experimentRunId, string? publishedResultsId)
        {
            var result = await QueryResultAsyncExtensions.ToQueryResultAsync<TableSchemaDTO>(queryFunc, new GetModelTableSchema()
            {
                TableName = tableName,
                ModelId = modelId,
                ExperimentRunId = experimentRunId,
                PublishedResultsId = publishedResultsId
            });

            return result?.Data?.FirstOrDefault();
        }

        /// <summary>
        /// Walks indexes 0 to rowCount-1 of the view and holds no row data itself; each row is
        /// fetched through the view when Current is read.
        /// </summary>
        public class TableRowEnumerator : IEnumerator<TableRowDataDTO>, IEnumerator, IDisposable
        {
            private readonly TableView BindingList;
            private readonly int EnumerationCount;

            private TableView View => BindingList;

            /// <summary>
            /// Starts before the first row, so MoveNext must run before Current is read.
            /// </summary>
            private int _currentEnumeratorPosition = -1;

            public TableRowEnumerator(TableView list, int rowCount)
            {
                BindingList = list;
                EnumerationCount = rowCount;
            }
            /// <summary>
            /// Each read loads the row's block if needed and returns what the cache holds at that
            /// moment, so two reads with a ResetRowCache between them can return different
            /// instances.
            /// </summary>
            public TableRowDataDTO Current
            {
                get
                {
                    this.View.LoadDataForRow(_currentEnumeratorPosition);
                    return this.View.GetViewData().GetIfPageDTOPresent(_currentEnumeratorPosition);
                }
            }

            object IEnumerator.Current => Current;

            public void Dispose() { }

            /// <summary>
            /// Advances before checking, so with a count of 3 it returns true for positions 0, 1
            /// and 2 and false from the fourth call on.
            /// </summary>
            public bool MoveNext()
            {
                _currentEnumeratorPosition++;
                if (_currentEnumeratorPosition >= EnumerationCount)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            /// <summary>
            /// Returns to the start position; rows already loaded stay in the view's cache.
            /// </summary>
            public void Reset()
            {
                _currentEnumeratorPosition = -1;
            }
        }

        // ITypedList
        private static PropertyDescriptorCollection GetPropertyDescriptorCollection(TableView bindingList, TableSchemaDTO? tableSchema, TableQueryContext param, List<string>? innerJoinExcludeTableNames)
        {
            // A null schema gives an empty collection, so a view whose schema query returned
            // nothing binds with no columns.
            if (tableSchema == null)
            {
                return new PropertyDescriptorCollection(Array.Empty<PropertyDescriptor>());
            }

            // Descriptors are added in a fixed order: optional row key, columns, states, target
            // groups, inner-join columns, then incoming column relations and state relations.
            var properties = new List<PropertyDescriptor>();

            // When set, columns and states flagged OperationalPlanningHidden are left out; the
            // Rows factories and ForPublishedPlanAsync set this flag.
            var hideOpHidden = param.GetSource().HasFlag(TableViewFlags.HideOperationalPlanningColumns);

            // Label2 comes from the rowKeyColumnName argument of the Rows factories and
            // ForPublishedPlanAsync; when present its descriptor is the first property.
            if (param.Label2 != null)
            {
                properties.Add(new RowKeyDescriptor(param.Label2));
            }

            foreach (var columnSchema in tableSchema.ColumnSchemas)
            {
                if (!hideOpHidden || !columnSchema.OperationalPlanningHidden)  // exclude columns with the operational planning hidden flag
                {
                    properties.Add(new ColumnDescriptor(columnSchema));
                }
            }

            foreach (var stateSchema in tableSchema.StateSchemas)
            {
                if (!hideOpHidden || !stateSchema.OperationalPlanningHidden)  // exclude columns with the operational planning hidden flag
                {
                    properties.Add(new StateColumnDescriptor(stateSchema));
                }
            }

            // Each target adds four descriptors in a row, so n targets add 4n properties.
            if (param.GetSource().HasFlag(TableViewFlags.IncludeTargets))
            {
                foreach (var targetSchema in tableSchema.TargetSchemas)
                {
                    properties.Add(new TargetDescriptor(targetSchema));
                    properties.Add(new TargetValueDescriptor(targetSchema));
                    properties.Add(new TargetStatusDescriptor(targetSchema));
                    properties.Add(new TargetTimeDescriptor(targetSchema));
                }
            }

            // At a nested level the view passed in is the related table's view from
            // GetItemProperties, so inner-join descriptors are tied to that view.
            if (param.GetSource().HasFlag(TableViewFlags.IncludeInnerJoin))
            {
                foreach (var columnSchema in tableSchema.InnerJoinColumnSchemas)
                {
                    // The table part is the text before the first dot, so Orders.Total gives
                    // Orders and a name without a dot is compared whole; columns of tables on the
                    // current binding path are skipped.
                    if (innerJoinExcludeTableNames?.Contains(columnSchema.Name.Split('.')[0]) == true)
                    {
                        continue;
                    }
                    properties.Add(new InnerJoinDescriptor(bindingList, columnSchema));
                }
            }

            // A relation property is named after its source table, unless that table has several
            // incoming relations; then its column is appended. Example: relations from Orders via
            // BuyerId and SellerId become Orders_BuyerId shown as Orders (BuyerId) and
            // Orders_SellerId shown as Orders (SellerId).
            foreach (var relationSchema in tableSchema.ColumnIncomingRelationSchemas)
            {
                var name = relationSchema.FromTableName;
                var displayName = name;

                var matchingNamedRelations = tableSchema.ColumnIncomingRelationSchemas.Count(n => n.FromTableName == relationSchema.FromTableName);
                if (matchingNamedRelations > 1)
                {
                    name = $"{relationSchema.FromTableName}_{relationSchema.FromColumnName}";
                    displayName = $"{relationSchema.FromTableName} ({relationSchema.FromColumnName})";
                }

                // Without detail rows a placeholder keeps the same name and display name in the
                // property list.
                if ((param.GetSource().HasFlag(TableViewFlags.IncludeDetailRows)))
                {
                    properties.Add(new ColumnRelationDescriptor(relationSchema, name, displayName, param));
                }
                else
                {
                    properties.Add(new PlaceholderRelationDescriptor(name, displayName));
                }
            }

            // Same naming rule for relations coming from states, with the state name as the
            // suffix.
            foreach (var relationSchema in tableSchema.StateIncomingRelationSchemas)
            {
                var name = relationSchema.FromTableName;
                var displayName = name;

                var matchingNamedRelations = tableSchema.StateIncomingRelationSchemas.Count(n => n.FromTableName == relationSchema.FromTableName);
                if (matchingNamedRelations > 1)
                {
                    name = $"{relationSchema.FromTableName}_{relationSchema.FromStateName}";
                    displayName = $"{relationSchema.FromTableName} ({relationSchema.FromStateName})";
                }

                if ((param.GetSource().HasFlag(TableViewFlags.IncludeDetailRows)))
                {
                    properties.Add(new StateRelationDescriptor(relationSchema, name, displayName, param));
                }
                else
                {
                    properties.Add(new PlaceholderRelationDescriptor(name, displayName));
                }
            }


            return new PropertyDescriptorCollection(properties.ToArray());
        }

        /// <summary>
        /// Without list accessors returns this view's own properties. With accessors, as data
        /// binding supplies for a nested list, it follows the last relation descriptor on the path.
        /// That table's schema comes from the shared cache or a query, and its properties are built
        /// against the related table's view and a context clone named after it.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[]? listAccessors)
        {
            if (listAccessors == null || listAccessors.Length == 0)
            {
                return GetPropertyDescriptorCollection(this, this.Schema, this.Context, null);
            }
            else
            {
                // Starts with this table and adds each table the path passes through, so
                // inner-join columns pointing back to any of them are hidden at the nested level.
                var innerJoinExcludeTableNames = new List<string>();
                innerJoinExcludeTableNames.Add(this.Context.Name);
                foreach (var listAccessor in listAccessors)
                {
                    if (listAccessor is ColumnRelationDescriptor relationalProperty)
                    {
                        innerJoinExcludeTableNames.Add(relationalProperty.RelationSchema.FromTableName);
                    }
                    else if (listAccessor is StateRelationDescriptor stateRelationalProperty)
                    {
                        innerJoinExcludeTableNames.Add(stateRelationalProperty.RelationSchema.FromTableName);
                    }
                }

                // A count above 1 means at least one relation accessor was found; a path made only
                // of other accessors leads to the empty result.
                if (innerJoinExcludeTableNames.Count > 1)
                {
                    var tableName = innerJoinExcludeTableNames.Last();
                    // A schema queried here is not written to the shared cache, so each call for
                    // an uncached table queries again.
                    if (!this.Context.GetSchemas().TryGetValue(tableName, out var subPropertySchema))
                    {
                        if (this.QueryFunc != null)
                        {
                            subPropertySchema = GetTableSchema(this.QueryFunc, tableName, this.Context.GetOffset(), this.Context.GetLimit(), this.Context.Key2);
                        }
                        else if (this.AsyncQueryFunc != null)
                        {
                            subPropertySchema = GetTableSchemaAsync(this.AsyncQueryFunc, tableName, this.Context.GetOffset(), this.Context.GetLimit(), this.Context.Key2).GetAwaiter().GetResult();
                        }
                    }
                    if (subPropertySchema != null)
                    {
                        var innerParamsWithTable = this.Context.CloneWithName(tableName);

                        return GetPropertyDescriptorCollection(this.Context.GetTable(tableName), subPropertySchema, innerParamsWithTable, innerJoinExcludeTableNames);
                    }
                }

                return new PropertyDescriptorCollection(Array.Empty<PropertyDescriptor>());
            }
        }

        /// <summary>
        /// Always returns an empty string, whatever accessors are passed.
        /// </summary>
        public string GetListName(PropertyDescriptor[]? listAccessors)
        {
            return string.Empty;
        }

        /// <summary>
        /// Builds a view of a published plan's table with detail rows and inner joins; a leading
        /// Table. prefix is removed, so Table.Orders becomes Orders. The query excludes errors and
        /// does not use the error or selected column arguments.
        /// </summary>
        public static TableView ForPublishedPlan(Func<IQuery, QueryResult<object>> queryFunc, string publishedResultsId, int modelId, string tableName)
        {
            if (tableName.StartsWith("Table."))
            {
                tableName = tableName.Substring("Table.".Length);
            }

            var context = new TableQueryContext();
            // The model id travels as the context offset and the published results id as Key2,
            // both of which LoadTableSchema passes to the schema query.
            context.SetOffset(modelId);
            context.Key2 = publishedResultsId;
            context.Name = tableName;
            context.QueryFunc = queryFunc;
            context.SetSource(TableViewFlags.IncludeDetailRows | TableViewFlags.IncludeInnerJoin);
            context.QueryFactory = (string bindingListTableName, TableRowRange? rowRange, bool includeDetailRows, bool includeInnerJoinData, ColumnSort[]? sort, ColumnFilterExpression? filter, string[]? errorColumns, string[]? selectedColumns) =>
            {
                var fetchQuery = new GetPublishedPlanRunTableRowData()
                {
                    PublishedResultsId = publishedResultsId,
                    TableName = bindingListTableName,
                    RowRange = rowRange,
                    ColumnSorts = sort,
                    Filter = filter,
                    IncludeDetailRows = includeDetailRows,
                    IncludeInnerJoinData = includeInnerJoinData,
                    ExcludeErrors = true
                };
                return fetchQuery;
            };

            return Create(queryFunc, context);
        }

        /// <summary>
        /// Experiment-run counterpart of ForPublishedPlan; the run id is stored as the context
        /// limit, which LoadTableSchema passes as the experiment run id.
        /// </summary>
        public static TableView ForExperimentRun(Func<IQuery, QueryResult<object>> queryFunc, int experimentRunId, string scenarioName, string tableName, bool reserved = false)
        {
            if (tableName.StartsWith("Table."))
            {
                tableName = tableName.Substring("Table.".Length);
            }

            var context = new TableQueryContext();
            context.SetLimit(experimentRunId);
            context.Name = tableName;
            context.SetSource(TableViewFlags.IncludeDetailRows | TableViewFlags.IncludeInnerJoin);
            context.QueryFactory = (string bindingListTableName, TableRowRange? rowRange, bool includeDetailRows, bool includeInnerJoinData, ColumnSort[]? sort, ColumnFilterExpression? filter, string[]? errorColumns, string[]? selectedColumns) =>
            {
                var fetchQuery = new GetExperimentRunTableRowData()
                {
                    ExperimentRunId = experimentRunId,
                    ScenarioName = scenarioName,
                    TableName = bindingListTableName,
                    RowRange = rowRange,
                    ColumnSorts = sort,
                    Filter = filter,
                    IncludeDetailRows = includeDetailRows,
                    IncludeInnerJoinData = includeInnerJoinData,
                    ExcludeErrors = true
                };
                return fetchQuery;
            };

            return Create(queryFunc, context);
        }

        /// <summary>
        /// Marks the context loaded, which raises the block size to 5000 and sizes the first cache
        /// at one block; targets are included and detail rows are not requested.
        /// </summary>
        public static TableView ForPublishedPlanTable(Func<IQuery, QueryResult<object>> queryFunc, string publishedResultsId, string tableName)
        {
            if (tableName.StartsWith("Table."))
            {
                tableName = tableName.Substring("Table.".Length);
            }

            var context = new TableQueryContext() { Key2 = publishedResultsId, Name = tableName };
            context.SetSource(TableViewFlags.IncludeTargets | TableViewFlags.IncludeInnerJoin);
            context.SetIsLoaded(true);
            context.QueryFactory = (string bindingListTableName, TableRowRange? rowRange, bool includeDetailRows, bool includeInnerJoinData, ColumnSort[]? sort, ColumnFilterExpression? filter, string[]? errorColumns, string[]? selectedColumns) =>
            {
                var fetchQuery = new GetPublishedPlanRunTableRowData()
                {
                    PublishedResultsId = publishedResultsId,
                    TableName = bindingListTableName,
                    RowRange = rowRange,
                    ColumnSorts = sort,
                    Filter = filter,
                    IncludeDetailRows = includeDetailRows,
                    IncludeInnerJoinData = includeInnerJoinData,
                    ExcludeErrors = true
                };
                return fetchQuery;
            };

            return Create(queryFunc, context);
        }

        /// <summary>
        /// Experiment-run counterpart of ForPublishedPlanTable, with the same loaded context,
        /// targets and inner joins.
        /// </summary>
        public static TableView ForExperimentTable(Func<IQuery, QueryResult<object>> queryFunc, int experimentRunId, string scenarioName, string tableName)
        {
            if (tableName.StartsWith("Table."))
            {
                tableName = tableName.Substring("Table.".Length);
            }

            var context = new TableQueryContext();
            context.SetLimit(experimentRunId);
            context.Name = tableName;
            context.SetSource(TableViewFlags.IncludeTargets | TableViewFlags.IncludeInnerJoin);
            context.SetIsLoaded(true);
            context.QueryFactory = (string bindingListTableName, TableRowRange? rowRange, bool includeDetailRows, bool includeInnerJoinData, ColumnSort[]? sort, ColumnFilterExpression? filter, string[]? errorColumns, string[]? selectedColumns) =>
            {
                var fetchQuery = new GetExperimentRunTableRowData()
                {
                    ExperimentRunId = experimentRunId,
                    ScenarioName = scenarioName,
                    TableName = bindingListTableName,
                    RowRange = rowRange,
                    ColumnSorts = sort,
                    Filter = filter,
                    IncludeDetailRows = includeDetailRows,
                    IncludeInnerJoinData = includeInnerJoinData,
                    ExcludeErrors = true
                };
                return fetchQuery;
            };

            return Create(queryFunc, context);
        }

        /// <summary>
        /// Detail rows and targets with hidden operational columns removed, and no inner joins. The
        /// table name is used as given, with no Table. prefix stripped.
        /// </summary>
        public static TableView ForPublishedPlanRows(Func<IQuery, QueryResult<object>> queryFunc, string publishedResultsId, int modelId, string tableName)
        {
            var context = new TableQueryContext();
            context.SetOffset(modelId);
            context.Name = tableName;
            context.SetSource(TableViewFlags.IncludeDetailRows | TableViewFlags.IncludeTargets | TableViewFlags.HideOperationalPlanningColumns);
            context.QueryFactory = (string bindingListTableName, TableRowRange? rowRange, bool includeDetailRows, bool includeInnerJoinData, ColumnSort[]? sort, ColumnFilterExpression? filter, string[]? errorColumns, string[]? selectedColumns) =>
            {
                var fetchQuery = new GetPublishedPlanRunTableRowData()
                {
                    PublishedResultsId = publishedResultsId,
                    TableName = bindingListTableName,
                    RowRange = rowRange,
                    ColumnSorts = sort,
                    Filter = filter,
                    IncludeDetailRows = includeDetailRows,
                    IncludeInnerJoinData = includeInnerJoinData
                };
                return fetchQuery;
            };

            return Create(queryFunc, context);
        }

        /// <summary>
        /// Async version of ForPublishedPlanRows that also sets Label2, so a row key descriptor is
        /// added first; synchronous members of the result need AwaitCount first.
        /// </summary>
        public static async Task<TableView> ForPublishedPlanAsync(Func<IQuery, Task<QueryResult<object>>> queryFunc, string publishedResultsId, int modelId, string tableName, string? rowKeyColumnName = null)
        {
            var context = new TableQueryContext();
            context.SetOffset(modelId);
            context.Name = tableName;
            context.SetSource(TableViewFlags.IncludeDetailRows | TableViewFlags.IncludeTargets | TableViewFlags.HideOperationalPlanningColumns);
            context.QueryFactory = (string bindingListTableName, TableRowRange? rowRange, bool includeDetailRows, bool includeInnerJoinData, ColumnSort[]? sort, ColumnFilterExpression? filter, string[]? errorColumns, string[]? selectedColumns) =>
            {
                var fetchQuery = new GetPublishedPlanRunTableRowData()
                {
                    PublishedResultsId = publishedResultsId,
                    TableName = bindingListTableName,
                    RowRange = rowRange,
                    ColumnSorts = sort,
                    Filter = filter,
                    IncludeDetailRows = includeDetailRows,
                    IncludeInnerJoinData = includeInnerJoinData
                };
                return fetchQuery;
            };
            context.Label2 = rowKeyColumnName;

            return await TableView.CreateAsync(queryFunc, context, null, null);
        }

        /// <summary>
        /// Sync overload for experiment-run rows; Label2 adds a row key descriptor when a column
        /// name is given.
        /// </summary>
        public static TableView ForExperimentRunRows(Func<IQuery, QueryResult<object>> queryFunc, int experimentRunId, string scenarioName, string tableName, string? rowKeyColumnName = null)
        {
            var context = new TableQueryContext();
            context.SetLimit(experimentRunId);
            context.Name = tableName;
            context.QueryFunc = queryFunc;
            context.SetSource(TableViewFlags.IncludeDetailRows | TableViewFlags.IncludeTargets | TableViewFlags.HideOperationalPlanningColumns);
            context.QueryFactory = (string bindingListTableName, TableRowRange? rowRange, bool includeDetailRows, bool includeInnerJoinData, ColumnSort[]? sort, ColumnFilterExpression? filter, string[]? errorColumns, string[]? selectedColumns) =>
            {
                var fetchQuery = new GetExperimentRunTableRowData()
                {
                    ExperimentRunId = experimentRunId,
                    ScenarioName = scenarioName,
                    TableName = bindingListTableName,
                    RowRange = rowRange,
                    ColumnSorts = sort,
                    Filter = filter,
                    IncludeDetailRows = includeDetailRows,
                    IncludeInnerJoinData = includeInnerJoinData
                };
                return fetchQuery;
            };
            context.Label2 = rowKeyColumnName;

            return Create(queryFunc, context);
        }

        /// <summary>
        /// Chosen over the sync overload by the function type; unlike the other factories, its
        /// query carries the view's error columns.
        /// </summary>
        public static async Task<TableView> ForExperimentRunRows(Func<IQuery, Task<QueryResult<object>>> queryFunc, int experimentRunId, string? scenarioName, string tableName, string? rowKeyColumnName = null)
        {
            var context = new TableQueryContext();
            context.SetLimit(experimentRunId);
            context.Name = tableName;
            context.AsyncQueryFunc = queryFunc;
            context.SetSource(TableViewFlags.IncludeDetailRows | TableViewFlags.IncludeTargets | TableViewFlags.HideOperationalPlanningColumns);
            context.QueryFactory = (string bindingListTableName, TableRowRange? rowRange, bool includeDetailRows, bool includeInnerJoinData, ColumnSort[]? sort, ColumnFilterExpression? filter, string[]? errorColumns, string[]? selectedColumns) =>
            {
                var fetchQuery = new GetExperimentRunTableRowData()
                {
                    ExperimentRunId = experimentRunId,
                    ScenarioName = scenarioName,
                    TableName = bindingListTableName,
                    RowRange = rowRange,
                    ColumnSorts = sort,
                    Filter = filter,
                    IncludeDetailRows = includeDetailRows,
                    IncludeInnerJoinData = includeInnerJoinData,
                    ErrorColumns = errorColumns
                };
                return fetchQuery;
            };
            context.Label2 = rowKeyColumnName;

            return await TableView.CreateAsync(queryFunc, context, null, null);
        }

        /// <summary>
        /// Returns null while the cache cannot report a row count; otherwise loads the row's block
        /// and returns the cached row. Assignment always throws.
        /// </summary>
        public object? this[int index]
        {
            get
            {
                if (!this.GetViewData().IsRowCountKnown())
                {
                    return null;
                }
                this.LoadDataForRow(index);
                return GetViewData().GetIfPageDTOPresent(index);
            }
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Builds the cache synchronously if needed; on an async-only view this throws until the
        /// cache exists.
        /// </summary>
        public int Count => GetViewData().RowCount;

        /// <summary>
        /// Async way to build the cache and read the count; await it before Count, the indexer or
        /// enumeration on a view made with an async function.
        /// </summary>
        public async Task<int> AwaitCount()
        {
            var status = await this.AsyncGatherViewData();
            return status.RowCount;
        }

        /// <summary>
        /// Fixed size and read-only tell binding code not to add or remove rows; the mutating
        /// members below throw.
        /// </summary>
        public bool IsFixedSize => true;

        public bool IsReadOnly => true;

        public bool IsSynchronized => false;

        /// <summary>
        /// Reports itself as unsynchronized; SyncRoot is the view, and no member here locks on it.
        /// </summary>
        public object SyncRoot => this;

        public int Add(object? value)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Searching is not supported: callers of Contains or IndexOf get NotSupportedException
        /// rather than false or -1.
        /// </summary>
        public bool Contains(object? value)
        {
            throw new NotSupportedException();
        }

        public int IndexOf(object? value)
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, object? value)
        {
            throw new NotSupportedException();
        }

        public void Remove(object? value)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Copying is not supported; use the indexer or enumeration to read rows.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            throw new NotSupportedException();
        }
    }
}
