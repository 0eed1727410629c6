using System;

namespace App.Diagnostics
{
	/// <summary>
	/// A status message an experiment sends while it runs.
	/// </summary>
	internal class ProgressStatus : EventArgs
	{
		private readonly string m_message;

		public ProgressStatus(string message)
		{
			m_message = message;
		}

		public string GetMessage()
		{
			return m_message;
		}

		public string A()
		{
			return m_message;
		}
	}
}
