/*
 * Lists symbol resources and opens them in the host when one is picked. A CatalogEntry opens its
 * item at its key, a loaded symbol opens with a null key, and any other object goes to the base
 * list. A symbol with looks expands into one CatalogEntry per look. Full and info-only loads share
 * LoadSymbol, which picks a container factory by file name and returns null when the stream,
 * factory or read is missing or fails.
 */
using System;
using System.IO;

namespace App.ViewStates;

/// <summary>This holds the apply location list.</summary>
internal class SymbolResourceList : App.Caching.ResourceListBase<App.Adapters.SymbolDefinition>
{
	/// <summary>This constructs a SymbolResourceList.</summary>
	public SymbolResourceList(global::Commands.ProjectController wiObjectView, global::Commands.IResourceLoader wiListView)
		: base(wiObjectView, wiListView)
	{
	}

	/// <summary>This receives notice an object is selected in the list.</summary>
	public override void SelectObject(App.ResourceLogs.IBrowsableObject wiObject)
	{
		// CatalogEntry rows come from GetAdditionalInfosFor, so picking a look row opens that
		// look's item and key instead of the whole symbol.
		if (wiObject is App.Caching.CatalogEntry location)
		{
			this.GetHost().OpenModel(location.GetItem(), location.GetKey());
		}
		else
		{
			base.SelectObject(wiObject);
		}
	}

	/// <summary>Override this to implement handling on object selected.</summary>
	protected override void OnObjectSelected(App.Adapters.SymbolDefinition wiProjectFile)
	{
		if (wiProjectFile != null)
		{
			this.GetHost().OpenModel(wiProjectFile, null);
		}
	}

	/// <summary>This gets additional info for a location list given the file.</summary>
	protected override App.ResourceLogs.IBrowsableObject[] GetAdditionalInfosFor(App.Caching.ResourceListBase<App.Adapters.SymbolDefinition>.ResourceItem resourceItem, App.Adapters.SymbolDefinition projectFile)
	{
		if (projectFile != null)
		{
			if (projectFile.HasLooks())
			{
				var lines = new System.Collections.Generic.List<App.ResourceLogs.IBrowsableObject>();
				// Entries are numbered in the order GetLooks yields them, so a symbol with three
				// looks gives entries 0, 1 and 2.
				int currentVersionInt = 0;
				foreach (Presentation.SymbolLook info in projectFile.GetLooks())
				{
					// Every entry captures the same resourceItem, so any of them can load the full
					// resource on demand.
					lines.Add(new App.Caching.CatalogEntry(projectFile, info.GetName(), currentVersionInt, resourceItem, () => resourceItem.LoadObject()));
					currentVersionInt++;
				}

				// If HasLooks is true but no look is enumerated, the base result is used instead
				// of an empty array.
				if (lines.Count > 0)
				{
					return lines.ToArray();
				}
			}
		}

		return base.GetAdditionalInfosFor(resourceItem, projectFile);
	}

	/// <summary>This gets the tag info.</summary>
	protected override App.ResourceLogs.NamedArguments[] GetTagsFor(App.Caching.ResourceListBase<App.Adapters.SymbolDefinition>.ResourceItem resourceItem, App.Adapters.SymbolDefinition projectFile)
	{
		return ItemTagExtensions.GetTags(projectFile);
	}

	/// <summary>This loads a symbol from resource.</summary>
	protected override App.Adapters.SymbolDefinition LoadFromResource(Publishing.IResourceFile resource)
	{
		// Passing false reads the whole symbol, while LoadInfoFromResource passes true to read
		// only its info.
		return this.LoadSymbol(resource, false);
	}

	/// <summary>This loads the symbol info from resource.</summary>
	protected override App.Adapters.SymbolDefinition LoadInfoFromResource(Publishing.IResourceFile resource)
	{
		return this.LoadSymbol(resource, true);
	}

	/// <summary>This loads a symbol from resource.</summary>
	private App.Adapters.SymbolDefinition LoadSymbol(Publishing.IResourceFile resource, bool infoOnly)
	{
		using (Stream stream = resource.OpenReadStream())
			if (stream != null)
			{
				try
				{
					global::Containers.IContainerFactory factory = global::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(resource.FullyQualifiedPathName);
					if (factory != null)
					{
						var resourceFile = new App.Adapters.SymbolDefinition(this.GetHost().GetServices());
						if (resourceFile.ReadContainer(stream, factory, this.GetHost().GetServices(), infoOnly))
						{
							return resourceFile;
						}
					}
				}
				catch (Exception x)
				{
					// The error is traced and not rethrown, so a bad resource makes this method
					// return null.
					System.Diagnostics.Trace.TraceError("Exception loading apply symbol resource location list. Message " + x.Message + ", Stack trace: " + x.StackTrace);
				}
			}
		return null;
	}
}
