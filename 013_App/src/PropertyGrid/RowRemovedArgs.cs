using System;

namespace PropertyGrid
{
	/// <summary>
	/// Raised by a grid collection after a row was removed; the row is null when the whole
	/// collection was cleared.
	/// </summary>
	internal class RowRemovedArgs : EventArgs
	{
		public RowRemovedArgs(object row)
		{
			this.Row = row;
		}

		public object Row { get; }
	}
}
