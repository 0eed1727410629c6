/*
 * Fills in the queue-specific steps of a base graphic collector: the scene element to create, the
 * shape built from collected points, and fixed line settings for that element.
 */
namespace Displays
{
    internal class QueueRectangleFactory : Presentation.GraphicCollector
    {
        public QueueRectangleFactory(GraphicsContainer container) 
            : base(container)
        {
        }

        protected override App.ModelHelper.IDrawingElement CreateRectangle(App.ModelHelper.IModelScene scene)
        {
            return (App.ModelHelper.IDrawingElement)scene.CreateQueueSet();
        }

        protected override App.Drawing.Shape CreateObject(GraphicsContainer container)
        {
            // Needs at least two collected points; only the first two are used.
            return (App.Drawing.Shape)((App.Drawing.ObjectHost)(object)container).A(collectedPoints[0], collectedPoints[1]);
        }

        protected override void SetRectangleParams(App.ModelHelper.IDrawingElement element, double width, double length, double height)
        {
            ((App.Expressions.ILineConfig)element).SetParameters(1.0, 1.0, 4288675840u, height, 0.02, global::EvlaRex.LineStyle.Solid, 4278190080u, 0.0, false);
        }
    }
}
