/*
 * Builds a chart object from the first two collected points, plain or decorated depending on
 * whether a decorator was supplied. It takes its rectangle accessor from the display context's
 * cull style, and sets up that accessor as a text block at the given coordinates with text "0".
 */
namespace Charts
{
    class RectangleFactory2 : Collections.ChartBuilderBase
    {
        private Curves.DecoratorNode decorator;
        /// <summary>
        /// Passes a null decorator, so CreateObject takes the undecorated path.
        /// </summary>
        public RectangleFactory2(GraphicsGroup group) : this(group, (Curves.DecoratorNode)null)
        {
        }

        public RectangleFactory2(GraphicsGroup group, Curves.DecoratorNode decorator) : base(group)
        {
            this.decorator = decorator;
        }

        protected override AddInRegistry.IAddInAccessor CreateRectangle(Display.IDisplayContext context)
        {
            return context.GetCullStyle();
        }

        protected override ReplenishmentPolicies.ChartObject CreateObject(GraphicsGroup group)
        {
            // Both branches read Points[0] and Points[1], so at least two points must already be
            // collected.
            if (decorator == null)
            {
                return ((ReplenishmentPolicies.ChartElement)(object)group).CreateChart(Points[0], Points[1]);
            }

            return ((Curves.DataBoundChart)(object)group).CreateDecoratedChart(Points[0], Points[1], decorator);
        }

        /// <summary>
        /// The text block is positioned first and its text is set afterwards.
        /// </summary>
        protected override void SetRectangleParams(AddInRegistry.IAddInAccessor accessor, double x, double y, double z)
        {
            ((Bindings.ITextBlockRenderer)(object)accessor).DrawTextBlock(x, y, z, 4289374890u, 4278190080u, 0.0);
            ((Bindings.ITextBlockRenderer)(object)accessor).SetTextBlockText("0");
        }
    }
}
