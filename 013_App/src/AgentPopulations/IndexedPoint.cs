/*
 * Pairs an index with a point and a validity flag. Cwd, CwE and Cwe read the same three fields.
 */
using AldaLix;

namespace AgentPopulations
{
    internal struct IndexedPoint
    {
        public readonly int Index;
        public readonly Vector3 Point;
        public readonly bool IsValid;

        public bool Cwe { get { return IsValid; } }

        public int Cwd { get { return Index; } }

        public Vector3 CwE { get { return Point; } }

        public IndexedPoint(int index, Vector3 point)
        {
            Index = index;
            Point = point;
            IsValid = true;
        }

        private IndexedPoint(bool isValid)
        {
            Index = -1;
            Point = Vector3.ZERO;
            IsValid = isValid;
        }

        /// <summary>
        /// Has index -1 and a zero point. A default(IndexedPoint) is also invalid, but it carries
        /// index 0.
        /// </summary>
        public static readonly IndexedPoint Invalid = new IndexedPoint(false);
    }
}
