/*
 * Holds a small text record plus the tools that turn clicked points into curves in a
 * GraphicsContainer. OpenCurvePointCollector keeps the clicked points, creates a preview line on
 * the first click and redraws it for each new or moved point. On finish it builds the curve from
 * those points and then discards the preview and the list. CurveFactory and ClosedCurveFactory
 * supply the preview graphic and the final object for each kind of curve. The expected order is
 * CollectPoint repeatedly, AdjustLastPoint while the cursor moves, then FinishCollection or
 * CancelCollection.
 */
using App.Drawing;
using App.Expressions;

using Displays;

namespace App.ModelHelper
{
    /// <summary>
    /// The two constructors fill different slots: the first sets primary and secondary, the second
    /// primary, tertiary, quaternary and quinary; every slot left unset reads as null.
    /// </summary>
    internal class AssetReference
    {
        private readonly string primaryText;
        private readonly string secondaryText;
        private readonly string tertiaryText;
        private readonly string quaternaryText;
        private readonly string quinaryText;

        public AssetReference(string primaryText, string secondaryText)
        {
            this.primaryText = primaryText;
            this.secondaryText = secondaryText;
            tertiaryText = null;
            quaternaryText = null;
        }

        public AssetReference(string primaryText, string tertiaryText, string quaternaryText, string quinaryText)
        {
            this.primaryText = primaryText;
            secondaryText = null;
            this.tertiaryText = tertiaryText;
            this.quaternaryText = quaternaryText;
            this.quinaryText = quinaryText;
        }

        public string GetPrimaryText()
        {
            return primaryText;
        }

        public string GetSecondaryText()
        {
            return secondaryText;
        }

        public string GetTertiaryText()
        {
            return tertiaryText;
        }

        public string GetQuaternaryText()
        {
            return quaternaryText;
        }

        public string GetQuinaryText()
        {
            return quinaryText;
        }
    }

    internal class ClosedCurveFactory : PointCollector3<GraphicsContainer>
    {
        public ClosedCurveFactory(GraphicsContainer graphic) : base(graphic)
        {
        }

        public override ILineStyled CreatePolygonObject(IModelScene ry)
        {
            return ry.CreateClosedCurve();
        }

        public override IDisplayContainer CreateObject(GraphicsContainer graphic)
        {
            return graphic.CreateClosedCurve(collectedPoints);
        }
    }

    internal class CurveFactory : OpenCurvePointCollector<GraphicsContainer>
    {
        public CurveFactory(GraphicsContainer graphic) : base(graphic)
        {
        }

        public override ILinkConnector CreateLineObject(IModelScene runSpace)
        {
            return runSpace.CreateCurve();
        }

        public override CurveBase CreateObject(GraphicsContainer graphic)
        {
            // Passes the collector's own point list for the new curve.
            return graphic.CreateCurve(EIM);
        }
    }

    /// <summary>
    /// Collects clicked points for an open curve, with a preview line that follows the cursor; as
    /// for any path, two points are enough (ClosedCurveFactory's base needs three).
    /// </summary>
    internal abstract class OpenCurvePointCollector<TModel> : App.Model2.ICollectionTool where TModel : AgentPopulations.ChangeKind
    {
        /// <summary>
        /// Exists only from the first collected point until finish or cancel.
        /// </summary>
        private ILinkConnector previewGraphic;
        protected TModel Host;

        /// <summary>The points collected so far.</summary>
        protected System.Collections.Generic.List<AldaLix.Vector3> EIM = new System.Collections.Generic.List<AldaLix.Vector3>();

        protected OpenCurvePointCollector(TModel model)
        {
            Host = model;
        }

        public abstract ILinkConnector CreateLineObject(IModelScene scene);

        public abstract CurveBase CreateObject(TModel model);

        private void UpdatePreview(AldaLix.Vector3 additionalPoint)
        {
            if (previewGraphic != null)
            {
                // Copies the committed points and appends the cursor point, so the preview shows a
                // trailing segment without changing EIM; with points A and B and the cursor at C
                // it draws A, B, C.
                System.Collections.Generic.List<AldaLix.Vector3> points = new System.Collections.Generic.List<AldaLix.Vector3>(EIM);
                points.Add(additionalPoint);
                // The style is set again before the vertices on every update.
                previewGraphic.SetParameters(GraphicDefinitionBase.fMp, GraphicDefinitionBase.fMP, GraphicDefinitionBase.fMo, null, 1.0, ElementKind.Member0, 0d, 0d, false);
                previewGraphic.SetVertices(points);
            }
        }

        public App.Model2.TargetSet CollectPoint(AldaLix.Vector3 point3D, IDisplayContainer model, App.Model2.IConstructionHost referencePoint)
        {
            if (EIM.Count == 0)
            {
                // Runs for the first point and again after a cancel, because the list is then
                // empty.
                previewGraphic = CreateLineObject(Host.Htr);
            }
            EIM.Add(point3D);
            UpdatePreview(point3D);
            return App.Model2.TargetSet.Cwi;
        }

        public void AdjustLastPoint(AldaLix.Vector3 point3D, App.Model2.IConstructionHost referencePoint)
        {
            // Only the preview's trailing point moves; EIM is unchanged.
            UpdatePreview(point3D);
        }

        public App.Model2.OptionalTarget FinishCollection(AgentPopulations.ChangeKind model, AldaLix.Vector3 point3D)
        {
            // A single click and then finish makes no curve: it cleans up and returns CwL. The
            // cast throws if the model is not a TModel.
            if (EIM.Count >= 2)
            {
                // Made before CancelCollection, which starts a new list of points.
                CurveBase curve = CreateObject((TModel)model);
                CancelCollection();
                return App.Model2.OptionalTarget.A(curve);
            }
            CancelCollection();
            return App.Model2.OptionalTarget.CwL;
        }

        public void CancelCollection()
        {
            if (previewGraphic != null)
            {
                // Destroying the preview and clearing the field lets the next CollectPoint start a
                // fresh one.
                previewGraphic.Destroy();
                previewGraphic = null;
            }
            // Replacing the list rather than clearing it leaves the list already handed to
            // CreateObject intact.
            EIM = new System.Collections.Generic.List<AldaLix.Vector3>();
        }
    }
}
