/*
 * Wraps model tables for a diagram view. TableDiagrammer_Table builds its column list from a
 * table's property definitions followed by its state variables, wrapping each in a
 * TableDiagrammer_Column. TableDiagrammer_Relation stores both ends of a link as "Table.Column"
 * strings, in the same format as FullColumnName, together with a relation kind for each end. Table
 * positions are plain settable coordinates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using App.Model;
using App.Tables;
using App.ViewStates;

namespace Dorvetec.Subdermal
{
	/// <summary>
	/// This is a simple wrapper around a table column that carries a little extra information
	/// for the column tooltip in the diagram
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	class TableDiagrammer_Column
	{
		/// <summary>
		/// Exactly one of these two fields is set, depending on which constructor was used.
		/// </summary>
		private readonly PropertyDefinition _propertyColumn;
		private readonly StateVariable2 _stateColumn;

		public TableDiagrammer_Column(PropertyDefinition column)
		{
			_propertyColumn = column;
		}

		public TableDiagrammer_Column(StateVariable2 column)
		{
			_stateColumn = column;
		}

		/// <summary>
		/// Falls back to "Unknown" when the chosen source has a null name.
		/// </summary>
		public string ColumnName => _propertyColumn?.Name ?? _stateColumn?.Name ?? "Unknown";

		public string FullColumnName
		{
			get
			{
				if (_propertyColumn != null)
				{
					return $"{_propertyColumn.HXb.Name}.{_propertyColumn.Name}";
				}
				if (_stateColumn != null)
				{
					// For example, state variable Level in table Tank gives "Tank.Level".
					return $"{_stateColumn.GetContainingTable().Name}.{_stateColumn.Name}";
				}
				return "Unknown";
			}
		}

		public bool IsState => _stateColumn != null;

		public bool IsKey => _propertyColumn?.bk() ?? false;
	}

	[System.Reflection.Obfuscation(Exclude = true)]
	class TableDiagrammer_Relation
	{
		public TableDiagrammer_Relation(Table2 from, string fromFKColName, SeriesKind fromRelation, Table2 to, string toKeyColName, SeriesKind toRelation)
		{
			From = $"{from.Name}.{fromFKColName}";
			FromRelation = fromRelation;
			To = $"{to.Name}.{toKeyColName}";
			ToRelation = toRelation;
		}

		public string From { get; }

		public SeriesKind FromRelation { get; }

		public string To { get; }

		public SeriesKind ToRelation { get; }
	}

	// Tables only display some of the columns in a table.  The name field must be unique
	// among all of the columns in a table.
	[System.Reflection.Obfuscation(Exclude = true)]
	class TableDiagrammer_Table
	{
		public TableDiagrammer_Table(Table2 table)
		{
			TableName = table.Name;

			IEnumerable<TableDiagrammer_Column> keyColumns = from c in table.GetScopeContext().GetPropertyDefinitions() select new TableDiagrammer_Column(c);
			// OfType drops any state that is not a StateVariable2. Property columns come first in
			// the resulting list.
			IEnumerable<TableDiagrammer_Column> stateColumns = from c in table.GetScopeContext().GetStateDefinition().GetStates().OfType<StateVariable2>() select new TableDiagrammer_Column(c);

			Columns = new Collection<TableDiagrammer_Column>(keyColumns.Concat(stateColumns).ToList());
		}

		public string TableName { get; }

		public Collection<TableDiagrammer_Column> Columns { get; }

		public TableDiagrammer_Column this[string columnName]
		{
			get
			{
				// A null or empty name throws rather than searching.
				if (string.IsNullOrEmpty(columnName))
				{
					throw new ArgumentException("columnName");
				}
				// The match is ordinal and case-sensitive. It returns null when nothing matches,
				// and SingleOrDefault throws InvalidOperationException if two columns share the
				// name, which is why names must be unique.
				return Columns.SingleOrDefault(col => string.Equals(col.ColumnName, columnName, StringComparison.Ordinal));
			}
		}

		public int PositionX { get; set; }

		public int PositionY { get; set; }
	}
}
