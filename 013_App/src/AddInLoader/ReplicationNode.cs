namespace AddInLoader
{
	/// <summary>
	/// A replication node that a discoverer has found; discoverers deliver them through their Nodes stream.
	/// </summary>
	internal sealed class ReplicationNode
	{
	}
}
