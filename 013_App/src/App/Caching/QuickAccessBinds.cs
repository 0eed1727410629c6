/*
 * Wraps one named look of a symbol definition as a read-only browsable catalog row, and lets a
 * picker list replace the host's model with the picked definition and look. CatalogEntry copies
 * name, description, category, ID and tags when it is built. It reaches the definition itself
 * through its selector delegate, so GetItem, GetThumbnail and HasVersionChanged see the definition
 * as it is at call time. CatalogPicker passes the entry's look name as the key, or no key for
 * plain list items.
 */
using System;
using System.Drawing;
using AgentPopulations;
using App.Adapters;
using App.Model2;
using App.ResourceLogs;
using App.ViewStates;
using Commands;
using Presentation;
using PropertyGrid;

namespace App.Caching
{
	class CatalogEntry : IBrowsableObject
	{
		private readonly Func<SymbolDefinition> mGetSelectionFunc;
		readonly string mLookName;
		readonly int mIndex;
		/// <summary>
		/// Revision of the look when last checked; HasVersionChanged overwrites it, so each
		/// revision change is reported only once.
		/// </summary>
		int mRevision;
		readonly string mName;
		readonly string mDescription;
		readonly string mCategory;
		Image mThumbnail;
		readonly Guid mUniqueID;
		readonly NamedArguments[] mTags;
		/// <summary>
		/// Metadata comes from info when given, else from obj, but obj is used for FindLook either
		/// way and so must not be null. A non-negative index appends index + 1 to the name: "Valve"
		/// with index 2 becomes "Valve3"; a negative index leaves the name unchanged.
		/// </summary>
		public CatalogEntry(SymbolDefinition obj, string lookName, int index, IBrowsableObject info, Func<SymbolDefinition> selector)
		{ 
			mGetSelectionFunc = selector;
			mLookName = lookName;
			mIndex = index;
			if (info != null)
			{
				mName = info.Name;
				mDescription = info.Description;
				mCategory = info.Category;
				mUniqueID = info.UniqueID;
				mTags = info.Tags;
			}
			else
			{
				mName = obj.Name;
				mDescription = obj.Description;
				mCategory = obj.Category;
				mUniqueID = obj.UniqueID;
				mTags = obj.GetTags();
			}
			if (mIndex >= 0)
			{
				mName = String.Format("{0}{1}", mName, mIndex + 1);
			}
			SymbolLook look = obj.FindLook(mLookName);
			if (look != null)
			{
				mRevision = look.GetRevision();
				mThumbnail = look.GetLargestThumbnail();
			}
		}
		public SymbolDefinition GetItem()
		{
			return mGetSelectionFunc();
		}
		public string GetKey()
		{
			return mLookName;
		}
		public bool HasVersionChanged()
		{
			SymbolLook look = mGetSelectionFunc().FindLook(mLookName);
			if (look != null && look.GetRevision() != mRevision)
			{
				mRevision = look.GetRevision();
				return true;
			}
			return false;
		}
		public string Name
		{
			get
			{
				return mName;
			}
		}
		public string Description
		{
			get
			{
				return mDescription;
			}
		}
		public string Category
		{
			get
			{
				return mCategory;
			}
		}
		/// <summary>
		/// Returns the thumbnail captured at construction if there was one; otherwise it renders
		/// the look once at the requested size and caches it, so later width and height arguments
		/// are ignored.
		/// </summary>
		public Image GetThumbnail(IHostProvider view, int width, int height)
		{
			if (mThumbnail == null)
			{
				SymbolDefinition obj = mGetSelectionFunc();
				if (obj != null)
				{
					SymbolLook look = obj.FindLook(mLookName);
					if (look != null)
					{
						mThumbnail = look.GetImage(view, width, height);
					}
				}
			}
			return mThumbnail;
		}
		public Guid UniqueID
		{
			get
			{
				return mUniqueID;
			}
		}
		public bool IsEditable
		{
			get
			{
				return false;
			}
		}
		public NamedArguments[] Tags
		{
			get
			{
				return mTags;
			}
		}
		public IGridObject PropertyGridObject
		{
			get
			{
				return null;
			}
		}
	}
	class CatalogPicker : ProjectObjectList
	{
		public CatalogPicker(ProjectController project, ICollectionTracker<SymbolDefinition> list)
			: base(project, list)
		{
		}

		public override void SelectObject(IBrowsableObject obj)
		{
			CatalogEntry entry = obj as CatalogEntry;
			if (entry != null)
			{
				GetHost().TryReplaceModel(entry.GetItem(), entry.GetKey());
				return;
			}
			// Anything other than a CatalogEntry must be an ObjectItem, or this cast throws; no
			// look key is passed for such items.
			GetHost().TryReplaceModel(((ObjectListBase<SymbolDefinition>.ObjectItem)obj).GetObject(), null);
		}
	}
}
