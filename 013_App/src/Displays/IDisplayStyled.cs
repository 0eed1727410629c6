namespace Displays
{
	/// <summary>
	/// A display object drawn with a line style, a line width and a texture that can be tiled; the
	/// style commands of the main window set these on every selected object that has them.
	/// </summary>
	internal interface IDisplayStyled
	{
		double LineWidth { get; set; }

		EvlaRex.LineStyle LineStyle { get; set; }

		bool TileTexture { get; set; }
	}
}
