using System;
using System.Linq;
using App.Facility;
using App.Model;
using App.Tables;

namespace App.Expressions2
{
	/// <summary>
	/// A model table's column used as a list: the table, the object the list is read from, the
	/// column (a property or a state variable, the other one null) and the rows making up the list
	/// (null for all rows). Two infos are equal when they name the same table, context and column
	/// and the same rows in the same order.
	/// </summary>
	internal sealed class TableColumnInfo : IEquatable<TableColumnInfo>
	{
		private readonly Table2 table;
		private readonly ObjectRunSpace context;
		private readonly PropertyDefinition property;
		private readonly StateVariable2 state;
		private readonly int[] rowIndices;

		public TableColumnInfo(Table2 table, ObjectRunSpace context, PropertyDefinition property, int[] rowIndices)
		{
			this.table = table;
			this.context = context;
			this.property = property;
			this.rowIndices = rowIndices;
		}

		public TableColumnInfo(Table2 table, ObjectRunSpace context, StateVariable2 state, int[] rowIndices)
		{
			this.table = table;
			this.context = context;
			this.state = state;
			this.rowIndices = rowIndices;
		}

		/// <summary>The table holding the column.</summary>
		public Table2 A() => this.table;

		/// <summary>The object the list is read from.</summary>
		public ObjectRunSpace a() => this.context;

		/// <summary>The column's table, as a started process fences its token's table rows to it.</summary>
		public Table2 GetTable() => A();

		/// <summary>The object the list is read from (a()), as a started process fences its token's table rows in it.</summary>
		public ObjectRunSpace GetRunSpace() => a();

		/// <summary>The column's property, or null for a state column.</summary>
		public PropertyDefinition GetProperty() => this.property;

		/// <summary>The column's state variable, or null for a property column.</summary>
		public StateVariable2 GetState() => this.state;

		/// <summary>The rows making up the list, or null for all rows.</summary>
		public int[] GetRowIndices() => this.rowIndices;

		/// <summary>The list's name: its column's name.</summary>
		public string GetName() => this.property?.Name ?? this.state?.Name;

		/// <summary>The list's display name: its column's display name.</summary>
		public string GetDisplayName() => this.property?.DisplayName ?? this.state?.DisplayName;

		/// <summary>The list's documentation: its column's description.</summary>
		public string GetDescription() => this.property?.Description ?? this.state?.Description;

		public bool Equals(TableColumnInfo other)
		{
			if (other is null)
				return false;
			if (ReferenceEquals(this, other))
				return true;
			return this.table == other.table && this.context == other.context && this.property == other.property && this.state == other.state
				&& (this.rowIndices == other.rowIndices || (this.rowIndices != null && other.rowIndices != null && this.rowIndices.SequenceEqual(other.rowIndices)));
		}

		public override bool Equals(object obj) => this.Equals(obj as TableColumnInfo);

		public override int GetHashCode()
		{
			int hash = 17;
			if (this.table != null)
				hash = hash * 23 + this.table.GetHashCode();
			if (this.context != null)
				hash = hash * 23 + this.context.GetHashCode();
			if (this.property != null)
				hash = hash * 23 + this.property.GetHashCode();
			if (this.state != null)
				hash = hash * 23 + this.state.GetHashCode();
			if (this.rowIndices != null)
				foreach (int row in this.rowIndices)
					hash = hash * 23 + row;
			return hash;
		}
	}
}
