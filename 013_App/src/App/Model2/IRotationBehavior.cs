/*
 * Pairs a read-only Supports flag with a settable Parent flag, once for location and once for
 * orientation.
 */
namespace App.Model2
{
	internal interface IRotationBehavior
	{
		bool SupportsRotationChangesLocation { get; }

		bool ParentRotationChangesLocation { get; set; }

		bool SupportsRotationChangesOrientation { get; }

		bool ParentRotationChangesOrientation { get; set; }
	}
}
