/*
 * Reports how many geometries it has and returns the data for one by index, taking vertex and
 * ushort index lists, which can address vertices 0 to 65535.
 */
using AldaLix;
using System.Collections.Generic;

namespace App
{
    internal interface IGeometrySource2
    {
        int NumberOfGeometry { get; }
        GeometryData GetGeometryData(int geometryIndex, IList<PNTCVert> vertices, IList<ushort> indices);
    }
}
