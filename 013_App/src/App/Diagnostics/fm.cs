using System;

namespace App.Diagnostics
{
	/// <summary>
	/// Shared args of an experiment's state change: a handler sets the flag to report back.
	/// </summary>
	internal class fm : EventArgs
	{
		public bool bQq;
	}
}
