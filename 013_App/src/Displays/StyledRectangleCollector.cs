namespace Displays
{
	/// <summary>
	/// Abstract base class for the two-point drag shape collectors.
	/// </summary>
	internal abstract class StyledRectangleCollector : Presentation.GraphicCollector
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="StyledRectangleCollector"></see> class.
		/// </summary>
		/// <param name="context">The model context.</param>
		public StyledRectangleCollector(GraphicsContainer context) : base(context)
		{
		}

		/// <summary>
		/// Set the parameters on the given rectangle.
		/// </summary>
		/// <param name="rectangle">The rectangle.</param>
		/// <param name="width">New width.</param>
		/// <param name="height">New height.</param>
		/// <param name="rotation">New rotation angle.</param>
		protected override void SetRectangleParams(App.ModelHelper.IDrawingElement rectangle, double width, double height, double rotation)
		{
			((App.Expressions.ILineConfig)rectangle).SetParameters(width, height, 4289331200u, rotation, 0d, EvlaRex.LineStyle.Solid, 4278190335u, 0d, true);
		}
	}
}
