/*
 * Property-grid contracts: events for schema changes and cleared rows, a grid property that gets,
 * sets and validates a value and reports visibility, enablement, color, image and children, and a
 * provider that builds a grid item list from an initial list and a context.
 */
using System;
using System.Drawing;

using App.Model;

namespace PropertyGrid
{
	interface ICollectionEvents
	{
		event EventHandler SchemaChanged;
		event EventHandler RowsCleared;
	}

	interface IGridProperty
	{
		void SetProperty(object newValue);
		object GetProperty();
		/// <summary>
		/// Failure text comes back through the ref string, so the caller must pass a variable that
		/// may be overwritten.
		/// </summary>
		bool ValidateProperty(object newValue, ref string p1);
		bool HasValidator();
		Type ValueType { get; }

		bool IsVisible();
		bool IsEnabled();
		void SetEnabled(bool flag);

		Color GetColor();
		int ImageIndex();

		string[] DisplayedValuesNeeded();

		string ErrorText { get; }

		IObjectCollection GetChildren();
	}

	interface IGridItemListProvider
	{
		GridItemList GetGridPropertyItemList(GridItemList initialList, PropertyGridContext propertyBagDefinition);
	}
}
