/*
 * Drawing element for a configurable line, set in one call with width, height above the floor,
 * segment count, length, style and dash settings.
 */
using App.ModelHelper;
using EvlaRex;

namespace App.Expressions
{
    internal interface ILineConfig : IDrawingElement
    {
        void SetParameters(double width, double heightFromFloor, uint widthSegments, double length,
            double lineInterval, LineStyle lineStyle, uint dashPattern, double dashLength, bool lineLoop);
    }
}
