using System.Linq;
using System.Reflection;

namespace EvlaRex
{
	/// <summary>
	/// Used to specify how an entity transitions from one link segment to another.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal enum LinkSegmentTransitionType
	{
		/// <summary>
		/// Specifies that when an entity travels a link with multiple segments, when it gets to the end of 
		/// each segment, it will do a smooth transition using the Animation.UpdateInterval. This yields a smooth-looking animation,
		/// but does not accurately show the entity position in the various link segments.
		/// </summary>
		Smooth,

		/// <summary>
		/// Specifies that when an entity travels a link with multiple segments, when it gets to the end of 
		/// each segment, it will transition to the next segment immediately. This yields an accurate display of the 
		/// entities position in the various link segments.
		/// </summary>
		Immediate
	}
}
