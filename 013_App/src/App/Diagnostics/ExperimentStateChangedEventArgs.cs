using System;

namespace App.Diagnostics
{
	/// <summary>
	/// Shared args of an experiment's state change: a handler sets the flag to report back.
	/// </summary>
	internal class ExperimentStateChangedEventArgs : EventArgs
	{
		public bool bQq;

		/// <summary>
		/// The flag under the name the results-reset handlers set: true lets the change that
		/// resets the results go ahead.
		/// </summary>
		public bool Proceed
		{
			get { return bQq; }
			set { bQq = value; }
		}
	}
}
