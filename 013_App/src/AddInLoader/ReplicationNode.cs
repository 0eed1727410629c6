namespace AddInLoader
{
	/// <summary>
	/// A replication node that a discoverer has found; discoverers deliver them through their Nodes stream.
	/// It holds the address the node was found at and the client the dispatcher calls it through,
	/// and is marked failed when the pool is told the node did not answer.
	/// </summary>
	internal sealed class ReplicationNode
	{
		public ReplicationNode(string address, FenleVio.IExternalReplicationRunnerNode client)
		{
			Address = address;
			Client = client;
		}

		/// <summary>The address the node was found at.</summary>
		public string Address { get; }

		/// <summary>The client to the runner on the node.</summary>
		public FenleVio.IExternalReplicationRunnerNode Client { get; }

		public bool IsFailed { get; private set; }

		/// <summary>Why the node was marked failed; null while it is usable.</summary>
		public string FailureReason { get; private set; }

		public void MarkFailed(string reason)
		{
			IsFailed = true;
			FailureReason = reason;
		}

		/// <summary>The client (Client), under the name the dispatcher calls.</summary>
		public FenleVio.IExternalReplicationRunnerNode A() => Client;

		/// <summary>Whether the node was marked failed (IsFailed).</summary>
		public bool b() => IsFailed;

		public override string ToString() => Address;
	}
}
