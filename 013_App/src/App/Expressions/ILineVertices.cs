/*
 * A drawing element whose vertices can be replaced with a new list of points.
 */
using System.Collections.Generic;

using App.ModelHelper;
using AldaLix;

namespace App.Expressions
{
    internal interface ILineVertices : IDrawingElement
    {
        void SetVertices(IList<Vector3> vertices);
    }
}
