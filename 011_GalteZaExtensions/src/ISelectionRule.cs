using System.Collections.Generic;
using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Picks one candidate from many; a rule that also implements IComparable of ISelectionRule is ordered against others.
	/// </summary>
	public interface ISelectionRule
	{
		/// <summary>The chosen candidate's context, or null to choose none.</summary>
		IExecutionContext Select(IEnumerable<IExecutionContext> candidates);
	}
}
