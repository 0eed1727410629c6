namespace App.Caching;

/// <summary>
/// List View for initial apply location list.
/// </summary>
internal class PlanSelectionList : App.ViewStates.SymbolResourceList
{
	/// <summary>This constructs a PlanSelectionList.</summary>
	public PlanSelectionList(global::Commands.ProjectController wiObjectView, global::Commands.IResourceLoader wiListView)
		: base(wiObjectView, wiListView)
	{
	}

	/// <summary>This receives notice an object is selected in the list.</summary>
	public override void SelectObject(App.ResourceLogs.IBrowsableObject wiObject)
	{
		if (wiObject is CatalogEntry symbolLocation)
		{
			// A look entry opens a copy of the symbol at that look's key, not the stored symbol
			// itself.
			this.GetHost().OpenModelCopy(symbolLocation.GetItem(), symbolLocation.GetKey());
		}
		else
		{
			base.SelectObject(wiObject);
		}
	}

	/// <summary>Override this to implement handling on object selected.</summary>
	protected override void OnObjectSelected(global::App.Adapters.SymbolDefinition wiProjectFile)
	{
		if (wiProjectFile != null)
		{
			// A null selection is ignored. Otherwise a copy opens with no look key.
			this.GetHost().OpenModelCopy(wiProjectFile, null);
		}
	}
}
