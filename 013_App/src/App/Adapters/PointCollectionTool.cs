/*
 * Inserts one point into an existing path shape chosen by the snap service, and shows a vertex
 * handle and a rubber-band line while the pointer moves. AdjustLastPoint updates that preview.
 * CollectPoint inserts the point, raises PointAdded and clears the preview, and FinishCollection
 * and CancelCollection also remove it. Snapping of collected points is reported as off.
 */
using AgentPopulations;
using App.Model2;
using App.ModelHelper;
using Displays;
using Presentation;
using System.Linq;

namespace App.Adapters
{
	internal class PointCollectionTool : ICollectionTool, ISnapSettings
	{
		/// <summary>
		/// Preview overlay objects, created lazily in AdjustLastPoint and destroyed and nulled in
		/// CancelCollection.
		/// </summary>
		IDrawingElement lastPointHandle;
		IPolylineBuilder lastLine;
		GraphicsContainer container;
		/// <summary>
		/// Line anchor from the previous snap result; when it changes, the preview line is rebuilt
		/// from the new anchor.
		/// </summary>
		AldaLix.Vector3 LastFloater;

		public PointCollectionTool(GraphicsContainer container)
		{
			this.container = container;
		}

		public event PointAddedHandler PointAdded;

		public delegate void PointAddedHandler(IPathShape shape, int index, AldaLix.Vector3 point, int insertPos);

		public void AddPointAdded(PointAddedHandler handler)
		{
			PointAdded += handler;
		}

		private void HostPointCollectedCore(IPathShape shape, int index, AldaLix.Vector3 lastPoint, int prevPointCount)
		{
			if (PointAdded != null)
			{
				PointAdded(shape, index, lastPoint, prevPointCount);
			}
		}

		/// <summary>
		/// Succeeds only when the snap hits a shape; the value returned by InsertPoint becomes the
		/// event's last argument. Returns Continue after inserting, or Cancel when nothing is hit.
		/// </summary>
		public TargetSet CollectPoint(AldaLix.Vector3 worldPoint, IDisplayContainer collectionSource, IConstructionHost options)
		{
			var calculatedPoint = container.GetSnapService().CalculatePoint(worldPoint, options);
			if (calculatedPoint.theObject != null)
			{
				int index = calculatedPoint.theObject.InsertPoint(calculatedPoint.theIndex, calculatedPoint.thePoint);
				HostPointCollectedCore(calculatedPoint.theObject, calculatedPoint.theIndex, calculatedPoint.thePoint, index);
				CancelCollection();
				return TargetSet.Continue;
			}
			return TargetSet.Cancel;
		}

		public bool SnapPointCollection { get { return false; } }

		public void AdjustLastPoint(AldaLix.Vector3 pt, IConstructionHost options)
		{
			var calculatedPoint = container.GetSnapService().CalculatePoint(pt, options);
			// The handle follows the snapped point when a shape is hit, otherwise the raw pointer
			// position.
			AldaLix.Vector3 worldPoint = pt;
			if (calculatedPoint.theObject != null)
			{
				worldPoint = calculatedPoint.thePoint;
			}
			if (lastPointHandle == null)
				lastPointHandle = container.Overlay.CreateVertexHandleAt(worldPoint);
			else
				lastPointHandle.MoveTo(worldPoint);

			// The line is dropped for every float line and whenever the anchor moves; both
			// operands are evaluated because of the non-short-circuit |.
			if (calculatedPoint.LineType == SnapService.PointCollectionLineType.FloatLine | LastFloater != calculatedPoint.myLastFloater)
			{
				if (lastLine != null)
				{
					lastLine.Destroy();
					lastLine = null;
				}
			}

			// The line runs from the anchor to the snapped point even when no shape was hit.
			if (calculatedPoint.LineType == SnapService.PointCollectionLineType.StaticLine | calculatedPoint.LineType == SnapService.PointCollectionLineType.FloatLine)
			{
				if (lastLine == null)
				{
					// Create a line from the previous point.
					lastLine = container.Overlay.CreateLineAt(calculatedPoint.myLastFloater);
				}

				// Modify the line to go to the point.
				lastLine.AdjustLastPointTo(calculatedPoint.thePoint);
			}

			// store last floater.
			LastFloater = calculatedPoint.myLastFloater;
		}

		/// <summary>
		/// Ignores kind and point and reports no result after clearing the preview.
		/// </summary>
		public OptionalTarget FinishCollection(ChangeKind kind, AldaLix.Vector3 worldPoint)
		{
			CancelCollection();
			return OptionalTarget.FinishCollectionReportingNoResult;
		}

		public void CancelCollection()
		{
			if (lastPointHandle != null)
			{
				lastPointHandle.Destroy();
				lastPointHandle = null;
			}
			if (lastLine != null)
			{
				lastLine.Destroy();
				lastLine = null;
			}
		}
	}
}
