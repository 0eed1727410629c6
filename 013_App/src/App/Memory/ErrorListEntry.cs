/*
 * Represents one error row in a list, tied to a grid object and one of its property rows. Display
 * text comes from the object's IErrorListItem members when the object implements them, and
 * otherwise from the grid object's own name methods. TryBindCandidate can attach a replacement
 * object resolved by the runner, and both MatchesObject overloads then accept that candidate too,
 * but only when a runner is passed. AdoptPropertyReference swaps in a matching row item from a
 * fresh list and removes it from that list.
 */
using System;
namespace App.Memory {
	class ErrorListEntry : GalteZa.IError {
		private readonly PropertyGrid.IGridObject gridObject;
		private PropertyGrid.PropertyGridItem propertyItem;
		/// <summary>
		/// Stays null until TryBindCandidate finds a replacement, and is never changed after that.
		/// </summary>
		private PropertyGrid.IGridObject candidateObject;
		internal ErrorListEntry(PropertyGrid.IGridObject gridObject, PropertyGrid.PropertyGridItem propertyItem) {
			this.gridObject = gridObject;
			this.propertyItem = propertyItem;
		}

		private ErrorListEntry() {
		}

		[System.ComponentModel.DisplayName("Object Type")]
		public string ObjectType {
			get {
				// Falls back to the grid object's class name when the object is not an
				// IErrorListItem or its ErrorListObjectType is null.
				return (this.gridObject as IErrorListItem)?.ErrorListObjectType ?? gridObject.GetGridObjectClassName();
			}
		}

		[System.ComponentModel.DisplayName("Object Name")]
		public string ObjectName {
			get {
				return (this.gridObject as IErrorListItem)?.ErrorListObjectName ?? this.gridObject.GetGridObjectInstanceName();
			}
		}

		[System.ComponentModel.Browsable(false)]
		public string PropertyName {
			get {
				return this.propertyItem.Cmf;
			}
		}

		[System.ComponentModel.DisplayName("Property Name")]
		public string PropertyPath {
			get {
				IErrorListItem errorItem = this.gridObject as IErrorListItem;
				// With prefix "Outer" and HtD "Rate" this gives "Outer.Rate"; an empty but
				// non-null prefix still adds the dot, giving ".Rate".
				if (errorItem != null && errorItem.PropertyNamePrefix != null)
					return errorItem.PropertyNamePrefix + "." + this.propertyItem.HtD;
				return this.propertyItem.HtD;
			}
		}

		[System.ComponentModel.DisplayName("Property Value")]
		public string PropertyValue {
			get {
				object obj = this.propertyItem.Cmg;
				// A non-null F() takes precedence: its GetProperty() result replaces Cmg, and a
				// null result there gives a null string.
				if (this.propertyItem.F() != null)
					obj = this.propertyItem.F().GetProperty();
				if (obj != null)
					return obj.ToString();
				return null;
			}
		}

		[System.ComponentModel.DisplayName("Error Text")]
		public string ErrorText {
			get {
				return this.propertyItem.g();
			}
		}

		internal bool MatchesObject(PropertyGrid.IGridObject item, AddInRegistry.ExperimentRunner runner) {
			if (this.gridObject == item)
				return true;
			// The candidate is checked only when a runner is supplied; the runner is not used for
			// anything else.
			if (runner != null && candidateObject == item)
				return true;
			return false;
		}

		internal bool MatchesObject(System.Collections.Generic.HashSet<PropertyGrid.IGridObject> items, AddInRegistry.ExperimentRunner runner) {
			if (items.Contains(gridObject))
				return true;
			if ((runner != null) && items.Contains(candidateObject))
				return true;
			return false;
		}

		internal bool MatchesProperty(PropertyGrid.IGridObject item, PropertyGrid.PropertyGridItem property, AddInRegistry.ExperimentRunner runner) {
			if (this.MatchesObject(item, runner)) {
				// The object must match first, either directly or through the candidate, before
				// the rows are compared with IsSameRow.
				return propertyItem.IsSameRow(property);
			}
			return false;
		}

		internal void AdoptPropertyReference(PropertyGrid.GridItemList items) {
			// Only the first matching item is adopted, and it is removed from the list so later
			// scans of the same list no longer see it.
			for (int index = 0; index < items.Count; ++index) {
				PropertyGrid.PropertyGridItem item = items[index];
				if (propertyItem.IsSameRow(item)) {
					propertyItem = item;
					items.RemoveAt(index);
					break;
				}
			}
		}

		/// <summary>
		/// Returns true only when no candidate is bound and the runner resolves no replacement; it
		/// returns false both when a candidate already exists and when one is bound now.
		/// </summary>
		public bool TryBindCandidate(AddInRegistry.ExperimentRunner runner) {
			if (candidateObject != null)
				return false;
			PropertyGrid.IGridObject replacement = runner.ResolveReplacement(gridObject);
			if (replacement != null) {
				candidateObject = replacement;
				return false;
			}
			return true;
		}

		public PropertyGrid.IGridObject GetGridObject() {
			return gridObject;
		}

		[System.ComponentModel.Browsable(false)]
		public PropertyGrid.IGridObject CandidateObject {
			get {
				return candidateObject;
			}
		}

		public override string ToString() {
			// Null parts such as a missing value appear as empty text in the joined string.
			return "" + ObjectName + " (" + ObjectType + ") " + PropertyName + ": " + PropertyValue + " -- " + ErrorText;
		}
	}
}
