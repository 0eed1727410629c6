/*
 * A line segment set from incoming and reflected vectors, a surface kind, two points and a length,
 * with a settable number on its line.
 */
using AldaLix;
using App.ModelHelper;

namespace App
{
    internal interface ILineSegment
    {
        int NumOnLine { get; set; }
        void SetParameters(Vector3 inVector, Vector3 reflectedVector,
            ElementKind surface, Vector3 inPosition, Vector3 reflectionPoint,
            double length);
        bool Visible { set; }

    }
}
