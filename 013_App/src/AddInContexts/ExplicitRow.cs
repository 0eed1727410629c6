using App.Bindings;
using App.Elements;
using App.Facility;
using App.Model;
using App.Properties;
using App.Tables;
using AutoCompleteProviders;
using Engine;

namespace AddInContexts
{
	/// <summary>
	/// The value of an expression that names one row of a table by number, e.g. Table[3]: the
	/// row, the token of the row's key, whether the row was given as a constant, and the table
	/// reference it is read through. Two values are equal when they name the same row of the same
	/// table in the same run space.
	/// </summary>
	internal class ExplicitRow
	{
		private readonly int row;
		private readonly int? rowToken;
		private readonly bool isConstant;
		private readonly RowReferenceInfo info;

		public ExplicitRow(int row, int? rowToken, bool isConstant, RowReferenceInfo info)
		{
			this.row = row;
			this.rowToken = rowToken;
			this.isConstant = isConstant;
			this.info = info;
		}

		public int Row() => row;

		/// <summary>
		/// The row's property values, read in the table reference's run space when it has one. Rows
		/// are numbered from 1 in expressions, as columns are; a row out of range gives a resolver
		/// with no row, which the caller reports.
		/// </summary>
		public ElementResolver ResolveRow(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, ElementRunSpace tableElementRunSpace, int? column, IRuleReporter errorReporter)
		{
			int index = row - 1;
			ObjectRunSpace owner = info.GetRunSpace() ?? objectRunSpace;
			TableRow found = null;
			if (info.a() != null)
			{
				if (index >= 0 && index < info.a().GetNameStore().d().Count)
				{
					found = info.a().GetNameStore().d()[index];
				}
			}
			else if (owner != null)
			{
				found = ((RepeatGroup)owner.Definition.propertyGroup[info.GetRepeatingProperty().dup]).FindRow(index);
			}
			return found != null ? new ElementResolver(found, owner, index) : new ElementResolver(null, null);
		}

		/// <summary>
		/// The run space that holds the row's states; a repeat group row has none.
		/// </summary>
		public ElementRunSpace ResolveElement(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, ElementRunSpace tableElementRunSpace, IRuleReporter errorReporter)
		{
			Table2 table = info.a();
			ObjectRunSpace owner = info.GetRunSpace() ?? objectRunSpace;
			if (table == null || owner?.ObjectProcesses == null || row < 1)
			{
				return null;
			}
			return owner.ObjectProcesses[table.Parent.GetTables().IndexOf(table)].GetRunSpace(row - 1);
		}

		public override bool Equals(object obj)
		{
			return obj is ExplicitRow other && other.row == row && other.info.a() == info.a() && other.info.GetRepeatingProperty() == info.GetRepeatingProperty() && other.info.GetRunSpace() == info.GetRunSpace();
		}

		public override int GetHashCode() => row;
	}
}
