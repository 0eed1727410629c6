using System;

namespace PropertyGrid
{
	/// <summary>
	/// Raised by a grid collection after a row was added: the row and the index it now has.
	/// </summary>
	internal class RowInsertedArgs : EventArgs
	{
		public RowInsertedArgs(object row, int index)
		{
			this.Row = row;
			this.Index = index;
		}

		public object Row { get; }

		public int Index { get; }
	}
}
