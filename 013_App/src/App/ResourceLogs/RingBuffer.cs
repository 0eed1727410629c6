using System.ComponentModel;

namespace App.ResourceLogs
{
	/// <summary>
	/// A bindable list that keeps only the most recent lines: adding beyond the capacity drops the
	/// oldest, so a log view shows at most that many.
	/// </summary>
	internal class RingBuffer<T> : BindingList<T>
	{
		private readonly int capacity;

		public RingBuffer(int capacity)
		{
			this.capacity = capacity;
		}

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			while (Count > capacity)
			{
				RemoveAt(0);
			}
		}
	}
}
