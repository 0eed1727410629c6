using System;

namespace Timeline
{
	/// <summary>
	/// Sent to the grid's collection-requested handlers when the editor button of a cell is pressed:
	/// it holds the cell's text, and the grid writes back the value it holds once the handlers ran.
	/// </summary>
	internal class ValueEditArgs : EventArgs
	{
		private readonly string value;

		public ValueEditArgs(string value)
		{
			this.value = value;
		}

		/// <summary>
		/// The value for the cell; null leaves the cell as it is.
		/// </summary>
		public string GetValue()
		{
			return value;
		}
	}
}
