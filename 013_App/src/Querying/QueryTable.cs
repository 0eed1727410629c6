/*
 * Exposes one server-side result table as a read-only, lazily paged list of TableRowDataDTO rows
 * for data binding. Rows and the schema come through a sync or async query function. The
 * TableQueryCache holds the per-table state: the query functions, the table name, the owner flags,
 * the row query factory, the paging mode and a schema dictionary keyed by table name. The row
 * slice is built on first access from page 0. Later rows are fetched one page at a time as indexes
 * are read. Any change to sorts, filters or error columns drops the slice so the next read
 * re-queries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using BrideLin;
using BrideLin.DTO;
using BrideLin.Enum;
using BrideLin.Queries;
using AldaLix;
using App.Adapters;
using App.Drawing;

namespace Querying;

/// <summary>
/// Implements both the typed and non-generic list interfaces so binding code can read Count and the
/// indexer and ask for column descriptors. Every mutating IList member throws.
/// </summary>
internal class QueryTable : ITypedList, IEnumerable<TableRowDataDTO>, IEnumerable, IList, ICollection
{
	/// <summary>
	/// Walks indexes 0..count-1, and each Current read fetches that row's page if it isn't loaded
	/// yet.
	/// </summary>
	public class TableRowEnumerator : IEnumerator<TableRowDataDTO>, IEnumerator, IDisposable
	{
		private readonly QueryTable table;

		/// <summary>
		/// Fixed when the enumerator is created, so a slice rebuilt later with a different size
		/// doesn't change how far it walks.
		/// </summary>
		private readonly int count;

		private QueryTable Table => table;

		private int position = -1;

		public TableRowDataDTO Current
		{
			get
			{
				// Rows are fetched on read rather than in MoveNext, so skipping through with
				// MoveNext alone issues no queries.
				Table.EnsureRow(position);
				return Table.RowData.GetRow(position);
			}
		}

		object IEnumerator.Current => Current;

		public TableRowEnumerator(QueryTable table, int count)
		{
			this.table = table;
			this.count = count;
		}

		public void Dispose()
		{
		}

		public bool MoveNext()
		{
			// Starts at -1, so the first MoveNext lands on row 0; with count 0 it returns false at
			// once.
			position++;
			if (position >= count)
			{
				return false;
			}
			return true;
		}

		public void Reset()
		{
			position = -1;
		}
	}

	/// <summary>
	/// Shared with any clones or sibling tables built from it, so schema lookups and the query
	/// functions set here are visible through the cache.
	/// </summary>
	private readonly TableQueryCache tableCache;

	private TableSchemaDTO tableSchema;

	private string[] selectedColumns;

	private ColumnSort[] columnSorts;

	private string[] errorColumns;

	private string foreignKeyColumnName;

	private string foreignKeyValue;

	private ColumnFilterExpression columnFilter;

	private bool includeInnerJoinData;

	/// <summary>
	/// Null means no rows are cached yet; EnsureRowCacheAsync rebuilds it on the next access.
	/// </summary>
	private RowSlice rowSlice;

	/// <summary>
	/// Static, so a value set here changes the page size of every QueryTable in the process; null
	/// falls back to DefaultPageSize.
	/// </summary>
	public static int? pageSizeOverride;

	public TableSchemaDTO TableSchema
	{
		get
		{
			return tableSchema;
		}
		set
		{
			tableSchema = value;
		}
	}

	/// <summary>
	/// Returns null when the slice reports no rows, before any page fetch; otherwise it loads the
	/// containing page synchronously and returns the row.
	/// </summary>
	public object this[int index]
	{
		get
		{
			if (!RowData.HasRows())
			{
				return null;
			}
			EnsureRow(index);
			return RowData.GetRow(index);
		}
		set
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Forces the slice to load. On an async-only query that doesn't complete synchronously, this
	/// throws via RowData; CountAsync is the awaitable form.
	/// </summary>
	public int Count => RowData.GetOffset();

	public bool IsFixedSize => true;

	public bool IsReadOnly => true;

	public bool IsSynchronized => false;

	public object SyncRoot => this;

	/// <summary>
	/// Writes both query functions onto the cache, overwriting any set by a factory method. Create
	/// therefore leaves AsyncQuery null and CreateAsync leaves SyncQuery null. A filter passed here
	/// is stored as is, without the foreign-key wrapping that BuildColumnFilter adds.
	/// </summary>
	private QueryTable(Func<IQuery, QueryResult<object>> queryFunc, Func<IQuery, Task<QueryResult<object>>> queryFuncAsync, TableQueryCache cache, ColumnFilterExpression filter = null, string[] selectedColumns = null)
	{
		if (filter != null)
		{
			columnFilter = filter;
		}
		if (selectedColumns != null)
		{
			this.selectedColumns = selectedColumns;
		}
		tableCache = cache;
		cache.SyncQuery = queryFunc;
		cache.AsyncQuery = queryFuncAsync;
		// Reuses a schema already cached under this table name, so LoadSchema and
		// EnsureSchemaAsync skip the server round trip.
		if (Cache.GetSchemas().TryGetValue(Cache.TableName, out var value))
		{
			TableSchema = value;
		}
	}

	/// <summary>
	/// The synchronous entry point. The schema is fetched before returning, so GetItemProperties
	/// can build columns straight away.
	/// </summary>
	public static QueryTable Create(Func<IQuery, QueryResult<object>> queryFunc, TableQueryCache cache)
	{
		QueryTable queryTable = new QueryTable(queryFunc, null, cache);
		queryTable.LoadSchema();
		return queryTable;
	}

	/// <summary>
	/// The cache's row limit, row offset and Alias slots are forwarded as the model id, experiment
	/// run id and published results id of the schema request. A fetched schema is stored in the
	/// shared dictionary; a null result is not stored and leaves TableSchema null.
	/// </summary>
	private void LoadSchema()
	{
		if (TableSchema == null && SyncQuery != null)
		{
			TableSchema = FetchSchema(SyncQuery, Cache.TableName, Cache.GetRowLimit(), Cache.GetRowOffset(), Cache.Alias);
			if (TableSchema != null)
			{
				Cache.GetSchemas()[Cache.TableName] = TableSchema;
			}
		}
	}

	/// <summary>
	/// Async counterpart of Create; only this path passes an initial filter and a selected-column
	/// list into the constructor.
	/// </summary>
	public static async Task<QueryTable> CreateAsync(Func<IQuery, Task<QueryResult<object>>> queryFuncAsync, TableQueryCache cache, ColumnFilterExpression filter = null, string[] selectedColumns = null)
	{
		QueryTable queryTable = new QueryTable(null, queryFuncAsync, cache, filter, selectedColumns);
		await queryTable.EnsureSchemaAsync();
		return queryTable;
	}

	private async Task EnsureSchemaAsync()
	{
		if (TableSchema == null && AsyncQuery != null)
		{
			TableSchema = await FetchSchemaAsync(AsyncQuery, Cache.TableName, Cache.GetRowLimit(), Cache.GetRowOffset(), Cache.Alias);
			if (TableSchema != null)
			{
				Cache.GetSchemas()[Cache.TableName] = TableSchema;
			}
		}
	}

	private TableQueryCache Cache => tableCache;

	private Func<IQuery, QueryResult<object>> SyncQuery => Cache.SyncQuery;

	private Func<IQuery, Task<QueryResult<object>>> AsyncQuery => Cache.AsyncQuery;

	/// <summary>
	/// Clearing the row cache after each setter is what makes the new sort, filter or error list
	/// reach the next row query.
	/// </summary>
	public void SetColumnSorts(ColumnSort[] columnSorts)
	{
		this.columnSorts = columnSorts;
		ClearRowCache();
	}

	public void SetErrorColumns(string[] errorColumns)
	{
		this.errorColumns = errorColumns;
		ClearRowCache();
	}

	/// <summary>
	/// May be called once per table; a second call throws even with the same values. The existing
	/// filter is rebuilt with the key comparison added.
	/// </summary>
	public void SetForeignKey(string columnName, string value)
	{
		if (foreignKeyColumnName != null)
		{
			throw new InvalidOperationException("Foreign Key Column name and value are already assigned.");
		}
		foreignKeyColumnName = columnName;
		foreignKeyValue = value;
		// The current combined filter is passed in, so an earlier filter is kept and nested inside
		// the new And expression.
		BuildColumnFilter(columnFilter);
		ClearRowCache();
	}

	/// <summary>
	/// Combines an optional filter and the foreign-key equality into one And expression. For filter
	/// F and key column "Id" = "7", the result is And(F, Id = 7). The key part is added only when
	/// both the column name and value are non-blank.
	/// </summary>
	private void BuildColumnFilter(ColumnFilterExpression filter)
	{
		List<ColumnFilterSubExpression> list = new List<ColumnFilterSubExpression>();
		if (filter != null)
		{
			list.Add(new ColumnFilterSubExpression
			{
				Expression = filter
			});
		}
		if (!string.IsNullOrWhiteSpace(foreignKeyColumnName) && !string.IsNullOrWhiteSpace(foreignKeyValue))
		{
			ColumnFilterSubExpression item = new ColumnFilterSubExpression
			{
				Comparison = new ColumnFilterComparison
				{
					ColumnName = foreignKeyColumnName,
					Value = foreignKeyValue,
					Comparison = ColumnValueComparison.Equal
				}
			};
			list.Add(item);
		}
		// With neither part present, the filter becomes null rather than an empty And.
		if (list.Count == 0)
		{
			columnFilter = null;
			return;
		}
		ColumnFilterExpression columnFilterExpression = new ColumnFilterExpression
		{
			Combinator = ColumnValueFilterCombinator.And,
			SubExpressions = list.ToArray()
		};
		columnFilter = columnFilterExpression;
	}

	public void SetColumnFilter(ColumnFilterExpression filter)
	{
		BuildColumnFilter(filter);
		ClearRowCache();
	}

	/// <summary>
	/// Owner flag Hidden turns on detail rows. Inner-join data is requested only when the owner has
	/// System and ResolveRow has enabled it. A null range is passed through to request every row.
	/// </summary>
	private IQuery<TableRowDataDTO> CreateRowQuery(TableRowRange rowRange)
	{
		return Cache.RowQueryFactory(Cache.TableName, rowRange, Cache.GetOwner().HasFlag(FileAttributeFlags.Hidden), Cache.GetOwner().HasFlag(FileAttributeFlags.System) && IncludeInnerJoinData, columnSorts, columnFilter, errorColumns, selectedColumns);
	}

	private bool IncludeInnerJoinData => includeInnerJoinData;

	/// <summary>
	/// Runs at most once per table. The existing slice is cleared in place rather than set to null,
	/// so callers holding that slice object keep reading the same instance.
	/// </summary>
	private void EnableInnerJoinData()
	{
		if (!includeInnerJoinData)
		{
			includeInnerJoinData = true;
			rowSlice?.Clear();
		}
	}

	/// <summary>
	/// Returns the freshest cached copy of a row, first switching on inner-join data in two cases.
	/// One is when the cache is in paging mode. The other is when the given row is the same
	/// instance as the cached one. The page is then refetched if needed, and the cached row is
	/// returned when its index lies before the slice's end index; otherwise the caller's row comes
	/// back unchanged.
	/// </summary>
	internal TableRowDataDTO ResolveRow(TableRowDataDTO row)
	{
		RowSlice slice = RowData;
		// The comparison is by reference, so an equal but separate DTO doesn't trigger the switch.
		if (!IncludeInnerJoinData && (Cache.GetIsEnabled() || row == slice.GetRow(row.RowIndex)))
		{
			EnableInnerJoinData();
		}
		EnsureRow(row.RowIndex);
		if (row.RowIndex < slice.GetEndIndex())
		{
			return slice.GetRow(row.RowIndex);
		}
		return row;
	}

	/// <summary>
	/// Drops the slice so the next access re-runs the first-page query with current sorts and
	/// filters.
	/// </summary>
	public void ClearRowCache()
	{
		rowSlice = null;
	}

	/// <summary>
	/// Synchronous access to the slice. It works when the sync query is set or the async query
	/// completes synchronously; otherwise it throws.
	/// </summary>
	private RowSlice RowData
	{
		get
		{
			Task<RowSlice> task = EnsureRowCacheAsync();
			if (task.IsCompleted)
			{
				return task.GetAwaiter().GetResult();
			}
			throw new InvalidOperationException("Cannot synchronously get view data over async path");
		}
	}

	/// <summary>
	/// Builds the slice once per cache lifetime. The first request asks for rows 0..PageSize-1,
	/// e.g. 0..99 with the default 100. Its TotalCount decides how the slice is sized.
	/// </summary>
	private async Task<RowSlice> EnsureRowCacheAsync()
	{
		if (rowSlice == null)
		{
			IQuery<TableRowDataDTO> query = CreateRowQuery(new TableRowRange
			{
				StartRow = 0,
				EndRow = PageSize - 1
			});
			QueryResult<TableRowDataDTO> queryResult = null;
			if (SyncQuery != null)
			{
				queryResult = QueryResultExtensions.InvokeAs<TableRowDataDTO>(SyncQuery, query);
			}
			else if (AsyncQuery != null)
			{
				queryResult = await QueryResultAsyncExtensions.InvokeAsync<TableRowDataDTO>(AsyncQuery, query);
			}
			// Without a total count the table can't be paged. Instead every row is requested with
			// a null range, and all of them are marked filled.
			if (queryResult == null || !queryResult.TotalCount.HasValue)
			{
				query = CreateRowQuery(null);
				TableRowDataDTO[] rows = null;
				if (SyncQuery != null)
				{
					rows = QueryResultExtensions.InvokeAs<TableRowDataDTO>(SyncQuery, query)?.Data;
				}
				else if (AsyncQuery != null)
				{
					rows = (await QueryResultAsyncExtensions.InvokeAsync<TableRowDataDTO>(AsyncQuery, query))?.Data;
				}
				int rowCount = rows?.Length ?? 0;
				// Each fetched row is marked filled, so PrefetchRowsAsync never issues a page
				// query against this slice.
				bool[] filled = new bool[rowCount];
				for (int j = 0; j < filled.Length; j++)
				{
					filled[j] = true;
				}
				rowSlice = new RowSlice(rows ?? Array.Empty<TableRowDataDTO>(), filled, rowCount);
			}
			else
			{
				int totalCount = queryResult.TotalCount.Value;
				int length = totalCount;
				// In paging mode the arrays hold one page rather than the whole table. For
				// TotalCount 20000 and PageSize 5000, the arrays are 5000 long, while the slice is
				// still given 20000 as its total.
				if (Cache.GetIsEnabled())
				{
					length = PageSize;
				}
				bool[] filledRows = new bool[length];
				TableRowDataDTO[] pageRows = new TableRowDataDTO[length];
				if (queryResult.Data != null)
				{
					for (int i = 0; i < queryResult.Data.Length; i++)
					{
						pageRows[i] = queryResult.Data[i];
						filledRows[i] = true;
					}
				}
				// Only the first page's rows are marked filled. For TotalCount 1234 with page size
				// 100, rows 100..1233 stay unfilled until a read triggers FetchPageAsync.
				rowSlice = new RowSlice(pageRows, filledRows, totalCount);
			}
		}
		return rowSlice;
	}

	/// <summary>
	/// A non-null pageSizeOverride wins over DefaultPageSize, including zero, which would make
	/// FetchPageAsync divide by zero.
	/// </summary>
	private int PageSize
	{
		get
		{
			int? num = pageSizeOverride;
			if (!num.HasValue)
			{
				return DefaultPageSize;
			}
			return num.GetValueOrDefault();
		}
	}

	/// <summary>
	/// 5000 rows per page when the cache is in paging mode, otherwise 100.
	/// </summary>
	private int DefaultPageSize
	{
		get
		{
			if (!Cache.GetIsEnabled())
			{
				return 100;
			}
			return 5000;
		}
	}

	/// <summary>
	/// Blocks the calling thread until the containing page is loaded; with only an async query,
	/// this blocks on it.
	/// </summary>
	private void EnsureRow(int rowIndex)
	{
		PrefetchRowsAsync(rowIndex, runSynchronously: true).GetAwaiter().GetResult();
	}

	/// <summary>
	/// Streams rows from startIndex through endIndex inclusive, loading pages as it goes. A null
	/// endIndex runs to the last row, and an empty slice yields nothing. The slice captured at the
	/// start is the one read throughout.
	/// </summary>
	public async IAsyncEnumerator<TableRowDataDTO> GetRowsAsync(int startIndex, int? endIndex)
	{
		RowSlice slice = await EnsureRowCacheAsync();
		int rowCount = slice.HasRows() ? slice.GetOffset() : 0;
		for (int index = startIndex; index <= (endIndex ?? (rowCount - 1)); index++)
		{
			await PrefetchRowsAsync(index, runSynchronously: false);
			yield return slice.GetRow(index);
		}
	}

	private async Task PrefetchRowsAsync(int rowIndex, bool runSynchronously = false)
	{
		RowSlice slice;
		if (runSynchronously)
		{
			slice = EnsureRowCacheAsync().GetAwaiter().GetResult();
		}
		else
		{
			slice = await EnsureRowCacheAsync();
		}
		// Out-of-range indexes and rows already filled are ignored, so repeated reads within one
		// page cost a single query.
		if (rowIndex >= 0 && rowIndex < slice.GetOffset() && !slice.IsFilled(rowIndex))
		{
			if (runSynchronously)
			{
				FetchPageAsync(rowIndex, runSynchronously: true).GetAwaiter().GetResult();
			}
			else
			{
				await FetchPageAsync(rowIndex);
			}
		}
	}

	/// <summary>
	/// Fetches the whole page containing rowIndex and writes its rows into the slice. In paging
	/// mode the slice is cleared and repositioned first, so it holds only this page. Returns the
	/// raw result, or an empty result when no query ran.
	/// </summary>
	private async Task<QueryResult<TableRowDataDTO>> FetchPageAsync(int rowIndex, bool runSynchronously = false)
	{
		// Integer division rounds down to a page boundary. With PageSize 100 and rowIndex 250,
		// pageStart is 200, and the request covers rows 200..299.
		int pageStart = rowIndex / PageSize * PageSize;
		IQuery<TableRowDataDTO> query = CreateRowQuery(new TableRowRange
		{
			StartRow = pageStart,
			EndRow = pageStart + PageSize - 1
		});
		QueryResult<TableRowDataDTO> queryResult = null;
		// The synchronous path uses SyncQuery, and with only an async query waits for that one.
		if (runSynchronously)
		{
			if (SyncQuery != null)
			{
				queryResult = QueryResultExtensions.InvokeAs<TableRowDataDTO>(SyncQuery, query);
			}
			else if (AsyncQuery != null)
			{
				queryResult = QueryResultAsyncExtensions.InvokeAsync<TableRowDataDTO>(AsyncQuery, query).GetAwaiter().GetResult();
			}
		}
		else if (AsyncQuery != null)
		{
			queryResult = await QueryResultAsyncExtensions.InvokeAsync<TableRowDataDTO>(AsyncQuery, query);
		}
		// Clearing happens even if the query returned no data, which leaves the paging-mode slice
		// empty.
		if (Cache.GetIsEnabled())
		{
			(await EnsureRowCacheAsync()).Clear();
		}
		if (queryResult?.Data != null)
		{
			if (Cache.GetIsEnabled())
			{
				(await EnsureRowCacheAsync()).SetPosition(pageStart);
			}
			for (int i = 0; i < queryResult.Data.Length; i++)
			{
				int targetIndex = i + pageStart;
				// Rows past the slice's end index are dropped, so a result longer than expected
				// never writes outside the arrays.
				if (targetIndex < (await EnsureRowCacheAsync()).GetEndIndex())
				{
					(await EnsureRowCacheAsync()).SetRow(targetIndex, queryResult.Data[i]);
				}
			}
		}
		// Callers always get a non-null result; an empty one has null data, count and status.
		return queryResult ?? new QueryResult<TableRowDataDTO>((TableRowDataDTO[])null, default(int?), default(RequestStatus?));
	}

	/// <summary>
	/// The row count is read once here; an empty slice yields an enumerator that stops immediately.
	/// </summary>
	public IEnumerator<TableRowDataDTO> GetEnumerator()
	{
		return new TableRowEnumerator(this, RowData.HasRows() ? RowData.GetOffset() : 0);
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	/// <summary>
	/// Awaits the slice, so it is usable on the async-only path where Count would throw.
	/// </summary>
	public async Task<int> CountAsync()
	{
		return (await EnsureRowCacheAsync()).GetOffset();
	}

	/// <summary>
	/// Returns the first schema in the result, or null when the result or its data is null or
	/// empty.
	/// </summary>
	private static TableSchemaDTO FetchSchema(Func<IQuery, QueryResult<object>> queryFunc, string tableName, int? modelId, int? experimentRunId, string publishedResultsId)
	{
		QueryResult<TableSchemaDTO> queryResult = QueryResultExtensions.InvokeAs<TableSchemaDTO>(queryFunc, new GetModelTableSchema
		{
			TableName = tableName,
			ModelId = modelId,
			ExperimentRunId = experimentRunId,
			PublishedResultsId = publishedResultsId
		});
		if (queryResult == null)
		{
			return null;
		}
		TableSchemaDTO[] data = queryResult.Data;
		if (data == null)
		{
			return null;
		}
		return data.FirstOrDefault();
	}

	private static async Task<TableSchemaDTO> FetchSchemaAsync(Func<IQuery, Task<QueryResult<object>>> queryFuncAsync, string tableName, int? modelId, int? experimentRunId, string publishedResultsId)
	{
		QueryResult<TableSchemaDTO> queryResult = await QueryResultAsyncExtensions.InvokeAsync<TableSchemaDTO>(queryFuncAsync, new GetModelTableSchema
		{
			TableName = tableName,
			ModelId = modelId,
			ExperimentRunId = experimentRunId,
			PublishedResultsId = publishedResultsId
		});
		return queryResult?.Data?.FirstOrDefault();
	}

	/// <summary>
	/// Builds the bindable columns for one table from its schema, with owner flags choosing which
	/// groups appear. A null schema yields an empty collection. The table passed in is used only
	/// for joined-column descriptors.
	/// </summary>
	private static PropertyDescriptorCollection CreatePropertyDescriptors(QueryTable table, TableSchemaDTO tableSchema, TableQueryCache cache, List<string> innerJoinExcludeTableNames)
	{
		if (tableSchema == null)
		{
			return new PropertyDescriptorCollection(Array.Empty<PropertyDescriptor>());
		}
		List<PropertyDescriptor> list = new List<PropertyDescriptor>();
		// Under Archived, columns and states marked OperationalPlanningHidden are left out;
		// without it, all are shown.
		bool flag = cache.GetOwner().HasFlag(FileAttributeFlags.Archived);
		// A row-number column is put first whenever a caption is set.
		if (cache.Caption != null)
		{
			list.Add(new RowNumberDescriptor(cache.Caption));
		}
		TableColumnSchemaDTO[] columnSchemas = tableSchema.ColumnSchemas;
		foreach (TableColumnSchemaDTO tableColumnSchemaDTO in columnSchemas)
		{
			if (!flag || !tableColumnSchemaDTO.OperationalPlanningHidden)
			{
				list.Add(new PropertyColumnDescriptor(tableColumnSchemaDTO));
			}
		}
		TableStateSchemaDTO[] stateSchemas = tableSchema.StateSchemas;
		foreach (TableStateSchemaDTO tableStateSchemaDTO in stateSchemas)
		{
			if (!flag || !tableStateSchemaDTO.OperationalPlanningHidden)
			{
				list.Add(new StateDescriptor(tableStateSchemaDTO));
			}
		}
		// Each target contributes four descriptors in a fixed order: value, status, expected and
		// within-bounds.
		if (cache.GetOwner().HasFlag(FileAttributeFlags.ReadOnly))
		{
			TableTargetSchemaDTO[] targetSchemas = tableSchema.TargetSchemas;
			foreach (TableTargetSchemaDTO tableTargetSchemaDTO in targetSchemas)
			{
				list.Add(new TableTargetValueProperty(tableTargetSchemaDTO));
				list.Add(new TargetStatusDescriptor(tableTargetSchemaDTO));
				list.Add(new TableTargetExpectedProperty(tableTargetSchemaDTO));
				list.Add(new TableTargetWithinBoundsProperty(tableTargetSchemaDTO));
			}
		}
		if (cache.GetOwner().HasFlag(FileAttributeFlags.System))
		{
			TableColumnSchemaDTO[] innerJoinColumnSchemas = tableSchema.InnerJoinColumnSchemas;
			foreach (TableColumnSchemaDTO tableColumnSchemaDTO2 in innerJoinColumnSchemas)
			{
				// The table part of a joined column name is the text before the first dot. A name
				// like "Orders.Total" is skipped when "Orders" is in the exclusion list, and a
				// null list excludes nothing.
				if (innerJoinExcludeTableNames?.Contains(tableColumnSchemaDTO2.Name.Split('.')[0]) != true)
				{
					list.Add(new JoinedColumnDescriptor(table, tableColumnSchemaDTO2));
				}
			}
		}
		TableColumnIncomingRelationSchemaDTO[] columnIncomingRelationSchemas = tableSchema.ColumnIncomingRelationSchemas;
		foreach (TableColumnIncomingRelationSchemaDTO incomingRelation in columnIncomingRelationSchemas)
		{
			string text = incomingRelation.FromTableName;
			string text2 = text;
			// When two relations come from one table, names gain the source column. Relations from
			// "Orders" via "A" and "B" become "Orders_A" and "Orders_B", shown as "Orders (A)" and
			// "Orders (B)"; a single relation stays "Orders".
			if (tableSchema.ColumnIncomingRelationSchemas.Count(relation => relation.FromTableName == incomingRelation.FromTableName) > 1)
			{
				text = incomingRelation.FromTableName + "_" + incomingRelation.FromColumnName;
				text2 = incomingRelation.FromTableName + " (" + incomingRelation.FromColumnName + ")";
			}
			// Without the Hidden flag, each relation still gets a column, but as a placeholder
			// with the same name and display text.
			if (cache.GetOwner().HasFlag(FileAttributeFlags.Hidden))
			{
				list.Add(new IncomingRelationDescriptor(incomingRelation, text, text2, cache));
			}
			else
			{
				list.Add(new PlaceholderDescriptor(text, text2));
			}
		}
		TableStateIncomingRelationSchemaDTO[] stateIncomingRelationSchemas = tableSchema.StateIncomingRelationSchemas;
		foreach (TableStateIncomingRelationSchemaDTO incomingRelation2 in stateIncomingRelationSchemas)
		{
			string text3 = incomingRelation2.FromTableName;
			string text4 = text3;
			if (tableSchema.StateIncomingRelationSchemas.Count(relation => relation.FromTableName == incomingRelation2.FromTableName) > 1)
			{
				text3 = incomingRelation2.FromTableName + "_" + incomingRelation2.FromStateName;
				text4 = incomingRelation2.FromTableName + " (" + incomingRelation2.FromStateName + ")";
			}
			if (cache.GetOwner().HasFlag(FileAttributeFlags.Hidden))
			{
				list.Add(new IncomingStateRelationDescriptor(incomingRelation2, text3, text4, cache));
			}
			else
			{
				list.Add(new PlaceholderDescriptor(text3, text4));
			}
		}
		return new PropertyDescriptorCollection(list.ToArray());
	}

	/// <summary>
	/// With no accessors, returns this table's columns. Otherwise, it follows relation descriptors
	/// from this table to the last related table and describes that table.
	/// </summary>
	public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
	{
		if (listAccessors == null || listAccessors.Length == 0)
		{
			return CreatePropertyDescriptors(this, TableSchema, Cache, null);
		}
		// The chain starts with this table's own name and also serves as the exclusion list, so
		// joined columns back to any table on the path are skipped.
		List<string> list = new List<string>();
		list.Add(Cache.TableName);
		foreach (PropertyDescriptor propertyDescriptor in listAccessors)
		{
			if (propertyDescriptor is IncomingRelationDescriptor incomingRelation)
			{
				list.Add(incomingRelation.GetRelationSchema().FromTableName);
				continue;
			}
			if (propertyDescriptor is IncomingStateRelationDescriptor stateRelation)
			{
				list.Add(stateRelation.GetRelationSchema().FromTableName);
			}
		}
		// A count of one means no accessor was a relation descriptor, and an empty collection is
		// returned.
		if (list.Count > 1)
		{
			string text = list.Last();
			if (!Cache.GetSchemas().TryGetValue(text, out var value))
			{
				if (SyncQuery != null)
				{
					value = FetchSchema(SyncQuery, text, Cache.GetRowLimit(), Cache.GetRowOffset(), Cache.Alias);
				}
				else if (AsyncQuery != null)
				{
					value = FetchSchemaAsync(AsyncQuery, text, Cache.GetRowLimit(), Cache.GetRowOffset(), Cache.Alias).GetAwaiter().GetResult();
				}
			}
			if (value != null)
			{
				// The related table's columns are built against a cache clone renamed to that
				// table and the table the cache returns for that name.
				TableQueryCache cache = Cache.CloneWithName(text);
				return CreatePropertyDescriptors(Cache.GetTable(text), value, cache, list);
			}
		}
		return new PropertyDescriptorCollection(Array.Empty<PropertyDescriptor>());
	}

	/// <summary>
	/// Always the empty string, whatever accessors are passed.
	/// </summary>
	public string GetListName(PropertyDescriptor[] listAccessors)
	{
		return string.Empty;
	}

	/// <summary>
	/// Builds a sync table over a published result set with Hidden and System flags, so detail rows
	/// and inner-join columns are available. The model id goes into the row-limit slot and the
	/// published id into Alias, which is where LoadSchema reads them.
	/// </summary>
	public static QueryTable CreateForPublishedTable(Func<IQuery, QueryResult<object>> queryFunc, string publishedResultsId, int modelId, string tableName)
	{
		// A leading "Table." prefix is removed, so "Table.Orders" and "Orders" address the same
		// table and schema dictionary entry.
		if (tableName.StartsWith("Table."))
		{
			tableName = tableName.Substring("Table.".Length);
		}
		TableQueryCache cache = new TableQueryCache();
		cache.SetRowLimit(modelId);
		cache.Alias = publishedResultsId;
		cache.TableName = tableName;
		cache.SyncQuery = queryFunc;
		cache.SetOwner(FileAttributeFlags.Hidden | FileAttributeFlags.System);
		// Error columns and selected columns given to the factory are not placed on this query,
		// and errors are always excluded.
		cache.RowQueryFactory = (rowTableName, rowRange, detailRows, innerJoinData, sort, filter, rowErrorColumns, rowSelectedColumns) => new GetPublishedPlanRunTableRowData
		{
			PublishedResultsId = publishedResultsId,
			TableName = rowTableName,
			RowRange = rowRange,
			ColumnSorts = sort,
			Filter = filter,
			IncludeDetailRows = detailRows,
			IncludeInnerJoinData = innerJoinData,
			ExcludeErrors = true
		};
		return Create(queryFunc, cache);
	}

	/// <summary>
	/// Like CreateForPublishedTable, but keyed by experiment run id in the row-offset slot and
	/// scenario name; the flag parameter is not read.
	/// </summary>
	public static QueryTable CreateForExperimentRunTable(Func<IQuery, QueryResult<object>> queryFunc, int experimentRunId, string scenarioName, string tableName, bool flag = false)
	{
		if (tableName.StartsWith("Table."))
		{
			tableName = tableName.Substring("Table.".Length);
		}
		TableQueryCache cache = new TableQueryCache();
		cache.SetRowOffset(experimentRunId);
		cache.TableName = tableName;
		cache.SetOwner(FileAttributeFlags.Hidden | FileAttributeFlags.System);
		cache.RowQueryFactory = (rowTableName, rowRange, detailRows, innerJoinData, sort, filter, rowErrorColumns, rowSelectedColumns) => new GetExperimentRunTableRowData
		{
			ExperimentRunId = experimentRunId,
			ScenarioName = scenarioName,
			TableName = rowTableName,
			RowRange = rowRange,
			ColumnSorts = sort,
			Filter = filter,
			IncludeDetailRows = detailRows,
			IncludeInnerJoinData = innerJoinData,
			ExcludeErrors = true
		};
		return Create(queryFunc, cache);
	}

	/// <summary>
	/// The join variants use ReadOnly and System flags and turn on paging mode. The table then
	/// keeps one page at a time with 5000-row pages, and target descriptors are added to its
	/// columns.
	/// </summary>
	public static QueryTable CreateForPublishedJoin(Func<IQuery, QueryResult<object>> queryFunc, string publishedResultsId, string tableName)
	{
		if (tableName.StartsWith("Table."))
		{
			tableName = tableName.Substring("Table.".Length);
		}
		TableQueryCache cache = new TableQueryCache
		{
			Alias = publishedResultsId,
			TableName = tableName
		};
		cache.SetOwner(FileAttributeFlags.ReadOnly | FileAttributeFlags.System);
		cache.SetIsEnabled(true);
		cache.RowQueryFactory = (rowTableName, rowRange, detailRows, innerJoinData, sort, filter, rowErrorColumns, rowSelectedColumns) => new GetPublishedPlanRunTableRowData
		{
			PublishedResultsId = publishedResultsId,
			TableName = rowTableName,
			RowRange = rowRange,
			ColumnSorts = sort,
			Filter = filter,
			IncludeDetailRows = detailRows,
			IncludeInnerJoinData = innerJoinData,
			ExcludeErrors = true
		};
		return Create(queryFunc, cache);
	}

	public static QueryTable CreateForExperimentRunJoin(Func<IQuery, QueryResult<object>> queryFunc, int experimentRunId, string scenarioName, string tableName)
	{
		if (tableName.StartsWith("Table."))
		{
			tableName = tableName.Substring("Table.".Length);
		}
		TableQueryCache cache = new TableQueryCache();
		cache.SetRowOffset(experimentRunId);
		cache.TableName = tableName;
		cache.SetOwner(FileAttributeFlags.ReadOnly | FileAttributeFlags.System);
		cache.SetIsEnabled(true);
		cache.RowQueryFactory = (rowTableName, rowRange, detailRows, innerJoinData, sort, filter, rowErrorColumns, rowSelectedColumns) => new GetExperimentRunTableRowData
		{
			ExperimentRunId = experimentRunId,
			ScenarioName = scenarioName,
			TableName = rowTableName,
			RowRange = rowRange,
			ColumnSorts = sort,
			Filter = filter,
			IncludeDetailRows = detailRows,
			IncludeInnerJoinData = innerJoinData,
			ExcludeErrors = true
		};
		return Create(queryFunc, cache);
	}

	/// <summary>
	/// Detail tables carry Hidden, ReadOnly and Archived, so planning-hidden columns are dropped
	/// and target columns are added. The "Table." prefix is not stripped here.
	/// </summary>
	public static QueryTable CreateForPublishedDetail(Func<IQuery, QueryResult<object>> queryFunc, string publishedResultsId, int modelId, string tableName)
	{
		TableQueryCache cache = new TableQueryCache();
		cache.SetRowLimit(modelId);
		cache.TableName = tableName;
		cache.SetOwner(FileAttributeFlags.Hidden | FileAttributeFlags.ReadOnly | FileAttributeFlags.Archived);
		cache.RowQueryFactory = (rowTableName, rowRange, detailRows, innerJoinData, sort, filter, rowErrorColumns, rowSelectedColumns) => new GetPublishedPlanRunTableRowData
		{
			PublishedResultsId = publishedResultsId,
			TableName = rowTableName,
			RowRange = rowRange,
			ColumnSorts = sort,
			Filter = filter,
			IncludeDetailRows = detailRows,
			IncludeInnerJoinData = innerJoinData
		};
		return Create(queryFunc, cache);
	}

	/// <summary>
	/// Async variant of the published detail table. A non-null key column name becomes the caption,
	/// which adds a leading row-number column.
	/// </summary>
	public static async Task<QueryTable> CreateForPublishedKeyed(Func<IQuery, Task<QueryResult<object>>> queryFuncAsync, string publishedResultsId, int modelId, string tableName, string rowKeyColumnName = null)
	{
		TableQueryCache cache = new TableQueryCache();
		cache.SetRowLimit(modelId);
		cache.TableName = tableName;
		cache.SetOwner(FileAttributeFlags.Hidden | FileAttributeFlags.ReadOnly | FileAttributeFlags.Archived);
		cache.RowQueryFactory = (rowTableName, rowRange, detailRows, innerJoinData, sort, filter, rowErrorColumns, rowSelectedColumns) => new GetPublishedPlanRunTableRowData
		{
			PublishedResultsId = publishedResultsId,
			TableName = rowTableName,
			RowRange = rowRange,
			ColumnSorts = sort,
			Filter = filter,
			IncludeDetailRows = detailRows,
			IncludeInnerJoinData = innerJoinData
		};
		// Set before CreateAsync, so the caption is in place when descriptors are first requested.
		cache.Caption = rowKeyColumnName;
		return await CreateAsync(queryFuncAsync, cache, null, null);
	}

	/// <summary>
	/// The cache's SyncQuery set here is set again by the constructor with the same function.
	/// </summary>
	public static QueryTable CreateForExperimentRunDetail(Func<IQuery, QueryResult<object>> queryFunc, int experimentRunId, string scenarioName, string tableName, string rowKeyColumnName = null)
	{
		TableQueryCache cache = new TableQueryCache();
		cache.SetRowOffset(experimentRunId);
		cache.TableName = tableName;
		cache.SyncQuery = queryFunc;
		cache.SetOwner(FileAttributeFlags.Hidden | FileAttributeFlags.ReadOnly | FileAttributeFlags.Archived);
		cache.RowQueryFactory = (rowTableName, rowRange, detailRows, innerJoinData, sort, filter, rowErrorColumns, rowSelectedColumns) => new GetExperimentRunTableRowData
		{
			ExperimentRunId = experimentRunId,
			ScenarioName = scenarioName,
			TableName = rowTableName,
			RowRange = rowRange,
			ColumnSorts = sort,
			Filter = filter,
			IncludeDetailRows = detailRows,
			IncludeInnerJoinData = innerJoinData
		};
		cache.Caption = rowKeyColumnName;
		return Create(queryFunc, cache);
	}

	public static async Task<QueryTable> CreateForExperimentRunDetail(Func<IQuery, Task<QueryResult<object>>> queryFuncAsync, int experimentRunId, string scenarioName, string tableName, string rowKeyColumnName = null)
	{
		TableQueryCache cache = new TableQueryCache();
		cache.SetRowOffset(experimentRunId);
		cache.TableName = tableName;
		cache.AsyncQuery = queryFuncAsync;
		cache.SetOwner(FileAttributeFlags.Hidden | FileAttributeFlags.ReadOnly | FileAttributeFlags.Archived);
		// Of the factories here, only this one forwards the error column list given by
		// SetErrorColumns into the row query.
		cache.RowQueryFactory = (rowTableName, rowRange, detailRows, innerJoinData, sort, filter, rowErrorColumns, rowSelectedColumns) => new GetExperimentRunTableRowData
		{
			ExperimentRunId = experimentRunId,
			ScenarioName = scenarioName,
			TableName = rowTableName,
			RowRange = rowRange,
			ColumnSorts = sort,
			Filter = filter,
			IncludeDetailRows = detailRows,
			IncludeInnerJoinData = innerJoinData,
			ErrorColumns = rowErrorColumns
		};
		cache.Caption = rowKeyColumnName;
		return await CreateAsync(queryFuncAsync, cache, null, null);
	}

	/// <summary>
	/// Short overloads that forward unchanged to Create, CreateAsync and the two join factories.
	/// </summary>
	public static QueryTable A(Func<IQuery, QueryResult<object>> queryFunc, TableQueryCache cache) => Create(queryFunc, cache);

	public static Task<QueryTable> A(Func<IQuery, Task<QueryResult<object>>> queryFuncAsync, TableQueryCache cache, ColumnFilterExpression filter, string[] selectedColumns) => CreateAsync(queryFuncAsync, cache, filter, selectedColumns);

	public static QueryTable A(Func<IQuery, QueryResult<object>> queryFunc, string publishedResultsId, string tableName) => CreateForPublishedJoin(queryFunc, publishedResultsId, tableName);

	public static QueryTable A(Func<IQuery, QueryResult<object>> queryFunc, int experimentRunId, string scenarioName, string tableName) => CreateForExperimentRunJoin(queryFunc, experimentRunId, scenarioName, tableName);

	/// <summary>
	/// Forwards to ResolveRow.
	/// </summary>
	internal TableRowDataDTO A(TableRowDataDTO row) => ResolveRow(row);

	/// <summary>
	/// The list is read-only; this and every other IList and ICollection mutator or lookup below
	/// throws NotSupportedException.
	/// </summary>
	public int Add(object value)
	{
		throw new NotSupportedException();
	}

	public void Clear()
	{
		throw new NotSupportedException();
	}

	public bool Contains(object value)
	{
		throw new NotSupportedException();
	}

	public int IndexOf(object value)
	{
		throw new NotSupportedException();
	}

	public void Insert(int index, object value)
	{
		throw new NotSupportedException();
	}

	public void Remove(object value)
	{
		throw new NotSupportedException();
	}

	public void RemoveAt(int index)
	{
		throw new NotSupportedException();
	}

	/// <summary>
	/// Copying out is not supported either; enumerate or use the indexer instead.
	/// </summary>
	public void CopyTo(Array array, int index)
	{
		throw new NotSupportedException();
	}
}
