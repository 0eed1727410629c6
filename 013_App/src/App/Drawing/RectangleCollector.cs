namespace App.Drawing
{
	/// <summary>
	/// Shape collector for Rectangle objects.
	/// </summary>
	internal class RectangleCollector : Displays.StyledRectangleCollector
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RectangleCollector"></see> class.
		/// </summary>
		/// <param name="context">The model context.</param>
		public RectangleCollector(Displays.GraphicsContainer context) : base(context)
		{
		}

		/// <summary>
		/// Create a rectangle, to be used for the collector.
		/// </summary>
		/// <param name="scene">The graphic display.</param>
		/// <returns>
		/// A rectangle.
		/// </returns>
		protected override App.ModelHelper.IDrawingElement CreateRectangle(App.ModelHelper.IModelScene scene)
		{
			// The preview uses the scene's rectangle primitive. The model object is built
			// separately in CreateObject.
			return scene.CreateRectangle();
		}

		/// <summary>
		/// Create the rectangle object.
		/// </summary>
		/// <param name="context">The model context.</param>
		/// <returns>The rectangle object created.</returns>
		protected override Shape CreateObject(Displays.GraphicsContainer context)
		{
			// Called only once both corners exist, so indexes 0 and 1 are valid here.
			return context.CreateRectangle(this.collectedPoints[0], this.collectedPoints[1]);
		}
	}
}
