/*
 * Holds the breakpoint collection that a grid binds to, with Breakpoint's own properties as its
 * columns, and the per-run hit record that Breakpoint.ShouldBreak reads and updates.
 */
using System.ComponentModel;
using Engine;
using ValueProviders;

namespace AgentStatistics
{
	#region class BreakpointList

	internal class BreakpointList : BindingList<Breakpoint>, ITypedList
	{
		private static readonly PropertyDescriptorCollection MyPropertyCollection = TypeDescriptor.GetProperties(typeof(Breakpoint));

		public BreakpointList()
		{
		}

		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			return MyPropertyCollection;
		}

		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			return null;
		}
	}

	internal class BreakpointHitState
	{
		internal int HitCount = 0;
		/// <summary>
		/// AnyValue is what the first WhenChanged evaluation in a run is compared against.
		/// </summary>
		internal ExpressionValue LastValue = ExpressionValue.AnyValue;

		internal BreakpointHitState()
		{
		}
	}

	#endregion
}
