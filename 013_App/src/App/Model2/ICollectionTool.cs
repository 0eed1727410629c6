/*
 * Contract for a tool that gathers points: CollectPoint adds a point with a placeholder display,
 * and AdjustLastPoint moves the latest one, both consulting an IConstructionHost. FinishCollection
 * or CancelCollection then ends the gathering.
 */
using AgentPopulations;
using Displays;
using AldaLix;

namespace App.Model2
{
	internal interface ICollectionTool
	{
		// Collect a point.
		TargetSet CollectPoint(Vector3 position, IDisplayContainer placeholder, IConstructionHost query);

		// Adjust last point.
		void AdjustLastPoint(Vector3 position, IConstructionHost query);

		// Finished.
		OptionalTarget FinishCollection(ChangeKind userAction, Vector3 actualLocation);

		// Cancelled
		void CancelCollection();
	}
}
