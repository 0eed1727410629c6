/*
 * Adapts a chart rectangle base class to Rectangle. Creating a rectangle records the display
 * context, moving and destroying delegate to the rectangle's A overloads, and sizing does nothing
 * until a context has been recorded. The chart object comes from the group through one of two
 * calls, chosen by whether a decorator node was supplied.
 */
namespace Collections {
    internal class RectangleObjectFactory : Charts.RectangleFactoryBase<Rectangle> {
        private Curves.DecoratorNode decoratorNode;
        private Display.IDisplayContext displayContext;

        /// <summary>
        /// Chains with no decorator node, so CreateObject takes the ChartElement path.
        /// </summary>
        public RectangleObjectFactory(Charts.GraphicsGroup group): this(group, (Curves.DecoratorNode) null) {
        }

        public RectangleObjectFactory(Charts.GraphicsGroup group, Curves.DecoratorNode simObj): base(group) {
            decoratorNode = simObj;
        }

        protected override Rectangle CreateRectangle(Display.IDisplayContext context) {
            // The last context wins and is shared by later SetRectangleParams calls on every
            // rectangle.
            displayContext = context;
            return new Rectangle(null, context);
        }

        protected override void MoveTo(Rectangle rectangle, AldaLix.Vector3 location) {
            rectangle.A(location);
        }

        protected override void SetRectangleParams(Rectangle rectangle, double width, double length, double height) {
            // Sizing is skipped until CreateRectangle has run, since the context is stored only
            // there.
            if (displayContext == null) {
                return;
            }
            rectangle.A(Runtime.States.RectangleDefaults.Ch(), width, length, displayContext, (Display.IPositionable) null, Runtime.States.RectangleDefaults.ErQ, Runtime.States.RectangleDefaults.ErO, Runtime.States.RectangleDefaults.Ero, Runtime.States.RectangleDefaults.ErP, Runtime.States.RectangleDefaults.Erp);
        }

        protected override ReplenishmentPolicies.ChartObject CreateObject(Charts.GraphicsGroup group) {
            if (decoratorNode == null) {
                return ((ReplenishmentPolicies.ChartElement) (object) group).B(chT[0], chT[1]);
            }
            return ((Curves.DataBoundChart) (object) group).a(chT[0], chT[1], decoratorNode);
        }

        protected override void DestroyRectangleCore(Rectangle rectangle) {
            rectangle.A((Bindings.IObjectPlacement) null);
        }
    }
}
