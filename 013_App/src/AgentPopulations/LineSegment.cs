/*
 * Holds the two end points of a segment as read-only vectors.
 */
using AldaLix;

namespace AgentPopulations
{
    internal struct LineSegment
    {
        public readonly Vector3 Start;
        public readonly Vector3 End;

        public LineSegment(Vector3 start, Vector3 end)
        {
            Start = start;
            End = end;
        }
    }
}
