/*
 * Maps integer indices to ItemCollection entries. Indices below the threshold live in fixed-size
 * array pages that are added on demand, and higher ones go in a dictionary.
 */
namespace App.Interop
{
	class SparseLayerList
	{
		private const int PageSize = 4092;
		/// <summary>
		/// Equals 1024 pages of 4092, so the paged part never exceeds 1024 pages.
		/// </summary>
		private const int OverflowThreshold = 4190208;
		private readonly System.Collections.Generic.List<ItemCollection[]> pages = new System.Collections.Generic.List<ItemCollection[]>();
		private readonly System.Collections.Generic.Dictionary<int, ItemCollection> overflow = new System.Collections.Generic.Dictionary<int, ItemCollection>();

		private ItemCollection[] GetPage(int index, out int offset)
		{
			// Example: index 5000 gives page 1 (5000 / 4092) and offset 908; every page up to it
			// is allocated, even by a read through GetAt.
			var pageIndex = index / PageSize;
			while (pages.Count < pageIndex + 1)
			{
				pages.Add(new ItemCollection[PageSize]);
			}
			offset = index % PageSize;
			return pages[pageIndex];
		}

		public void SetAt(int index, ItemCollection collection)
		{
			if (index >= OverflowThreshold)
			{
				overflow[index] = collection;
			}
			else
			{
				int offset;
				var page = GetPage(index, out offset);
				page[offset] = collection;
			}
		}

		public ItemCollection GetAt(int index)
		{
			if (index >= OverflowThreshold)
			{
				// Missing overflow indices read as null, like empty page slots.
				if (overflow.TryGetValue(index, out ItemCollection collection))
				{
					return collection;
				}
				return null;
			}
			else
			{
				int offset;
				var page = GetPage(index, out offset);
				return page[offset];
			}
		}

		public void Clear()
		{
			pages.Clear();
			overflow.Clear();
		}
	}
}
