using System.Collections.Generic;

namespace App.Facility
{
	/// <summary>
	/// Makes row sets over the hash sets callers have filled.
	/// </summary>
	internal static class SetFactory
	{
		public static RowSet<T> Create<T>(HashSet<T> items)
		{
			return new RowSet<T>(items);
		}
	}
}
