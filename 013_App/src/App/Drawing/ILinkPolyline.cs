/*
 * Drawing element for a polyline, set from its vertices, an integer width and a dash pattern.
 */
using System.Collections.Generic;

using App.Expressions;
using App.ModelHelper;
using AldaLix;

namespace App.Drawing
{
    internal interface ILinkPolyline : ILineVertices, IDrawingElement
    {
        void SetParameters(IList<Vector3> vertices, uint width, uint dashPattern);
    }
}
