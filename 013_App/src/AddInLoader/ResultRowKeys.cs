/*
 * Declares a replication event delegate that takes an ObjectRunSpace and an untyped object, and
 * one constant row-key string.
 */
using App.Facility;

namespace AddInLoader
{
	delegate void ReplicationEventHandler(ObjectRunSpace p0, object p1);

	static class ResultRowKeys
	{
		public const string RowIndex = "__RowIndex";
	}
}
