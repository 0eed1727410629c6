using System;

namespace PropertyGrid
{
	/// <summary>
	/// Raised by a grid collection after the rows at two indices traded places.
	/// </summary>
	internal class RowsSwappedArgs : EventArgs
	{
		public RowsSwappedArgs(int first, int second)
		{
			this.First = first;
			this.Second = second;
		}

		public int First { get; }

		public int Second { get; }
	}
}
