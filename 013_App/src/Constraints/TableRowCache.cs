/*
 * Caches table rows in pages for SqliteDbStore. TableRowCache keeps up to 100 RowChunk snapshots
 * in an LRU keyed by table name, and each RowChunk holds one 256-row page loaded through
 * SqliteDbStore.QueryRows. A read outside the current page replaces it with the page containing
 * the requested row.
 */
using System;
using System.Collections.Generic;
using App.FunctionBases;
using Resources;

namespace Constraints;

internal class TableRowCache
{
	const int CacheCapacity = 100;
	internal const int PageSize = 1 << 8;

	readonly LruCache<string, RowChunk> snapshots = new LruCache<string, RowChunk>(CacheCapacity);
	LruCache<string, RowChunk> GetSnapshots() => this.snapshots;

	internal object[] GetRowValues(int row, Func<Microsoft.Data.Sqlite.SqliteConnection> conFactory, string table, Func<ColumnDefinition[]> getColumns)
	{
		if (!this.GetSnapshots().TryGetValue(table, out RowChunk snapshot))
		{
			// getColumns is invoked only when a snapshot is created; the columns stay fixed for
			// its life, which is why schema changes call Invalidate with removeSnapshot.
			snapshot = new RowChunk(table, getColumns.Invoke());
			this.GetSnapshots().Set(table, snapshot);
		}
		return snapshot.GetRow(row, conFactory);
	}

	internal void Invalidate(string table, bool removeSnapshot = false)
	{
		// Reset keeps the snapshot and its columns but empties the page, forcing a reload on the
		// next read.
		if (this.GetSnapshots().TryGetValue(table, out RowChunk snapshot))
			snapshot.Reset();
		if (removeSnapshot)
			this.GetSnapshots().Remove(table);
	}
}

internal class RowChunk(string tableName, ColumnDefinition[] columns)
{
	readonly string tableName = tableName;
	readonly ColumnDefinition[] columns = columns;
	string GetTableName() => this.tableName;
	ColumnDefinition[] GetColumns() => this.columns;
	internal int GetChunkStart() => this.chunkStart;
	void SetChunkStart(int value) => this.chunkStart = value;
	int chunkStart = -1;
	readonly List<object[]> rows = new List<object[]>(TableRowCache.PageSize);
	List<object[]> Rows => this.rows;

	internal object[] GetRow(int row, Func<Microsoft.Data.Sqlite.SqliteConnection> conFactory)
	{
		// The initial chunkStart of -1 with no rows makes the first read always load.
		if (row < this.GetChunkStart() || row >= this.GetChunkStart() + Rows.Count)
		{
			// Pages are aligned to PageSize; e.g. row 600 gives 600 / 256 = 2, so rows 512 to 767
			// are loaded.
			this.SetChunkStart((row / TableRowCache.PageSize) * TableRowCache.PageSize);
			Rows.Clear();
			var newRows = SqliteDbStore.QueryRows(conFactory, this.GetTableName(), this.GetChunkStart(), TableRowCache.PageSize, this.GetColumns());
			if (newRows is not null)
				Rows.AddRange(newRows);
		}

		int index = row - this.GetChunkStart();
		// A row past the table's end leaves a short or empty page and returns null; because the
		// range check then fails again, each such read reloads the page.
		if (index >= 0 && index < Rows.Count)
			return Rows[index];

		return null;
	}

	internal void Reset()
	{
		this.SetChunkStart(-1);
		Rows.Clear();
	}
}
