/*
 * Declares line width, line style and texture tiling settings for an item that also has height and
 * can be locked.
 */
namespace Displays;
using AgentPopulations;
internal interface IDisplayStyled : IHeightful, ILockable
{
    double LineWidth { get; set; }
    EvlaRex.LineStyle LineStyle { get; set; }
    bool TileTexture { get; set; }
}
