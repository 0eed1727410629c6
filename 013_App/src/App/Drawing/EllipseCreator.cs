/*
 * Builds ellipses from collected points: the preview is the scene's ellipse graphic, and the
 * finished shape is added to the container with the first point as center and the second as size.
 */
using App.ModelHelper;
using Displays;

namespace App.Drawing
{
	// Creates an ellipse from the collected points.
	internal class EllipseCreator : StyledRectangleCollector
	{
		// Initialization methods
		public EllipseCreator( GraphicsContainer iParent ) : base( iParent )
		{ }

		protected override IDrawingElement CreateRectangle( IModelScene iFactory )
		{
			return iFactory.CreateEllipse();
		}

		protected override Shape CreateObject( GraphicsContainer iDatabase )
		{
			return iDatabase.CreateEllipse( collectedPoints[0], collectedPoints[1] );
		}
	}
}
