/*
 * Supplies the base chart builder's three hooks: the display context's brush serves as the
 * rectangle accessor, the chart object comes from the group, and setting parameters draws one
 * solid line.
 */
namespace Charts
{
    internal class RectangleFactory : Collections.ChartBuilderBase
    {
    	public RectangleFactory(GraphicsGroup group) : base(group)
    	{
    	}

    	protected override AddInRegistry.IAddInAccessor CreateRectangle(Display.IDisplayContext context)
    	{
    		return context.GetBrush();
    	}

    	protected override ReplenishmentPolicies.ChartObject CreateObject(GraphicsGroup group)
    	{
    		// Needs chT to hold at least two entries; only the first two are passed.
    		return ((ReplenishmentPolicies.ChartElement) (object) group).A(chT[0], chT[1]);
    	}

    	/// <summary>
    	/// Only third reaches the drawing call; first and second are ignored.
    	/// </summary>
    	protected override void SetRectangleParams(AddInRegistry.IAddInAccessor accessor, double first, double second, double third)
    	{
    		((Bindings.ILineRenderer) (object) accessor).DrawLine(1.0, 1.0, 4288675840u, third, 0.02, EvlaRex.LineStyle.Solid, 4278190080u, 0.0, false);
    	}
    }
}
