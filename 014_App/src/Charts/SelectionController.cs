/*
 * Tracks the group items created for one entity group and which of them is selected, for use as a
 * selection context. The constructor subscribes OnGroupChanged to the group's change event and
 * Dispose removes the same handler. A group change either refreshes at once or, while
 * updateSuspender.A() is true, only sets refreshPending; EndUpdate or the next AddItem then
 * catches up. A refresh re-reads the group's symbol and hands it to every item still holding the
 * previous one. The nested PropertyGridObject exposes one editable string of the entity group to
 * the property grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using GalteZa;
using GalteZa.Extensions;
using Dorvetec.DorvetecEnums;
using AldaLix;

namespace Charts
{
	/// <summary>
	/// This class provides access to the graphical objects in the context in which they are currently being displayed.
	/// </summary>
	internal class SelectionController : global::AgentPopulations.ChangeKind, IDisposable
	{
		private readonly global::App.Facility.FacilityModel context;
		private readonly Curves.ExternalDecorations entityGroup;
		/// <summary>
		/// Null after Reset or when SelectItem(null) is called; RemoveSelected looks this value up
		/// in items.
		/// </summary>
		private ReplenishmentPolicies.GroupItem selectedItem;
		private Symbol symbol;
		private readonly PropertyGridObject gridObject;
		/// <summary>
		/// Set only by OnGroupChanged during a deferred update and cleared only by Refresh, so
		/// AddItem's early UpdateSymbol leaves it set and EndUpdate still runs Refresh.
		/// </summary>
		private bool refreshPending;
		/// <summary>
		/// The list order gives the indexes that RemoveSelected returns and InsertItem takes, so
		/// removing and reinserting an item restores its place.
		/// </summary>
		private readonly System.Collections.Generic.List<ReplenishmentPolicies.GroupItem> items = new System.Collections.Generic.List<ReplenishmentPolicies.GroupItem>();
		private readonly Conversion.nb updateSuspender = new Conversion.nb(null);

		public SelectionController(global::App.Facility.FacilityModel context, Curves.ExternalDecorations entityGroup) : base(null, context.eeu)
		{
			this.context = context;
			this.entityGroup = entityGroup;
			this.gridObject = new PropertyGridObject(this.entityGroup);
			((global::AgentPopulations.ChangeKind)this.entityGroup).A(this.OnGroupChanged);
			// The symbol has to be read before CreateAndSelect, because CreateDefaultItem passes
			// this.symbol to the first item.
			this.RefreshSymbol();
			this.CreateAndSelect();
		}

		private void RefreshSymbol()
		{
			this.symbol = this.entityGroup.BW();
		}

		/// <exclude/>
		public override System.Boolean SelectedObjectsCanBeDeleted
		{
			get
			{
				return false;
			}
		}

		/// <exclude/>
		public override System.Boolean SelectedObjectsCanBeMoved
		{
			get
			{
				return false;
			}
		}

		/// <exclude/>
		public override System.Boolean SelectedObjectsCanBeResized
		{
			get
			{
				return true;
			}
		}

		/// <exclude/>
		public GridDataImport.IGridObject GridObject()
		{
			return this.gridObject;
		}

		/// <exclude/>
		protected override GridDataImport.IGridObject DefaultSelectedObject
		{
			get
			{
				return this.gridObject;
			}
		}

		/// <exclude/>
		public override global::App.Facility.FacilityModel SelectionContext
		{
			get
			{
				return this.entityGroup.ar();
			}
		}

		private void OnGroupChanged(System.Object sender, global::AgentPopulations.ChangeKind.GroupChangedEventArgs e)
		{
			// While this check is true the refresh is only flagged, so a run of group changes
			// between BeginUpdate and EndUpdate leads to a single Refresh.
			if (this.updateSuspender.A())
			{
				this.refreshPending = true;
				return;
			}

			this.Refresh();
		}

		private void Refresh()
		{
			this.refreshPending = false;

			this.UpdateSymbol();
			base.A(this.selectedItem, global::AgentPopulations.ChangeKind.gxn.cdZ, true);
		}

		private void UpdateSymbol()
		{
			// The old symbol is kept so that, after the re-read, items still holding it can be
			// found.
			var previousSymbol = this.symbol;

			this.RefreshSymbol();

			if (this.symbol != null)
			{
				this.symbol.bi();
			}

			// Update any items that were using the previous symbol
			foreach (var item in this.items)
			{
				// The comparison uses ==, so items that were given some other symbol keep it.
				if(item.eGb == previousSymbol)
					item.B(this.symbol);
			}
		}

		/// <exclude/>
		public ReplenishmentPolicies.GroupItem CreateAndSelect()
		{
			return this.AddItem(this.CreateDefaultItem);
		}

		/// <exclude/>
		public ReplenishmentPolicies.GroupItem AddItem(System.Func<ReplenishmentPolicies.GroupItem> factory)
		{
			this.DeselectCurrent();

			// Catching up here means the factory, such as CreateDefaultItem, sees the current
			// symbol rather than a stale one.
			if (this.refreshPending)
				this.UpdateSymbol();

			var newItem = factory();

			newItem.f(true);

			// The stored and returned item is the value from this.A, not newItem as the factory
			// built it.
			var result = this.A(newItem, false);

			this.items.Add(result);

			this.selectedItem = result;

			return result;
		}

		internal void Reset()
		{
			this.DeselectCurrent();

			this.items.Clear();
			this.selectedItem = null;
		}

		private void DeselectCurrent()
		{
			if (this.selectedItem != null)
			{
				this.B(this.selectedItem, global::AgentPopulations.ChangeKind.gxh.cdT);
			}
		}

		/// <exclude/>
		public void SelectItem(ReplenishmentPolicies.GroupItem item)
		{
			this.DeselectCurrent();

			this.selectedItem = item;

			if (this.selectedItem != null)
			{
				base.A(this.selectedItem, null);
			}
		}

		/// <exclude/>
		public System.Boolean HasMultipleSelection()
		{
			return this.items.Count > 1;
		}

		/// <exclude/>
		public System.Tuple<ReplenishmentPolicies.GroupItem, System.Int32> RemoveSelected()
		{
			// The last item is never removed; (null, -1) comes back, and InsertItem ignores a null
			// item. With three items and index 2 selected, the item is removed, newIndex = Min(1,
			// 2) = 1 selects the new last item, and 2 is returned so InsertItem(item, 2) puts it
			// back.
			if (this.items.Count == 1)
				return System.Tuple.Create<ReplenishmentPolicies.GroupItem, System.Int32>(null, -1);

			var removedItem = this.selectedItem;
			var currIndex = this.items.IndexOf(this.selectedItem);

			this.items.RemoveAt(currIndex);

			var newIndex = System.Math.Min(this.items.Count - 1, currIndex);

			var newItem = this.items[newIndex];

			this.SelectItem(newItem);

			return System.Tuple.Create<ReplenishmentPolicies.GroupItem, System.Int32>(removedItem, currIndex);
		}

		/// <exclude/>
		public void InsertItem(ReplenishmentPolicies.GroupItem item, System.Int32 index)
		{
			if (item == null)
				return;

			this.items.Insert(index, item);
			this.SelectItem(item);
		}

		/// <exclude/>
		public System.Collections.Generic.IEnumerable<ReplenishmentPolicies.GroupItem> SelectedItems()
		{
			return this.items;
		}

		/// <exclude/>
		public ReplenishmentPolicies.GroupItem PrimarySelected()
		{
			return this.selectedItem;
		}

		internal void BeginUpdate()
		{
			this.updateSuspender.a();
		}

		internal void EndUpdate()
		{
			this.updateSuspender.B();

			// Refresh runs only once EndUpdate makes this check false and a change was deferred.
			if (!this.updateSuspender.A() && this.refreshPending)
				this.Refresh();
		}

		/// <exclude/>
		public void Dispose()
		{
			((global::AgentPopulations.ChangeKind)this.entityGroup).a(this.OnGroupChanged);
		}

		private ReplenishmentPolicies.GroupItem CreateDefaultItem()
		{
			// The new item is placed at the origin.
			return new ReplenishmentPolicies.GroupItem(AldaLix.Vector3.ZERO, this.symbol, this, base.C());
		}

		private class PropertyGridObject : GridDataImport.IGridObject, INotifyPropertyChanged
		{
			private readonly Curves.ExternalDecorations entityGroup;

			public PropertyGridObject(Curves.ExternalDecorations entityGroup)
			{
				this.entityGroup = entityGroup;
			}

			public string GetGridObjectClassName()
			{
				return Interop.StringProvider.t();
			}

			public string GetGridObjectDescription()
			{
				return string.Empty;
			}

			public string GetGridObjectInstanceName()
			{
				return string.Empty;
			}

			public global::PropertyGrid.GridItemList GetGridPropertyItemList(global::PropertyGrid.GridItemList itemList, global::App.Model.PropertyGridContext selected)
			{
				var activeCategory = itemList.A(ModelDefinitions.ErrorMessages.cr());
				activeCategory.A(true);

				// The single property sits in a category that is set active, and it reads through
				// GetValue, writes through SetValue and shows GetDisplayValue.
				itemList.Add(new EntityBehaviors.PropertyGridItem(Interop.StringProvider.ak(), activeCategory, this.entityGroup.@as(), string.Empty, Dorvetec.PropertyGridFeel.editWithAutoCompleteNoForeignEntries, Interop.StringProvider.aL(), new Bindings2.PropertyBinding<System.String>(GetValue, SetValue, null, null, GetDisplayValue, null, null, null, null)));
				return itemList;
			}

			public event PropertyChangedEventHandler PropertyChanged;

			private void OnPropertyChanged(System.String name)
			{
				if (this.PropertyChanged != null)
				{
					this.PropertyChanged(this, new PropertyChangedEventArgs(name));
				}
			}

			private System.String GetValue()
			{
				return this.entityGroup.@as();
			}

			private void SetValue(System.String value)
			{
				this.entityGroup.a(value);
			}

			private System.String GetDisplayValue()
			{
				return this.entityGroup.at();
			}
		}
	}
}
