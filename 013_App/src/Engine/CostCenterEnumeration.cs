namespace Engine
{
	/// <summary>
	/// The cost centers above a starting one (its parent, the parent's parent, ...), the ones a
	/// change to the start's cost is passed up to.
	/// </summary>
	readonly struct CostCenterEnumeration
	{
		private readonly ICostCenter start;

		private CostCenterEnumeration(ICostCenter start)
		{
			this.start = start;
		}

		public static CostCenterEnumeration For(ICostCenter start)
		{
			return new CostCenterEnumeration(start);
		}

		public CostUpdateIterator GetIterator()
		{
			return new CostUpdateIterator(start);
		}

		public static CostCenterEnumeration A(ICostCenter start) => For(start);

		public CostUpdateIterator A() => GetIterator();
	}
}
