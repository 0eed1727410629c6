/*
 * Collects 3D points one at a time for a shape tool, shows a live preview, and builds the final
 * object once enough points exist. CollectPoint creates the preview on the first point and stores
 * each point, while AdjustLastPoint only redraws the preview with a trailing point.
 * FinishCollection builds the object through the subclass's CreateObject when there are at least
 * three points, then resets. CancelCollection destroys the preview and clears the list so
 * collection can start over.
 */
using AldaLix;
using Dorvetec.DorvetecEnums;
using EvlaRex;
using App.Drawing;
using App.Expressions;
using App.Model2;
using App.ModelHelper;
using System.Collections.Generic;
using AgentPopulations;

namespace Displays
{
    internal abstract class PointCollector3<TModel> : ICollectionTool where TModel : ChangeKind
    {
        private ILineStyled previewGraphic;
        protected TModel Host;

        public abstract ILineStyled CreatePolygonObject(IModelScene display);
        public abstract IDisplayContainer CreateObject(TModel model);

        protected List<Vector3> collectedPoints = new List<Vector3>();
        public PointCollector3(TModel model)
        {
            Host = model;
        }

        protected virtual uint DefaultForeColor => GraphicDefinitionBase.fMO;
        protected virtual double DefaultLineWidth => GraphicDefinitionBase.fMp;
        protected virtual LineStyle GetLineStyle() => GraphicDefinitionBase.fMP;
        protected virtual uint GetForeColor() => GraphicDefinitionBase.fMo;
        protected virtual double GetLineWidth() => GraphicDefinitionBase.fMQ;


        /// <summary>
        /// The preview draws a copy of the stored points plus a trailing point, so the trailing
        /// point never enters collectedPoints. Example: stored point A with trailing point B draws
        /// A, B, B.
        /// </summary>
        private void UpdatePreview(Vector3 additionalPoint)
        {
            if (previewGraphic != null)
            {
                List<Vector3> points = new List<Vector3>(collectedPoints);
                if (points.Count == 1)
                {
                    // We need to pad the current point to the list, or else the polygon display will throw exceptions when it tries to draw.
                    points.Add(additionalPoint);
                }
                points.Add(additionalPoint);
                previewGraphic.SetParameters(points, DefaultForeColor, DefaultLineWidth, GetLineStyle(), GetForeColor(), GetLineWidth());
            }
        }

        public TargetSet CollectPoint(Vector3 point3D, IDisplayContainer model, IConstructionHost referencePoint)
        {
            if (collectedPoints.Count == 0)
            {
                // The preview is created from the host's scene on the first point and lives only
                // until the collection is finished or cancelled.
                previewGraphic = CreatePolygonObject(Host.Htr);
            }
            collectedPoints.Add(point3D);
            UpdatePreview(point3D);
            return TargetSet.Cwi;
        }

        public void AdjustLastPoint(Vector3 point3D, IConstructionHost referencePoint)
        {
            UpdatePreview(point3D);
        }

        public OptionalTarget FinishCollection(ChangeKind model, Vector3 point3D)
        {
            // With fewer than three points no object is built; both paths reset the collector.
            if (collectedPoints.Count >= 3)
            {
                // CreateObject reads collectedPoints, so it must run before CancelCollection
                // replaces the list.
                IDisplayContainer myObject = CreateObject((TModel)model);
                CancelCollection();
                return OptionalTarget.A(myObject);
            }
            CancelCollection();
            return OptionalTarget.CwL;
        }

        public void CancelCollection()
        {
            if (previewGraphic != null)
            {
                previewGraphic.Destroy();
                previewGraphic = null;
            }
            collectedPoints = new List<Vector3>();
        }
    }
}
