using System;
using App.OwnerGantt;

namespace App.Tables.Columns
{
	/// <summary>
	/// Applies a captured value through a setter when the outermost scope is exited.
	/// </summary>
	internal class DeferredSetter<T> : NestingCounter
	{
		private T value;

		/// <summary>
		/// The setter reads the field when it runs, so it applies whatever value is stored at the
		/// time the outermost scope exits.
		/// </summary>
		public DeferredSetter(T value, Action<T> setValue) : base(null)
		{
			completedAction = () => setValue(this.value);
			this.value = value;
		}
	}
}
