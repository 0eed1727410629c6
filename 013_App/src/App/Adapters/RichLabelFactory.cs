/*
 * Creates floor labels from points collected on a graphics container. While points are being
 * collected, the preview element is a scene rich label drawn with the floor label defaults. The
 * finished shape is built from the first two collected points.
 */
namespace App.Adapters
{
	using AgentModel;
	using App.Drawing;
	using App.Gauges;
	using App.ModelHelper;
	using App.Tokens;
	using Displays;
	using Presentation;

	internal class RichLabelFactory : GraphicCollector
	{

		private ChartSettings settings;

		public RichLabelFactory(GraphicsContainer container) : base(container)
		{
		}

		public RichLabelFactory(GraphicsContainer container, ChartSettings settings) : base(container)
		{
			this.settings = settings;
		}

		protected override void SetRectangleParams(IDrawingElement element, double width, double length, double rotation)
		{
			(element as IDisplayRichLabel).Text = FloorLabel.DefaultText;
			(element as IDisplayRichLabel).SetParameters(width, length, rotation, FloorLabel.DefaultBackColor, FloorLabel.DefaultCharsPerLine, FloorLabel.DefaultYHeight, FloorLabel.DefaultFontStyle);
		}

		protected override IDrawingElement CreateRectangle(IModelScene scene)
		{
			return scene.CreateRichLabel();
		}

		/// <summary>
		/// Without settings, the two points become a floor label. With settings, the container is
		/// treated as an ObjectView and a door object is built from the same points and those
		/// settings.
		/// </summary>
		protected override Shape CreateObject(GraphicsContainer container)
		{
			if (settings == null)
			{
				return container.CreateFloorLabel(collectedPoints[0], collectedPoints[1]);
			}
			else
			{
				return ((ObjectView)(object)container).CreateDoorObject(collectedPoints[0], collectedPoints[1], settings);
			}
		}
	}
}
