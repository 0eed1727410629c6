namespace Containers
{
	/// <summary>
	/// A resource that can be seized for a requirement, with the resource item it came from, its
	/// rank data and its place in the order the candidates were collected in. A lower selection
	/// value ranks better (SeizeResourceRequirement.GetSelectionValue negates the Largest goals).
	/// </summary>
	internal readonly struct ConstraintCandidate
	{
		private static readonly CandidateComparer comparer = new CandidateComparer();

		private readonly App.Facility.ObjectRunSpace resource;

		private readonly App.Expressions2.ConstraintFilter filter;

		private readonly double selectionValue;

		private readonly bool allocated;

		private readonly bool sameMode;

		private readonly int index;

		private readonly int units;

		/// <param name="allocated">The resource already holds units for, or travels on a request of, the owner.</param>
		/// <param name="sameMode">That request moves in the mode the requirement asks for.</param>
		/// <param name="index">The candidate's place in the order the candidates were collected in.</param>
		/// <param name="units">The units the owner wants of this resource.</param>
		public ConstraintCandidate(App.Facility.ObjectRunSpace resource, App.Expressions2.ConstraintFilter filter, double selectionValue, bool allocated, bool sameMode, int index, int units)
		{
			this.resource = resource;
			this.filter = filter;
			this.selectionValue = selectionValue;
			this.allocated = allocated;
			this.sameMode = sameMode;
			this.index = index;
			this.units = units;
		}

		public App.Facility.ObjectRunSpace Resource()
		{
			return resource;
		}

		public App.Expressions2.ConstraintFilter Filter()
		{
			return filter;
		}

		public int Index()
		{
			return index;
		}

		public int Units()
		{
			return units;
		}

		/// <summary>
		/// Orders the candidates best first: a resource already allocated to the owner before one
		/// that is not, among those one already moving in the requested mode first, then the lower
		/// selection value, and on a tie the earlier collected candidate, so that equal values keep
		/// the collected order.
		/// </summary>
		public static System.Collections.Generic.IComparer<ConstraintCandidate> GetComparer()
		{
			return comparer;
		}

		private sealed class CandidateComparer : System.Collections.Generic.IComparer<ConstraintCandidate>
		{
			public int Compare(ConstraintCandidate x, ConstraintCandidate y)
			{
				if (x.allocated != y.allocated)
				{
					return x.allocated ? -1 : 1;
				}
				if (x.sameMode != y.sameMode)
				{
					return x.sameMode ? -1 : 1;
				}
				int result = x.selectionValue.CompareTo(y.selectionValue);
				if (result != 0)
				{
					return result;
				}
				return x.index.CompareTo(y.index);
			}
		}
	}
}
