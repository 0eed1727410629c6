namespace App.ResourceLocations
{
	using AddInLoader;
	using AgentStatistics;
	using Commands;
	using global::Resources;

	internal class AddInCollection : AddInLoaderBase<GalteZa.Extensions.IDesignAddIn>, global::Commands.IAddInCollection
	{
		public AddInCollection(string[] paths, ILogSink el, ModelContext pmcl)
			: base(paths, el, pmcl)
		{
		}

		public int Count
		{
			get
			{
				return loadedItems.Count;
			}
		}

		public GalteZa.Extensions.IDesignAddIn this[int index]
		{
			get
			{
				// Each access reads the loaded item's add-in at that index; an out-of-range index
				// throws from the list.
				return loadedItems[index].Value;
			}
		}
	}
}
