using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace App.Memory {
	/// <summary>
	/// The validation errors of a run's model: one entry for each property of an object whose grid
	/// item reports an error text. An object is checked again when it is registered, added or
	/// revalidated, and its entries are dropped when it is removed. The run cannot start while the
	/// list holds entries.
	/// </summary>
	internal class ValidationErrorList : GalteZa.IErrors {
		private readonly AddInRegistry.ExperimentRunner runner;
		private readonly BindingList<ErrorListEntry> entries = new BindingList<ErrorListEntry>();
		/// <summary>
		/// Objects asked to be checked while updates are suspended, in the order first asked; each
		/// is checked once when the last suspension ends.
		/// </summary>
		private readonly List<PropertyGrid.IGridObject> pendingChecks = new List<PropertyGrid.IGridObject>();
		private int updateSuspension;
		private int refreshSuspension;

		public ValidationErrorList(AddInRegistry.ExperimentRunner runner) {
			this.runner = runner;
		}

		/// <summary>
		/// The entries, as the error list view binds them.
		/// </summary>
		public BindingList<ErrorListEntry> GetEntries() {
			return entries;
		}

		public int Count {
			get {
				return entries.Count;
			}
		}

		public GalteZa.IError this[int index] {
			get {
				return entries[index];
			}
		}

		public IEnumerator<GalteZa.IError> GetEnumerator() {
			foreach (ErrorListEntry entry in entries)
				yield return entry;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		/// <summary>
		/// Checks the object's properties again: entries the object already has take up the grid
		/// items that still report an error and are dropped where none does, and each further item
		/// with an error gets a new entry. Every caller passes true for both flags; what false would
		/// leave out is not shown, so they change nothing here.
		/// </summary>
		public void A(PropertyGrid.IGridObject item, bool firstFlag, bool secondFlag) {
			if (item == null)
				return;
			if (updateSuspension > 0) {
				if (!pendingChecks.Contains(item))
					pendingChecks.Add(item);
				return;
			}
			PropertyGrid.GridItemList errorItems = new PropertyGrid.GridItemList();
			foreach (PropertyGrid.PropertyGridItem gridItem in item.GetGridPropertyItemList(new PropertyGrid.GridItemList(), runner.GetRootContext())) {
				if (!string.IsNullOrEmpty(gridItem.g()))
					errorItems.Add(gridItem);
			}
			for (int index = entries.Count - 1; index >= 0; --index) {
				ErrorListEntry entry = entries[index];
				if (!entry.MatchesObject(item, runner))
					continue;
				int countBefore = errorItems.Count;
				entry.AdoptPropertyReference(errorItems);
				// An entry that took up no item has no error left on its property.
				if (errorItems.Count == countBefore)
					entries.RemoveAt(index);
			}
			foreach (PropertyGrid.PropertyGridItem gridItem in errorItems)
				entries.Add(new ErrorListEntry(item, gridItem));
		}

		/// <summary>The same check, under the name loading reaches it by.</summary>
		public void Register(PropertyGrid.IGridObject item, bool firstFlag, bool secondFlag) {
			A(item, firstFlag, secondFlag);
		}

		/// <summary>The same check, under the name adding a state reaches it by.</summary>
		public void Add(PropertyGrid.IGridObject item, bool firstFlag, bool secondFlag) {
			A(item, firstFlag, secondFlag);
		}

		/// <summary>The same check, under the name the property grid reaches it by after an edit.</summary>
		public void Revalidate(PropertyGrid.IGridObject item, bool firstFlag, bool secondFlag) {
			A(item, firstFlag, secondFlag);
		}

		/// <summary>
		/// Drops every entry of the object, so its errors do not outlive it.
		/// </summary>
		public void RemoveEntries(PropertyGrid.IGridObject item) {
			pendingChecks.Remove(item);
			for (int index = entries.Count - 1; index >= 0; --index) {
				if (entries[index].MatchesObject(item, runner))
					entries.RemoveAt(index);
			}
		}

		/// <summary>The same removal, under the name removed lists, tables and columns reach it by.</summary>
		public void Remove(PropertyGrid.IGridObject item) {
			RemoveEntries(item);
		}

		/// <summary>
		/// The position of the entry for this property of the object, or -1 when it has none.
		/// </summary>
		public int FindErrorIndex(PropertyGrid.IGridObject item, PropertyGrid.PropertyGridItem property) {
			for (int index = 0; index < entries.Count; ++index) {
				if (entries[index].MatchesProperty(item, property, runner))
					return index;
			}
			return -1;
		}

		/// <summary>
		/// Holds back checks until the scope is disposed; each object asked for meanwhile is checked
		/// once then.
		/// </summary>
		public IDisposable SuspendUpdates() {
			updateSuspension++;
			return new Scope(EndSuspendUpdates);
		}

		/// <summary>The same hold on checks, under the name loading an experiment reaches it by.</summary>
		public IDisposable BeginUpdate() {
			return SuspendUpdates();
		}

		/// <summary>
		/// Holds back the list's change notices until the scope is disposed; the list then reports one
		/// reset.
		/// </summary>
		public IDisposable SuspendRefresh() {
			if (refreshSuspension++ == 0)
				entries.RaiseListChangedEvents = false;
			return new Scope(EndSuspendRefresh);
		}

		/// <summary>
		/// The two holds under the names a load or refresh nests them by: c() the notices outside,
		/// b() the checks inside, so the checks run while the notices are still held.
		/// </summary>
		public IDisposable b() {
			return SuspendUpdates();
		}

		public IDisposable c() {
			return SuspendRefresh();
		}

		/// <summary>
		/// A bulk edit: checks and change notices are both held back until the scope is disposed.
		/// </summary>
		public IDisposable CreateEditNest() {
			IDisposable updates = SuspendUpdates();
			IDisposable refresh = SuspendRefresh();
			return new Scope(delegate {
				// The checks run while notices are still held, so the list reports them in one reset.
				updates.Dispose();
				refresh.Dispose();
			});
		}

		private void EndSuspendUpdates() {
			if (--updateSuspension > 0)
				return;
			PropertyGrid.IGridObject[] waiting = pendingChecks.ToArray();
			pendingChecks.Clear();
			foreach (PropertyGrid.IGridObject item in waiting)
				A(item, true, true);
		}

		private void EndSuspendRefresh() {
			if (--refreshSuspension > 0)
				return;
			entries.RaiseListChangedEvents = true;
			entries.ResetBindings();
		}

		/// <summary>
		/// Runs its action once, on the first Dispose.
		/// </summary>
		private sealed class Scope : IDisposable {
			private Action end;

			public Scope(Action end) {
				this.end = end;
			}

			public void Dispose() {
				Action action = end;
				end = null;
				action?.Invoke();
			}
		}
	}
}
