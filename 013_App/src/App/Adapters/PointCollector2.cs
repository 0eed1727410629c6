using App.Adapters;
using App.Containers;
using App.Drawing;
using App.Elements;
using App.Expressions;
using App.ModelHelper;
using App.Model2;
using App.Tokens;
using AgentPopulations;
using AldaLix;
using Displays;

namespace App.Adapters
{
    /// <summary>
    /// An Extension implementation of ICollectionTool.  This allows a user experience for
    /// collecting points by a sequence of mouse clicks on the UI Form.
    /// </summary>
    class PointCollector2 : ICollectionTool
    {
        private IColorable trackingShape;
        private ExternalInfo externalInfo;
        private ExternalNode node;

        public PointCollector2(ExternalInfo f)
            : this(f, null)
        { }
        public PointCollector2(ExternalInfo f, ExternalNode g)
        {
            externalInfo = f;
            node = g;
        }
        #region ICollectionTool Implementation
        /// <summary>
        /// This method causes Studio to collect a new point constrained to the drafting plane, and then a TargetSet is returned.
        /// IN the context of this sample Extension implementation, the behavior is to collect the second point, and then return it.
        /// Each time this is called, the node is positioned, the object is placed, then the tracking shape is destroyed.
        /// 
        /// This happens all at once.
        /// </summary>
        /// <param name="firstPoint">The first point constrained to the drafting plane, and collected in previous call to CollectPoint</param>
        /// <param name="kind">A <see cref="IDisplayContainer"/> indicating the kind of callback of the function being requested.</param>
        /// <param name="state">A <see cref="IConstructionHost"/> that expresses the detailed state of the procedure.</param>
        /// <returns>A <see cref="TargetSet"/> holding the placed object.</returns>
        /// <remarks>
        /// Positions the node at the first point, places the object, and returns the TargetSet.
        /// </remarks>
        public TargetSet CollectPoint(Vector3 firstPoint, IDisplayContainer kind, IConstructionHost state)
        {
            // Create the node if there is none yet
            if (node == null)
            {
                // The hard cast throws InvalidCastException when externalInfo is not an
                // ObjectHost; this happens only when no node exists yet.
                node = ((ObjectHost)externalInfo).X().Dj();
                node.SetLocation(GeometryConverter.ToEq(firstPoint));
            }
            else
            {
                // A supplied or earlier node is reused and only moved, so its class settings carry
                // into the placed object.
                node.SetLocation(GeometryConverter.ToEq(firstPoint));
            }

            // This is the part where we place the object
            PlacedObject Cir2 = externalInfo.A(node);
            // Work is done, destroy the tracking shape
            RemoveTrackingShape();
            // The marker is already gone here; only the placed object is returned.
            return TargetSet.A(Cir2);
        }
        /// <summary>
        /// This method displays a tracking shape at the point the
        /// user currently points to.
        /// </summary>
        /// <param name="pCurrent">The new point constrained to the active camera.</param>
        /// <remarks> 
        /// Creates the tracking shape on the first call, and moves
        /// it to the current point.
        /// </remarks>

        public void AdjustLastPoint(Vector3 pCurrent, IConstructionHost state)
        {
            if (trackingShape == null)
            {
                trackingShape = externalInfo.Htr.CreateNode();
                // The tracking shape takes its parameters from the node's class when both are
                // present. It is never re-parameterised afterwards, even if the node changes.
                if (node != null && node.NodeClassName != null)
                {
                    trackingShape.SetParameters(node.NodeClassName.GetFillColor());
                }
                else
                {
                    trackingShape.SetParameters(NodeObject.DefaultFillColor);
                }
            }
            // This runs on every call, including the one that creates the shape, so the marker
            // appears at the pointer at once.
            trackingShape.MoveTo(pCurrent);
            
        }
        /// <summary>
        /// When called, this method removes any tracking shapes so that not interference with the final
        /// steps of the user's interaction.
        /// </summary>
        private void RemoveTrackingShape()
        {
            //Remove constructed graphics from visual tree
            if (trackingShape != null)
            {
                trackingShape.Destroy();
                // Clearing the field lets the next AdjustLastPoint build a new shape and makes
                // repeated removal a no-op.
                trackingShape = null;
            }
            // Clearing the node as well means a node given to the constructor serves only the
            // first placement. Every later CollectPoint creates a fresh node, and every later
            // tracking shape falls back to NodeObject.DefaultFillColor.
            node = null;
        }
        /// <summary>
        /// Called by Studio when it wants to finish the collection of shape.
        /// </summary>
        /// <returns>
        /// Cancels the collection process and returns a value meaning that the tool collected
        /// a shape already.
        /// </returns>
        /// <remarks>
        /// Although this is defined in the interface, the implementation for this Sample
        /// Extension just cancels the process, and therefore never returns anything other
        /// than the indicator to the Studio that it did not return a shape directly.
        /// </remarks>
        public OptionalTarget FinishCollection(ChangeKind cancel, Vector3 finalPoint)
        {
            CancelCollection();
            // The result is always CwL, after the same cleanup a cancel performs.
            return OptionalTarget.CwL;
        }

        /// <summary>
        /// This method is called by Studio when the Drafting Command is cancelled.  In this implementation, it simply
        /// calls the method that destroys the tracking shape.
        /// </summary>
        public void CancelCollection()
        {
            RemoveTrackingShape();
        }
        #endregion
    }
}
