using App.Elements;
using App.Facility;
using App.Properties;
using App.Tables;
using App.Bindings;
using App.Definitions;
using AutoCompleteProviders;

namespace AddInContexts
{
	/// <summary>
	/// The value of an expression that names a table or a repeat group rather than one of its
	/// cells: the table (null for a repeat group), the repeat-group property (null for a table),
	/// the object run space the rows are read in, and the element run space that holds the rows
	/// when the reference was written with the table's keyword (otherwise null). A static value is
	/// copied before it is bound to a run space, so the original is never changed.
	/// </summary>
	internal class RowReferenceInfo
	{
		private readonly Table2 table;
		private readonly RepeatingPropertyDefinition repeatingProperty;
		private ObjectRunSpace objectRunSpace;
		private readonly ElementRunSpace elementRunSpace;

		public RowReferenceInfo(Table2 table, RepeatingPropertyDefinition repeatingProperty, ObjectRunSpace objectRunSpace, ElementRunSpace elementRunSpace)
		{
			this.table = table;
			this.repeatingProperty = repeatingProperty;
			this.objectRunSpace = objectRunSpace;
			this.elementRunSpace = elementRunSpace;
		}

		/// <summary>
		/// The table, or null for a repeat group.
		/// </summary>
		public Table2 a() => this.table;

		public Table2 GetTable() => this.table;

		/// <summary>
		/// The object run space the rows are read in.
		/// </summary>
		public ObjectRunSpace GetRunSpace() => this.objectRunSpace;

		/// <summary>
		/// The repeat-group property, or null for a table.
		/// </summary>
		public RepeatingPropertyDefinition GetRepeatingProperty() => this.repeatingProperty;

		/// <summary>
		/// The element run space holding the table's rows, or null.
		/// </summary>
		public ElementRunSpace GetElementRunSpace() => this.elementRunSpace;

		public void SetRunSpace(ObjectRunSpace runSpace)
		{
			this.objectRunSpace = runSpace;
		}

		public RowReferenceInfo Copy() => new RowReferenceInfo(this.table, this.repeatingProperty, this.objectRunSpace, this.elementRunSpace);

		/// <summary>
		/// The row the context references now, found by the table's reference search (only in the
		/// keyword's element run space when the reference was written with it). A repeat group has
		/// no referenced row: the resolver then holds none, which the caller reports.
		/// </summary>
		public ElementResolver ResolveRow(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, ElementRunSpace tableElementRunSpace, int? column, IRuleReporter errorReporter)
		{
			ObjectRunSpace owner = this.objectRunSpace ?? objectRunSpace;
			if (this.table == null || owner == null)
			{
				return new ElementResolver(null, null);
			}
			RowLookup lookup = this.table.ResolveReference(tokenRunSpace, owner, tableElementRunSpace, this.elementRunSpace, this.elementRunSpace != null, ((ElementRunSpace)owner).GetRunSpaceContext(), errorReporter);
			return new ElementResolver(lookup.found, owner, lookup.index);
		}

		/// <summary>
		/// The run space that holds the states of the row the context references now.
		/// </summary>
		public ElementRunSpace ResolveElement(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, ElementRunSpace tableElementRunSpace, IRuleReporter errorReporter)
		{
			ObjectRunSpace owner = this.objectRunSpace ?? objectRunSpace;
			if (this.table == null || owner?.ObjectProcesses == null)
			{
				return null;
			}
			RowLookup lookup = this.table.ResolveReference(tokenRunSpace, owner, tableElementRunSpace, this.elementRunSpace, this.elementRunSpace != null, ((ElementRunSpace)owner).GetRunSpaceContext(), errorReporter);
			return lookup.index < 0 ? null : owner.ObjectProcesses[this.table.Parent.GetTables().IndexOf(this.table)].GetRunSpace(lookup.index);
		}
	}
}
