/*
 * Maps integer keys to entity timelines. Keys below 4,190,208 (1024 blocks of 4092) sit in fixed
 * arrays that are allocated as needed, and larger keys go into a dictionary.
 */
using System;
using System.Collections.Generic;

namespace Annotations
{
	internal class ItemIndex
	{
		private const Int32 BlockSize = 4092;

		private const Int32 DirectLimit = 4190208;

		private readonly List<EntityTimeline[]> blocks = new List<EntityTimeline[]>();

		private readonly Dictionary<Int32, EntityTimeline> overflow = new Dictionary<Int32, EntityTimeline>();

		/// <summary>
		/// Adds empty blocks up to the one needed, so even a read grows the list; key 5000 lands in
		/// block 1, slot 908. A negative key ends in an out-of-range exception.
		/// </summary>
		private EntityTimeline[] GetBlock(Int32 index, out Int32 subIndex)
		{
			Int32 mainIndex = index / BlockSize;
			while (blocks.Count < mainIndex + 1)
			{
				blocks.Add(new EntityTimeline[BlockSize]);
			}

			subIndex = index % BlockSize;

			return blocks[mainIndex];
		}

		public void SetItem(Int32 index, EntityTimeline o)
		{
			if (index >= DirectLimit)
			{
				overflow[index] = o;
				return;
			}

			Int32 subIndex;
			EntityTimeline[] sub = GetBlock(index, out subIndex);
			sub[subIndex] = o;
		}

		public EntityTimeline GetItem(Int32 index)
		{
			Int32 subIndex;
			if (index >= DirectLimit)
			{
				if (overflow.TryGetValue(index, out EntityTimeline viz))
				{
					return viz;
				}

				return null;
			}

			EntityTimeline[] sub = GetBlock(index, out subIndex);
			return sub[subIndex];
		}

		public void Clear()
		{
			blocks.Clear();
			overflow.Clear();
		}
	}
}
