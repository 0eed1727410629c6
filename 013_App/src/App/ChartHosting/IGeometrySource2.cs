using System.Collections.Generic;
using AldaLix;

namespace App.ChartHosting
{
    /// <summary>
    /// A geometry source that can hand out the lists it already keeps a piece in, so they need not
    /// be copied; a null list means the piece is to be read through the general interface.
    /// </summary>
    internal interface IGeometrySource2
    {
        GeometryData GetGeometryData(int geometryIndex, out IList<PNTCVert> vertices, out IList<ushort> indices);
    }
}
