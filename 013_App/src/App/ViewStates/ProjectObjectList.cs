/*
 * Lists the symbol definitions held in the project's ExtensionStore, and adds one CatalogEntry row
 * for each look of a definition that has looks. Change detection rebuilds those look entries,
 * compares them with the previous set and asks each old entry whether its look revision moved;
 * definitions without looks or old entries go to the base class. Selecting a look entry shows its
 * definition with the look name as key, while editing opens the definition itself.
 */
using System.Collections.Generic;
using System.Linq;
using App.Adapters;
using App.Caching;
using App.Drawing;
using App.Model2;
using App.ResourceLogs;
using Commands;
using Presentation;

namespace App.ViewStates
{
	class ProjectObjectList : ObjectListBase<SymbolDefinition>
	{
		public ProjectObjectList(ProjectController project, ICollectionTracker<SymbolDefinition> list) : base(project, list)
		{
		}

		protected override ICollectionTracker<SymbolDefinition> GetProjectObjectListFrom(FreeSpaceSteeringModel project)
		{
			if (project != null)
			{
				return project.ExtensionStore;
			}
			return null;
		}

		protected override NamedArguments[] GetTagsFor(SymbolDefinition obj)
		{
			return ItemTagExtensions.GetTags(obj);
		}

		protected override IBrowsableObject[] GetAdditionalInfosFor(SymbolDefinition obj)
		{
			if (obj.HasLooks())
			{
				List<IBrowsableObject> infos = new List<IBrowsableObject>();
				infos.AddRange(EnumerateLookEntries(obj));
				return infos.ToArray();
			}
			return base.GetAdditionalInfosFor(obj);
		}

		private IEnumerable<CatalogEntry> EnumerateLookEntries(SymbolDefinition obj)
		{
			// Counting starts at 0, so the CatalogEntry constructor numbers the looks 1, 2, 3 and
			// so on; the lambda captures obj, so each entry's GetItem returns this definition. New
			// entry objects are built on every enumeration.
			int index = 0;
			foreach (SymbolLook look in obj.GetLooks())
			{
				yield return new CatalogEntry(obj, look.GetName(), index, null, () => obj);
				index++;
			}
		}

		protected override ChangeSet GetChangesForAdditionalInfosFor(SymbolDefinition obj, IBrowsableObject[] oldInfos)
		{
			if (oldInfos != null || obj.HasLooks())
			{
				CatalogEntry[] oldEntries = null;
				if (oldInfos != null)
				{
					oldEntries = oldInfos.OfType<CatalogEntry>().ToArray();
				}
				else
				{
					oldEntries = new CatalogEntry[0];
				}
				List<CatalogEntry> newEntries = new List<CatalogEntry>();
				newEntries.AddRange(EnumerateLookEntries(obj));
				IBrowsableObject[] added = newEntries.Except(oldEntries).OfType<IBrowsableObject>().ToArray();
				IBrowsableObject[] removed = oldEntries.Except(newEntries).OfType<IBrowsableObject>().ToArray();
				List<IBrowsableObject> refreshedEntries = new List<IBrowsableObject>();
				// Only old entries are checked, because freshly built ones already hold the
				// current revision; the check also stores the new revision, so the same change
				// isn't reported twice.
				foreach (CatalogEntry entry in oldEntries)
				{
					if (entry.HasVersionChanged())
					{
						refreshedEntries.Add(entry);
					}
				}
				IBrowsableObject[] refreshed = refreshedEntries.ToArray();
				// With no additions, removals or revision changes, this falls through to the base
				// result instead of returning an empty change set.
				if (added.Length != 0 || removed.Length != 0 || refreshed.Length != 0)
				{
					return new ChangeSet { added = added, removed = removed, refreshed = refreshed };
				}
			}
			return base.GetChangesForAdditionalInfosFor(obj, oldInfos);
		}

		public override void EditObject(IBrowsableObject obj)
		{
			CatalogEntry entry = obj as CatalogEntry;
			if (entry != null)
			{
				GetHost().EditModel(entry.GetItem());
				return;
			}
			GetHost().EditModel(((ObjectListBase<SymbolDefinition>.ObjectItem)obj).GetObject());
		}

		public override void SelectObject(IBrowsableObject obj)
		{
			CatalogEntry entry = obj as CatalogEntry;
			if (entry != null)
			{
				GetHost().ShowModel(entry.GetItem(), entry.GetKey());
				return;
			}
			GetHost().ShowModel(((ObjectListBase<SymbolDefinition>.ObjectItem)obj).GetObject(), null);
		}
	}
}
