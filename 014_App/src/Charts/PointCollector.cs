/*
 * Turns a collected position into a point primitive, adds that primitive to the decorations
 * collection, and returns the resulting path as a collection result. A preview geometry, created
 * lazily by AdjustLastPoint, follows the cursor. CollectPoint, FinishCollection and
 * CancelCollection all clear both the preview and the primitive, so each collection starts fresh.
 */
using AddInRegistry;
using App.Modeling;
using Curves;
using Display;
using Layout;
using ReplenishmentPolicies;
using Runtime.States;
using AldaLix;
using Displays;
using DisplayObjectBase = AgentPopulations.ChangeKind;

namespace Charts
{
    internal class PointCollector : IPointCollector
    {
        /// <summary>
        /// Preview geometry; null until AdjustLastPoint first runs, and null again after each
        /// completion.
        /// </summary>
        private IColorRenderer dynamicCollectedGeometry;
        private ExternalDecorations geometryCollection;
        /// <summary>
        /// Primitive that receives points; when null, CollectPoint creates one from the collection.
        /// </summary>
        private PointSequence primitive;
        public PointCollector(ExternalDecorations theGeometryCollection)
        {
            this.geometryCollection = theGeometryCollection;
        }

        public PointCollector(ExternalDecorations theGeometryCollection, PointSequence thePrimitive)
        {
            this.geometryCollection = theGeometryCollection;
            this.primitive = thePrimitive;
        }

        /// <summary>
        /// Appends the point, collects the primitive as a path, then resets state, so the next call
        /// starts a new primitive.
        /// </summary>
        public CollectionResult CollectPoint(Vector3 ptToCollect, IDisplayObject typeCollect, IConstructionContext op)
        {
            // Create Primitive if not provided
            if (this.primitive == null)
            {
                // The cast needs the collection to also be a ChartElement, or it throws.
                this.primitive = ((ChartElement)this.geometryCollection).ar().De();
                this.primitive.A(VectorConverter.ToBaVector(ptToCollect));
            }
            else
            {
                this.primitive.A(VectorConverter.ToBaVector(ptToCollect));
            }

            // Collect Primitive
            PathEntity dynamicCollectPrimitiveResult = this.geometryCollection.A(this.primitive);

            // Complete Collection
            SetCollectionComplete();

            // Return Result
            return CollectionResult.A((IDisplayObject)dynamicCollectPrimitiveResult);
        }

        /// <summary>
        /// The first call seeds the preview from the primitive's eff when present, else from
        /// SegmentDefaults.EuH; later calls only move it.
        /// </summary>
        public void AdjustLastPoint(Vector3 ptToCollect, IConstructionContext op)
        {
            // Create Dynamic Result if not done so
            if (this.dynamicCollectedGeometry == null)
            {
                this.dynamicCollectedGeometry = this.geometryCollection.eDh.A();

                // Set Initial Geometry
                if (this.primitive != null && this.primitive.eff != null)
                    this.dynamicCollectedGeometry.A(this.primitive.eff.CB());
                else
                    this.dynamicCollectedGeometry.A(SegmentDefaults.EuH);
            }

            ((IAddInAccessor)this.dynamicCollectedGeometry).SetLocation(ptToCollect);
        }

        private void SetCollectionComplete()
        {
            if (this.dynamicCollectedGeometry != null)
            {
                ((IAddInAccessor)this.dynamicCollectedGeometry).GetPathStyle();
                // Clearing it makes the next AdjustLastPoint build a new preview.
                this.dynamicCollectedGeometry = null;
            }

            // Reset Primitive
            this.primitive = null;
        }

        public CollectionStatus FinishCollection(DisplayObjectBase tempProperty, Vector3 ptToCollect)
        {
            // Discards pending state without collecting the last point; both arguments are unused.
            this.CancelCollection();

            return CollectionStatus.Success;
        }

        public void CancelCollection()
        {
            this.SetCollectionComplete();
        }
    }
}
