/*
 * A collection tool that places a floating label with one click. While the pointer moves, it shows
 * a preview label reading "Text". A collected point creates the real label through the graphics
 * container, removes the preview, and returns the label as handled. Finishing or cancelling only
 * removes the preview, and finishing reports the collection as cancelled.
 */
using AgentPopulations;
using App.Drawing;
using App.Expressions;
using App.Model2;
using AldaLix;

namespace Displays
{
    internal class PointCollector2 : ICollectionTool
    {
        private ITextBounds previewLabel;
        private GraphicsContainer container;

        public PointCollector2(GraphicsContainer container)
        {
            this.container = container;
        }

        public TargetSet CollectPoint(Vector3 point, IDisplayContainer target, IConstructionHost host)
        {
            FloatingLabel label = container.CreateFloatingLabel(point);
            CancelCollection();
            return TargetSet.From(label);
        }

        public void AdjustLastPoint(Vector3 point, IConstructionHost host)
        {
            // The preview is created on the first move, then reused and moved to each new point.
            if (previewLabel == null)
            {
                previewLabel = container.Htr.CreateLabel();
                previewLabel.SetParameters(FloatingLabel.TextKey);
            }
            previewLabel.MoveTo(point);
        }

        public OptionalTarget FinishCollection(ChangeKind owner, Vector3 point)
        {
            CancelCollection();
            return OptionalTarget.Cancelled;
        }

        public void CancelCollection()
        {
            // Does nothing when no preview exists, so it can be called repeatedly.
            if (previewLabel != null)
            {
                previewLabel.Destroy();
                previewLabel = null;
            }
        }
    }
}
