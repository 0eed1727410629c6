using System;
using AgentModel;
using AgentPopulations;
using App.Containers;
using App.Expressions;
using App.Model2;
using Presentation;
using AldaLix;

namespace Displays
{
    /// <summary>
    /// Collects a point along a link's path, showing a ghost node that follows the mouse,
    /// and reports the collected point to its listeners.
    /// </summary>
    class PathNodePlacer : ICollectionTool, ISnapSettings
    {
        #region Private Members

        private readonly NetworkLink      _networkLink;
        private readonly IPathSegment     _anchorNode;
        private readonly NodeObject       _nodeObject;
        private readonly GraphicsContainer _editor;
        private          IColorable       _vertexNode;

        #endregion

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="editor"></param>
        /// <param name="networkLink">link to collect the vertex for</param>
        /// <param name="anchor">Path artwork the point is snapped to</param>
        /// <param name="nodeObject">Node reported along with the collected point</param>
        public PathNodePlacer( GraphicsContainer editor, NetworkLink networkLink, IPathSegment anchor,
            NodeObject nodeObject )
        {
            _editor = editor;
            _networkLink = networkLink;
            _anchorNode = anchor;
            _nodeObject = nodeObject;
        }


        #region ICollectionTool methods

        /// <summary>
        /// Called whenever the user has picked a point along the path.
        /// </summary>
        public event Action<NetworkLink, NodeObject, Vector3, int> PointCollected;


        /// <summary>
        /// Called when the mouse moves over the viewport, to move the ghost node
        /// to the snapped position.
        /// </summary>
        /// <param name="worldPoint"></param>
        /// <param name="context"></param>
        public void AdjustLastPoint( Vector3 worldPoint, IConstructionHost context )
        {
            // we may need to adjust the ghost node snapped as the user moves around
            var result = SnapService.ApplyCollectPointSnapping( worldPoint, context, new IPathSegment[] { _anchorNode } );

            // The raw mouse point is used unless snapping hit a target, so the ghost node moves
            // freely away from the path.
            var end = worldPoint;
            if ( result.ExactHitTarget != null )
            {
                end = result.SnappedPoint;
            }

            // The ghost node is created lazily on the first mouse move and reused afterward;
            // CancelCollection destroys it.
            if ( _vertexNode == null )
            {
                _vertexNode = _editor.ArtRender.CreateNode();
                _vertexNode.SetParameters( _nodeObject.GetFillColor() );
            }

            _vertexNode.MoveTo( end );
        }


        /// <summary>
        /// Called when the user whishes to cancel the point collection in process.
        /// 
        /// This is when they hit Escape--they expect this whole collection attempt to be atomic,
        /// so we simply delete the ghost node.
        /// </summary>
        public void CancelCollection()
        {
            if ( _vertexNode != null )
            {
                _vertexNode.Destroy();
                _vertexNode = null;
            }
        }


        /// <summary>
        /// Called whenever the user clicks on a point or object in the viewport.
        /// </summary>
        /// <param name="worldPoint">The position that the user has indicated in world (client) space.</param>
        /// <param name="collectedObject">The object which was hit at that position.
        /// If no object was found, this will be null.</param>
        /// <param name="context">Provides access to the collection context.</param>
        /// <returns>Response for what to do next.</returns>
        public TargetSet CollectPoint( Vector3 worldPoint, IDisplayContainer collectedObject, IConstructionHost context )
        {
            var result = SnapService.ApplyCollectPointSnapping( worldPoint, context, new IPathSegment[] { _anchorNode } );

            // Snapping considers only the anchor path, and a click counts only when it lands
            // exactly on that path. Other clicks continue collection.
            if ( result.ExactHitTarget == _anchorNode )
            {
                // The listeners receive the snapped point and the index of the path segment that
                // was hit, so the new point can be inserted at that place in the path.
                PointCollected?.Invoke( _networkLink, _nodeObject, result.SnappedPoint, result.SegmentIndex );
                // The ghost node is removed after the listeners run, so it is still present while
                // they handle the point.
                CancelCollection();
                return TargetSet.FinishCollectionWithCreatedItem;
            }

            return TargetSet.Continue;
        }


        /// <summary>
        /// Called when the user chooses to complete the process.
        /// </summary>
        /// <param name="parentItem">The owner object which may be needed to create the final output.</param>
        /// <param name="endPoint">The last position that was indicated by the user.
        /// This will be the same as the most recently returned point or selection,
        /// or the position of the mouse when the collection was canceled via the Escape key.</param>
        /// <returns>Response depends upon the operation written.</returns>
        public OptionalTarget FinishCollection( ChangeKind parentItem, Vector3 endPoint )
        {
            CancelCollection();
            return OptionalTarget.FinishCollectionReportingNoResult;
        }


        /// <summary>
        /// Should the input root provider attempt to snap to nodes or not?
        /// For example, collecting a point on the grid is typically false,
        /// but collecting a node(link) is proably true.
        /// </summary>
        public bool SnapPointCollection => false;
        
        #endregion
    }

    /// <summary>
    /// Snaps a collected point onto the nearest path within a few pixels of it: the paths of the
    /// given link segments, or the path shapes of a graphics container.
    /// </summary>
    class SnapService
    {
        /// <summary>How far from a path, in screen pixels, a point still snaps onto it.</summary>
        private const double SnapPixels = 8.0;

        /// <summary>What the preview line from the last collected point does.</summary>
        internal enum PointCollectionLineType
        {
            None = 0,
            StaticLine = 1,
            FloatLine = 2,
        }

        /// <summary>The point snapped onto a link's path.</summary>
        internal class SnapHit
        {
            /// <summary>The segment whose path the point snapped onto; null when none was near.</summary>
            public IPathSegment ExactHitTarget;
            public Vector3 SnappedPoint;
            /// <summary>The index of the path's leg hit, counted from the link's first point.</summary>
            public int SegmentIndex;
        }

        /// <summary>The point snapped onto a path shape, and the preview line to draw to it.</summary>
        internal class CalculatedPoint
        {
            /// <summary>The shape snapped onto; null when none was near.</summary>
            public IPathShape theObject;
            /// <summary>Where the point goes in the shape's points: after the start of the leg hit.</summary>
            public int theIndex;
            public Vector3 thePoint;
            public PointCollectionLineType LineType;
            /// <summary>The start of the leg hit, where the preview line starts.</summary>
            public Vector3 myLastFloater;
        }

        private readonly GraphicsContainer container;

        public SnapService(GraphicsContainer container)
        {
            this.container = container;
        }

        /// <summary>
        /// Snaps the point onto the nearest leg of the given segments' paths, when one lies within
        /// the snap distance; otherwise the point comes back unsnapped with no target.
        /// </summary>
        public static SnapHit ApplyCollectPointSnapping(Vector3 point, IConstructionHost host, IPathSegment[] targets)
        {
            SnapHit hit = new SnapHit { SnappedPoint = point, SegmentIndex = -1 };
            double best = host.SinglePixelSizeRequest() * SnapPixels;
            foreach (IPathSegment target in targets)
            {
                if (target == null)
                {
                    continue;
                }

                Vector3? previous = null;
                int leg = 0;
                foreach (var location in target.GetLink().AllPoints())
                {
                    Vector3 current = global::App.ModelHelper.GeometryConverter.FromEqVector(location);
                    if (previous.HasValue)
                    {
                        Vector3 nearest = NearestOnLeg(point, previous.Value, current);
                        double distance = (point - nearest).Length;
                        if (distance <= best)
                        {
                            best = distance;
                            hit.ExactHitTarget = target;
                            hit.SnappedPoint = nearest;
                            hit.SegmentIndex = leg;
                        }

                        leg++;
                    }

                    previous = current;
                }
            }

            return hit;
        }

        /// <summary>
        /// Snaps the point onto the nearest leg of the container's path shapes, when one lies within
        /// the snap distance, with a fixed preview line from the start of that leg.
        /// </summary>
        public CalculatedPoint CalculatePoint(Vector3 point, IConstructionHost host)
        {
            CalculatedPoint result = new CalculatedPoint { thePoint = point, LineType = PointCollectionLineType.None, myLastFloater = point };
            double best = host.SinglePixelSizeRequest() * SnapPixels;
            foreach (IDisplayContainer element in container.GetObjects())
            {
                IPathShape shape = element as IPathShape;
                if (shape == null || !shape.CanEdit)
                {
                    continue;
                }

                int leg = 0;
                foreach (LineSegment segment in shape.Segments)
                {
                    Vector3 nearest = NearestOnLeg(point, segment.Start, segment.End);
                    double distance = (point - nearest).Length;
                    if (distance <= best)
                    {
                        best = distance;
                        result.theObject = shape;
                        result.theIndex = leg + 1;
                        result.thePoint = nearest;
                        result.LineType = PointCollectionLineType.StaticLine;
                        result.myLastFloater = segment.Start;
                    }

                    leg++;
                }
            }

            return result;
        }

        private static Vector3 NearestOnLeg(Vector3 point, Vector3 start, Vector3 end)
        {
            Vector3 along = end - start;
            double lengthSquared = along.DotProduct(along);
            if (lengthSquared <= 0.0)
            {
                return start;
            }

            double t = Math.Max(0.0, Math.Min(1.0, (point - start).DotProduct(along) / lengthSquared));
            return start + along * t;
        }
    }
}
