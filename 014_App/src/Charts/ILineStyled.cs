namespace Charts;
using Layout;
/// <summary>
/// Line appearance: width, dash style and whether the texture is tiled.
/// </summary>
internal interface ILineStyled : IHasHeight, IEditLock
{
    double LineWidth { get; set; }
    EvlaRex.LineStyle LineStyle { get; set; }
    bool TileTexture { get; set; }
}
