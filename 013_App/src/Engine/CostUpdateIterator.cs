using System;

namespace Engine
{
	/// <summary>
	/// Walks the cost centers above a starting one, parent by parent, so a change already made
	/// to the start's own cost can be passed up the chain. The start itself is not yielded; a
	/// null parent ends the walk.
	/// </summary>
	sealed class CostUpdateIterator : IDisposable
	{
		private ICostCenter current;
		private ICostCenter next;

		internal CostUpdateIterator(ICostCenter start)
		{
			next = start?.ParentCostCenter;
		}

		/// <summary>Moves to the next cost center up the chain; false once there is none.</summary>
		public bool MoveNext()
		{
			current = next;
			next = current?.ParentCostCenter;
			return current != null;
		}

		public ICostCenter GetCurrent()
		{
			return current;
		}

		public void Dispose()
		{
			current = null;
			next = null;
		}
	}
}
