namespace Presentation
{
	/// <summary>
	/// Abstract base - shape collector for two point drag.
	/// </summary>
	internal abstract class GraphicCollector : Displays.RectangleCollectorBase<App.ModelHelper.IDrawingElement>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GraphicCollector"></see> class.
		/// </summary>
		/// <param name="context">The context.</param>
		public GraphicCollector(Displays.GraphicsContainer context) : base(context)
		{
		}

		/// <summary>
		/// Move the rectangle to the given position.
		/// </summary>
		/// <param name="rectangle">The rectangle.</param>
		/// <param name="position">The new position.</param>
		protected override void MoveTo(App.ModelHelper.IDrawingElement rectangle, AldaLix.Vector3 position)
		{
			// The preview element is moved directly. The model object does not exist yet.
			rectangle.MoveTo(position);
		}

		/// <summary>
		/// Destroy the rectangle.
		/// </summary>
		/// <param name="rectangle">The rectangle.</param>
		protected override void DestroyRectangleCore(App.ModelHelper.IDrawingElement rectangle)
		{
			// Removes the preview element from the scene.
			rectangle.Destroy();
		}
	}
}
