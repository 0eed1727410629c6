/*
 * Collects points for a button shape. It supplies a button element from the scene and fixes its
 * parameters as a clickable "Button". It then builds the final shape from the first two collected
 * points.
 */
namespace App.Expressions
{
	using App.ModelHelper;
	using Presentation;
	using Displays;

	using App.Drawing;
	using App.Tokens;
	using AgentModel;

	internal class ButtonObjectFactory : GraphicCollector
	{
		private ChartSettings settings;

		public ButtonObjectFactory(GraphicsContainer container) : base(container)
		{
		}

		public ButtonObjectFactory(GraphicsContainer container, ChartSettings chartSettings) : base(container)
		{
			settings = chartSettings;
		}

		/// <summary>
		/// The cast requires the element to implement IDisplayClickable; the depth and size come
		/// from the caller, while the label and final factor are fixed.
		/// </summary>
		protected override void SetRectangleParams(IDrawingElement element, double width, double height, double depth)
		{
			((IDisplayClickable)element).SetParameters(width, height, depth, "Button", 1d);
		}

		protected override IDrawingElement CreateRectangle(IModelScene scene)
		{
			return scene.CreateButton();
		}

		/// <summary>
		/// Without chart settings the container is treated as an ObjectHost; with settings it is
		/// treated as an ObjectView that builds a group object. Either cast throws if the container
		/// is another type. At least two points must have been collected.
		/// </summary>
		protected override Shape CreateObject(GraphicsContainer container)
		{
			if (settings == null)
			{
				return ((ObjectHost)(object)container).e(collectedPoints[0], collectedPoints[1]);
			}

			return ((ObjectView)(object)container).CreateGroupObject(collectedPoints[0], collectedPoints[1], settings);
		}
	}
}
