/*
 * Declares a lookup of layout link info at a point, plus overall bounds and bounds computed for a
 * point.
 */
namespace Collections;
using System.Drawing;
internal interface IBoundsProvider
{
    LinkInfo FindLayout(int x, int y);
    Rectangle Bounds();
    Rectangle CalculateBounds(int x, int y);
}
