using System;
using App.Containers;
using App.Facility;

namespace App.Expressions2
{
	/// <summary>
	/// A candidate object a constraint or a selection condition is tested against, with the table
	/// column and row it was found in (row -1 for global-list rows). Filters are compared by value.
	/// Besides the default (Empty), three markers carry no candidate: None (no filter applies),
	/// Any (every candidate is acceptable) and CNp (no candidate chosen yet).
	/// </summary>
	internal readonly struct ConstraintFilter : IEquatable<ConstraintFilter>
	{
		public static readonly ConstraintFilter Empty = default(ConstraintFilter);

		public static readonly ConstraintFilter None = new ConstraintFilter(null, null, -2);

		public static readonly ConstraintFilter Any = new ConstraintFilter(null, null, -3);

		public static readonly ConstraintFilter CNp = new ConstraintFilter(null, null, -4);

		private readonly ObjectRunSpace candidate;
		private readonly TableColumnInfo column;
		private readonly int rowIndex;

		public ConstraintFilter(ObjectRunSpace candidate, TableColumnInfo column, int rowIndex)
		{
			this.candidate = candidate;
			this.column = column;
			this.rowIndex = rowIndex;
		}

		/// <summary>
		/// The candidate object.
		/// </summary>
		public ObjectRunSpace A() => this.candidate;

		public TransferNode Node => this.candidate as TransferNode;

		/// <summary>The candidate node under its short name (the node router reads a destination candidate so).</summary>
		public TransferNode a() => Node;

		public TableColumnInfo Column => this.column;

		public int RowIndex => this.rowIndex;

		/// <summary>
		/// The table-column list the candidate came from (its table and owner run space), read by a
		/// process started for the candidate as the row reference its token's table rows are fenced to.
		/// </summary>
		public TableColumnInfo GetRowReference() => Column;

		/// <summary>The candidate's row in that table, the fence the started token's table rows take.</summary>
		public int GetFence() => RowIndex;

		public bool Equals(ConstraintFilter other)
		{
			return ReferenceEquals(this.candidate, other.candidate) && ReferenceEquals(this.column, other.column) && this.rowIndex == other.rowIndex;
		}

		public override bool Equals(object obj) => obj is ConstraintFilter other && Equals(other);

		public override int GetHashCode()
		{
			int hash = this.candidate == null ? 0 : this.candidate.GetHashCode();
			hash = hash * 31 + (this.column == null ? 0 : this.column.GetHashCode());
			return hash * 31 + this.rowIndex;
		}
	}
}
