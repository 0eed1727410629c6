using App.Bindings;
using App.Elements;
using App.Facility;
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
		/// Reads the row through the table reference, with this row in place of the caller's.
		/// </summary>
		public ElementResolver ResolveRow(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, ElementRunSpace tableElementRunSpace, int? rowIndex, IRuleReporter errorReporter)
		{
			return info.ResolveRow(tokenRunSpace, objectRunSpace, tableElementRunSpace, row, errorReporter);
		}

		public ElementRunSpace ResolveElement(IRunSpaceContext tokenRunSpace, ObjectRunSpace objectRunSpace, ElementRunSpace tableElementRunSpace, IRuleReporter errorReporter)
		{
			return info.ResolveElement(tokenRunSpace, objectRunSpace, tableElementRunSpace, errorReporter);
		}

		public override bool Equals(object obj)
		{
			return obj is ExplicitRow other && other.row == row && other.info.a() == info.a() && other.info.B() == info.B() && other.info.b() == info.b();
		}

		public override int GetHashCode() => row;
	}
}
