using System;

using AddInRegistry;

namespace App.Diagnostics
{
	/// <summary>
	/// The end of one replication of an experiment run: its result, the reason the run was
	/// terminated (null when it was not) and whether the replication was cancelled.
	/// </summary>
	internal class ReplicationResultEventArgs : EventArgs
	{
		private readonly ReplicationResult result;
		private readonly string terminationReason;
		private readonly bool cancelled;

		public ReplicationResultEventArgs(ReplicationResult result, string terminationReason, bool cancelled)
		{
			this.result = result;
			this.terminationReason = terminationReason;
			this.cancelled = cancelled;
		}

		public ReplicationResult A()
		{
			return result;
		}

		public string a()
		{
			return terminationReason;
		}

		public bool B()
		{
			return cancelled;
		}
	}
}
