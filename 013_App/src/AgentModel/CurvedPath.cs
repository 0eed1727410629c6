/*
 * A polyline that stores, as its points, the open curve CurveSmoother samples from each new list
 * of path points.
 */
using System.Collections.Generic;
using App;
using App.ChartHosting;
using App.Elements2;
using AldaLix;

namespace AgentModel
{
	internal class CurvedPath : Polyline
	{
		public CurvedPath(SceneDisplay scene)
			: base(scene)
		{
		}

		protected override void UpdatePoints(IList<Vector3> pathPoints)
		{
			points = new CurveSmoother(closed: false).Smooth(pathPoints);
		}
	}
}
