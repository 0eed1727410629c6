/*
 * Wraps one property cell of a table row as a grid object and builds the list of property-grid
 * items shown for that cell. GetGridPropertyItemList first adds one item per group of the owning
 * row, then appends the item or items for the chosen column's property. Each of those items is
 * attached to its parent property's item or to a category, and is marked read-only from the
 * table's scope context. The name and description methods pass through to the row returned by
 * property.BW().
 */
using App.Model;
using App.Tables;
using PropertyGrid;
using ValueProviders;

namespace App.Adapters2
{
	internal partial class ModelResultsSource
	{
		private class GridPropertyItemProvider : IGridObject
		{
			/// <summary>
			/// Cell value whose owning row supplies the groups and the column's property instance.
			/// </summary>
			private readonly PropertyInstance property;

			private readonly PropertyDefinition column;

			private readonly Table2 table;

			public GridPropertyItemProvider(PropertyInstance property, PropertyDefinition column, Table2 table)
			{
				this.property = property;
				this.column = column;
				this.table = table;
			}

			public GridItemList
			GetGridPropertyItemList(GridItemList listToReuse, PropertyGridContext activeTable)
			{
				// Groups are added before the column items so that the later Find calls, which
				// match on Cmf, can locate a parent item already in the list.
				TableRow tableDef = property.BW();
				var items = tableDef.dvo.A();
				foreach (PropertyGroup col in items)
				{
					PropertyGridItem newPC = null;
					if (col.GetParentGroup() != null)
					{
						newPC = listToReuse.AddCategory(col.GetParentGroup().Name);
					}
					listToReuse.Add(PropertyGridItem.A(col.Name, col.GetDisplayName(), newPC, col.Description, col.InitiallyExpanded));
				}
				// Reads the column's own property from the row by column.dup rather than using the
				// wrapped property directly.
				PropertyInstance pertField2 = tableDef[column.dup];
				PropertyGridItem item = pertField2.GetGridItemProperties(tableDef.dvo);
				// A non-null single item ends the method here; otherwise the alternate path fills
				// a fresh list that may hold several items.
				if (item != null)
				{
					if (pertField2.Bv().ParentProperty != null)
					{
						item.A(listToReuse.Find((PropertyGridItem x) => x.Cmf == pertField2.Bv().ParentProperty.Name));
					}
					else
					{
						item.A(listToReuse.AddCategory(item.B()));
						item.SetHeader(item.d() != null);
					}
					// Editability follows the column: the item is read-only whenever the scope
					// context's o(column) returns false.
					item.SetReadOnly(!table.GetScopeContext().o(column));
					listToReuse.Add(item);
					return listToReuse;
				}
				GridItemList ret = new GridItemList();
				pertField2.AlternateGetGridItemProperties(tableDef.dvo, ret);
				foreach (PropertyGridItem newItem in ret)
				{
					// Only items that come back without a d() value are given a parent or a
					// category; the rest keep what they already have.
					if (newItem.d() == null)
					{
						if (pertField2.Bv().ParentProperty != null)
						{
							newItem.A(listToReuse.Find((PropertyGridItem x) => x.Cmf == pertField2.Bv().ParentProperty.Name));
						}
						else
						{
							newItem.A(listToReuse.AddCategory(newItem.B()));
							newItem.SetHeader(newItem.d() != null);
						}
					}
					newItem.SetReadOnly(!table.GetScopeContext().o(column));
					listToReuse.Add(newItem);
				}
				return listToReuse;
			}

			public string GetGridObjectClassName()
			{
				return property.BW().GetGridObjectClassName();
			}

			public string GetGridObjectInstanceName()
			{
				return property.BW().GetGridObjectInstanceName();
			}

			public string GetGridObjectDescription()
			{
				return property.BW().GetGridObjectDescription();
			}
		}
	}
}
