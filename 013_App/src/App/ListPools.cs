/*
 * Static pools of reusable lists for vertices, 16-bit indices and positions, each kept in its own
 * queue. Renting returns a queued list, or a new list with capacity 1,000 when that queue is
 * empty. Returning a list clears it and queues it for the next renter.
 */
using AldaLix;
using System.Collections.Generic;
using System.Numerics;
using Vector3 = AldaLix.Vector3;

namespace App
{
    internal static class ListPools
    {
        private static readonly Queue<List<PNTCVert>> vertexLists = new Queue<List<PNTCVert>>();
        private const int VertexListCapacity = 1_000;

        private static readonly Queue<List<ushort>> indexLists = new Queue<List<ushort>>();
        private const int IndexListCapacity = 1_000;

        private static readonly Queue<List<Vector3>> positionLists = new Queue<List<Vector3>>();
        private const int PositionListCapacity = 1_000;

        public static List<PNTCVert> RentVertexList()
        {
            if ( vertexLists.Count == 0 )
                return new List<PNTCVert>( VertexListCapacity );

            return vertexLists.Dequeue();
        }

        public static void ReturnIndexList( List<PNTCVert> R )
        {
            // List.Clear keeps the list's grown capacity, so a reused list avoids reallocating.
            R.Clear();
            vertexLists.Enqueue( R );
        }

        public static List<ushort> RentIndexList()
        {
            if ( indexLists.Count == 0 )
                return new List<ushort>( IndexListCapacity );

            return indexLists.Dequeue();
        }

        public static void ReturnIndexList( List<ushort> I )
        {
            I.Clear();
            indexLists.Enqueue( I );
        }

        public static List<Vector3> RentPositionList()
        {
            if ( positionLists.Count == 0 )
                return new List<Vector3>( PositionListCapacity );

            return positionLists.Dequeue();
        }

        public static void ReturnIndexList( List<Vector3> v )
        {
            v.Clear();
            positionLists.Enqueue( v );
        }
    }
}
