/*
 * Converts between a height and a floor area, and gives PointF outlines that approximate the shape
 * at a height.
 */
using System.Drawing;

namespace Engine
{
	interface IShapeGeometry
	{
		double AreaForHeight(double heightAboveGLAmount);
		double HeightForArea(double floorArea);
		PointF[] ShapeApproximationForHeight(double heightAboveGLAmount);
	}
}
