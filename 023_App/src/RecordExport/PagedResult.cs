/*
 * Holds one page of items, an optional total count and an optional resource that Dispose releases.
 */
using System;
using System.Reflection;

namespace RecordExport
{
	internal class PagedResult<TItem> : IDisposable
	{
		/// <summary>
		/// May be null; Dispose then does nothing.
		/// </summary>
		private readonly IDisposable _disposable;

		private readonly TItem[] _items;

		private readonly int? _totalCount;

		public PagedResult(TItem[] items, int? totalCount, IDisposable disposable)
		{
			this._items = items;
			this._totalCount = totalCount;
			this._disposable = disposable;
		}

		public TItem[] GetItems()
		{
			return this._items;
		}

		public int? GetTotalCount()
		{
			return this._totalCount;
		}

		public void Dispose()
		{
			IDisposable disposable = this._disposable;
			if (disposable != null)
			{
				disposable.Dispose();
			}
		}

		[Obfuscation(Exclude=true)]
		public PagedResult<object> AsUntyped()
		{
			// Null items give an empty array, not null, so untyped callers never see null items.
			object[] instance = new object[this.GetItems()?.Length ?? 0];
			for (int index = 0; index < this.GetItems()?.Length; index++)
			{
				instance[index] = this.GetItems()[index];
			}
			// The same disposable is passed on, so disposing either result releases it.
			return new PagedResult<object>(instance, this.GetTotalCount(), this._disposable);
		}
	}
}
