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
                _vertexNode.SetParameters( _nodeObject.GetFixedInstance() );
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
}
