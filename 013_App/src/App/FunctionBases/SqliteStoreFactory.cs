/*
 * Creates SqliteDbStore instances, each on its own temp .sqlite file, and tracks them through weak
 * references under a lock so the factory does not keep stores alive. A store removes itself
 * through Unregister when disposed or finalized, and that call also releases its temp file.
 * Dispose clears the connection pool of each store still alive, then disposes the temp-file
 * manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using App.Elements;
using Constraints;

namespace App.FunctionBases;

internal class SqliteStoreFactory : ITempDbStoreFactory, IDisposable
{
	readonly SqliteTempFiles tempFiles;
	readonly bool? pooling;
	readonly int chunkSize;
	readonly object syncRoot = new();
	readonly List<WeakReference<SqliteDbStore>> stores = [];

	public SqliteStoreFactory(int chunkSize, string tempDir, bool? pooling)
	{
		this.chunkSize = chunkSize;
		this.pooling = pooling;
		// Stale files in tempDir are deleted here, before any store is created.
		this.tempFiles = SqliteTempFiles.Create(tempDir);
	}

	internal SqliteTempFiles GetTempFiles() => this.tempFiles;
	internal bool? GetPooling() => this.pooling;

	public ITempDbStore CreateTempDbStore()
	{
		SqliteDbStore store = SqliteDbStore.Open2(this);
		lock (this.syncRoot)
		{
			this.stores.Add(new WeakReference<SqliteDbStore>(store));
		}
		return store;
	}

	public ITempDbStore CreateTempDbStoreFromStream(Stream inStream)
	{
		SqliteDbStore store = SqliteDbStore.OpenFromStream(this, inStream);
		lock (this.syncRoot)
		{
			this.stores.Add(new WeakReference<SqliteDbStore>(store));
		}
		return store;
	}

	internal void Unregister(SqliteDbStore store)
	{
		lock (this.syncRoot)
		{
			for (int i = 0; i < this.stores.Count; ++i)
			{
				// Dead weak references are skipped, not pruned; only the first match is removed,
				// and the temp file below is released even when no entry matched.
				if (this.stores[i].TryGetTarget(out SqliteDbStore storeInList) && storeInList is not null && ReferenceEquals(storeInList, store))
				{
					this.stores.RemoveAt(i);
					break;
				}
			}
		}
		this.GetTempFiles().ReleaseTempFile(store.GetFilePath());
	}

	public string PreferredFileExtension => ".sqlite";

	public void Dispose()
	{
		lock (this.syncRoot)
		{
			foreach (WeakReference<SqliteDbStore> reference in this.stores)
			{
				if (reference.TryGetTarget(out SqliteDbStore store) && store is not null)
					store.ClearConnectionPool();
			}
			this.stores.Clear();
		}
		this.GetTempFiles().Dispose();
	}

	public int GetChunkSize() => this.chunkSize;
}
