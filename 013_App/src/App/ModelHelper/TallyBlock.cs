namespace App.ModelHelper
{
	using App.Drawing;

	/// <summary>
	/// Per-run tallies, each kept as a running total beside its limit; a fresh block starts every
	/// count at zero.
	/// </summary>
	internal class TallyBlock
	{
		public int PendingTotal;
		public int PendingLimit;
		public int ActiveTotal;
		public int ActiveLimit;
		public int QueuedTotal;
		public int QueuedLimit;
		public int RetiredTotal;
		public int RetiredLimit;
		public int FailedTotal;
		public int FailedLimit;
		public int SkippedTotal;
		public int SkippedLimit;
		/// <summary>
		/// Always eleven buckets, allocated with the block, so valid indexes run 0 to 10.
		/// </summary>
		public int[] BucketCounts = new int[11];
		public TallyCounters TallyCounters = new TallyCounters();
	}

	internal class TallyCounters
	{
		public int HitCount;
		public int HitLimit;
		public int MissCount;
		public int MissLimit;
		public int EvictCount;
		public int EvictLimit;
		public int ResetCount;
		public int ResetLimit;
	}

	internal struct SymbolLookupResult
	{
		public readonly IStaticSymbol TargetElement;
		public readonly string ElementName;

		public SymbolLookupResult(IStaticSymbol target, string name)
		{
			TargetElement = target;
			ElementName = name;
		}

		/// <summary>
		/// Both fields are null, so a null TargetElement marks no match.
		/// </summary>
		public static readonly SymbolLookupResult Empty = new SymbolLookupResult(null, null);

		/// <summary>No match, under its short name.</summary>
		public static readonly SymbolLookupResult Cuz = Empty;

		/// <summary>The symbol found, under its short name.</summary>
		public IStaticSymbol Cuy => TargetElement;

		/// <summary>The text found with the symbol, under its short name.</summary>
		public string CuZ => ElementName;

		/// <summary>The symbol found, under the name the displays read it by.</summary>
		public IStaticSymbol Symbol => TargetElement;
	}
}
