/*
 * A drawing element that holds text, with its rectangle measured against a given construction
 * host.
 */
using System.Drawing;

using App.ModelHelper;
using App.Model2;

namespace App.Expressions
{
    internal interface ITextBounds : IDrawingElement
    {
        void SetParameters(string text);
        Rectangle GetBounds(IConstructionHost graphics);
    }
}
