/*
 * Keeps one reusable StringBuilder per thread. Rent clears and hands out that thread's cached
 * builder when it is large enough, else allocates. Return and ToStringAndReturn cache a builder of
 * capacity at most 360, replacing any cached one.
 */
using System;
using System.Text;

namespace App.OwnerGantt
{
	internal static class StringBuilderPool
	{
		private const int MaxBuilderCapacity = 360;

		[ThreadStatic]
		private static StringBuilder cachedInstance;

		public static StringBuilder Rent(int capacity = 16)
		{
			if (capacity <= 360)
			{
				StringBuilder stringBuilder = StringBuilderPool.cachedInstance;
				if (stringBuilder != null && capacity <= stringBuilder.Capacity)
				{
					// Emptying the slot keeps a second Rent from getting the same builder before
					// it is returned.
					StringBuilderPool.cachedInstance = null;
					stringBuilder.Clear();
					return stringBuilder;
				}
			}
			return new StringBuilder(capacity);
		}

		public static void Return(StringBuilder builder)
		{
			if (builder.Capacity <= 360)
			{
				StringBuilderPool.cachedInstance = builder;
			}
		}

		public static string ToStringAndReturn(StringBuilder builder)
		{
			string result = builder.ToString();
			StringBuilderPool.Return(builder);
			return result;
		}
	}
}
