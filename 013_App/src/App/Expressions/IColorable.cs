/*
 * A drawing element whose only setting is a System.Drawing color.
 */
using System.Drawing;

using App.ModelHelper;

namespace App.Expressions
{
    internal interface IColorable : IDrawingElement
    {
        void SetParameters(Color color);
    }
}
