/*
 * Two drawing element contracts. One is a styled line built from vertices with width, length,
 * style and dash settings. The other is a bitmap label with a tooltip.
 */
using System.Collections.Generic;
using System.Drawing;

using App.ModelHelper;
using App.Model2;
using EvlaRex;
using AldaLix;

namespace App.Expressions
{
    internal interface ILineStyled : IDrawingElement
    {
        void SetParameters(IList<Vector3> vertices, uint width, double lineLength, LineStyle lineStyle,
            uint dashPattern, double lineInterval);
    }

    internal interface IBitmapLabel : IDrawingElement
    {
        void SetParameters(Bitmap bitmap, string tooltip);
    }
}
