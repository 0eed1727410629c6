/*
 * Services a construction tool asks of its host view: selection from a list through success and
 * cancel callbacks, box selection, snapping to a line or the grid, the size of one pixel, view
 * extents, and construction-line display objects.
 */
using System;
using System.Collections.Generic;
using AldaLix;

namespace App.Model2
{
	internal interface IConstructionHost
	{
		void PromptForSelection(Action<object> onSelected, Action onCancelled, IList<ListItem> items);

		IBoxSelection BoxSelection { get; }

		TimedOffset SnapToLineRequest(Vector3 position, Vector3 linePosition, Vector3 lineDirection);

		Vector3 SnapToGridRequest(Vector3 position);

		double SinglePixelSizeRequest();

		Tuple<Vector3, Vector3> ViewExtentRequest();

		IConstructionLines CreateConstructionLines();
	}
}
