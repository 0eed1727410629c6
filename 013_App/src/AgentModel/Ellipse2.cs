/*
 * Defines the ellipse shape held in a graphics container. It is built from a center, a size and
 * the container, like the other line-styled shapes. It names its XML element and supplies a nested
 * display whose graphic is an ellipse made by the scene.
 */
using AgentPopulations;
using App.Expressions;
using App.ModelHelper;
using App.Tokens;
using Displays;
using Presentation;
using AldaLix;

namespace AgentModel
{
	// This class wraps an ellipse shape
	internal class Ellipse2 : LineStyledShape
	{
		/// <summary>
		/// GraphicsContainer.CreateReaderFromName switches on this constant to rebuild ellipses
		/// from saved XML, so changing it changes which saved elements read back as ellipses.
		/// </summary>
		internal const string EllipseElementName = "Ellipse";

		public Ellipse2( Vector3 iCenter, Vector3 iSize, GraphicsContainer iDatabase ) : base( iCenter, iSize, iDatabase ) { }

		public override IDisplayInstance CreateDisplayInstance( IModelScene iFactory, ChangeKind iParent, DisplayRole iTool, Vector3 iWorld )
		{
			return new EllipseDisplay( this, iFactory, iParent, iWorld );
		}

		// Asking questions
		protected override string XmlElementName
		{
			get { return EllipseElementName; }
		}

		public override string ToString()
		{
			return BitmapFactory.O();
		}
		//////////////////////////////////////////////////////////////
		/// Drawing the graphics on the screen
		/// 
		/////////////////////////////////////////////////////////////
		private class EllipseDisplay : LineStyledShape.ShapeDisplay
		{
			public EllipseDisplay( Ellipse2 iParent, IModelScene iFactory, ChangeKind iGame, Vector3 iWorld ) : base( iParent, iFactory, iGame, iWorld ) { }

			protected override ILineConfig CreateGraphic( IModelScene iFactory )
			{
				return iFactory.CreateEllipse();
			}
		}
	}
}
