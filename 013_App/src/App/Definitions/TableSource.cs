/*
 * Describes where a table's rows come from: either a Table2 bound to an object run space and
 * element, or a RepeatGroup. Counting and naming use whichever is set, preferring the Table2. The
 * constructor moves RunSpace up the parent chain until its model is related to the table's owner,
 * so the stored run space may be an ancestor of the one passed in.
 */
using App.Elements;
using App.Facility;
using App.Properties;
using App.Tables;

namespace App.Definitions
{
	internal readonly struct TableSource
	{
		public TableSource(Table2 argTable, RepeatGroup argDataSet, ObjectRunSpace argObjectRunSpace, ElementRunSpace argElementRunSpace, string argContextID)
		{
			Table = argTable;
			DataTable = argDataSet;
			RunSpace = argObjectRunSpace;
			Element = argElementRunSpace;
			ContextName = argContextID;

			// If a table has an associated object, walk up the object run space hierarchy until
			// the object's model is related to the model that owns the table.
			while (Table != null && RunSpace != null
				&& (RunSpace.Definition.definition as FacilityModel).CompareInheritance(Table.Parent) != FacilityModel.FacilityRelation.Related)
			{
				// A null parent ends the loop with RunSpace null, which QualifiedName treats like
				// the root.
				RunSpace = RunSpace.ParentObjectRunSpace2;
			}
		}

		/// <summary>
		/// Table wins when both are set; Empty returns 0.
		/// </summary>
		public int CountRows()
		{
			if (Table != null)
                return Table.FindRowIndex(null, Element, RunSpace);
			if (DataTable != null)
				return DataTable.Rows.Count;
			return 0;
		}

		public int CountRows(RefSetCache argReferenceID)
		{
			if (Table != null)
                return Table.ResolveIndex(argReferenceID, RunSpace);
			if (DataTable != null)
				return DataTable.Rows.Count;
			return 0;
		}

		public string BareName => Table?.Name ?? DataTable?.Name ?? string.Empty;

		public string QualifiedName
        {
			get
            {
				// Example: table Orders under run space Line1.Cell gives "Line1.Cell.Orders", and
				// just "Orders" at the root.
				return RunSpace == null || ((ElementRunSpace)RunSpace).IsRoot()
					? BareName
					: RunSpace.HierarchicalName + "." + BareName;
			}
        }

		public bool IsSharedTable()
		{
			if (Table != null && Table.HasTableIndex())
				return true;
			return false;
		}

		public bool IsOwned()
		{
			if (Table != null)
				return true;
			if (DataTable != null && !DataTable.IsAReference())
				return true;
			return false;
		}

		public static readonly TableSource Empty = new TableSource();

		public readonly Table2 Table;
		public readonly RepeatGroup DataTable;
		public readonly ObjectRunSpace RunSpace;
		public readonly ElementRunSpace Element;
		public readonly string ContextName;
	}
}
