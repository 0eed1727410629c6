using System;

namespace Timeline
{
	/// <summary>
	/// Sent to the grid's collection-requested handlers when the editor button of a cell that
	/// takes an XSD is pressed: it holds the parent value, the cell's text and the defaults for the
	/// text and the table name; the grid writes back the result a handler left, if any.
	/// </summary>
	internal class XsdGenerationArgs : EventArgs
	{
		private readonly string valueParent;
		private readonly string value;
		private readonly string defaultValue;
		private readonly string defaultName;
		private string result;

		public XsdGenerationArgs(string valueParent, string value, string defaultValue, string defaultName)
		{
			this.valueParent = valueParent;
			this.value = value;
			this.defaultValue = defaultValue;
			this.defaultName = defaultName;
		}

		/// <summary>
		/// The value for the cell; null leaves the cell as it is.
		/// </summary>
		public string GetResult()
		{
			return result;
		}
	}
}
