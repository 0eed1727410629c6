/*
 * Builds an ellipse outline in the xz plane as 32 points around the origin for the rectangle-shape
 * base class. The filled vertex list puts the centre point in front of the 32 points, and the
 * closed outline leaves the centre out.
 */
using System.Collections.Generic;
using App.ChartHosting;
using App.Elements2;

namespace AgentModel
{
    class EllipseShape : RectangleShape
    {
        public EllipseShape( SceneDisplay appRenderer) : base( appRenderer )
        {
        }
        
        /// <summary>
        /// Appends 32 points at equal angles. angleStep is the full turn and is divided by segments
        /// for each point, so point n sits at 2πn/32. Index 0 lies at (0, 0, height/2), and each
        /// point is (sin·width/2, 0, cos·height/2).
        /// </summary>
        static void AddEllipsePoints( List<AldaLix.Vector3> verts, double width, double height )
        {
            int segments = 32;
            double angleStep = ( 2.0 * System.Math.PI );
            for ( int numSegment = 0; numSegment < segments; ++numSegment )
            {
                double segAngle = ( angleStep * numSegment ) / segments;

                verts.Add( new AldaLix.Vector3( System.Math.Sin( segAngle ) * ( width / 2.0 ), 0, System.Math.Cos( segAngle ) * ( height / 2.0 ) ) );
            }
        }
        protected override List<AldaLix.Vector3> GenerateVertices( double width, double height)
        {
            List<AldaLix.Vector3> verts = new List<AldaLix.Vector3>();
            // The origin comes first, so the 32 rim points follow at indices 1 to 32.
            verts.Add( AldaLix.Vector3.ZERO );
            AddEllipsePoints( verts, width, height );
            return verts;
        }

        protected override List<AldaLix.Vector3> GenerateLineVertices( double width, double height )
        {
            List<AldaLix.Vector3> verts = new List<AldaLix.Vector3>();
            AddEllipsePoints( verts, width, height );
            return verts;
        }

        protected override string ObjectName
        { 
            get
            {
                return( "Ellipse" );
            }
        }

        protected override bool IsClosed
        {
            get
            {
                return true; 
            }
        }
    }
}
