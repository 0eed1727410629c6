/*
 * Builds linear gauges from two collected corner points. The preview element comes from the scene
 * and is sized with the same defaults that LinearGauge2 declares. The final shape is made by the
 * container, which is treated as an ObjectHost when no chart settings were given and as an
 * ObjectView otherwise.
 */
using AgentModel;
using App.Drawing;
using App.Gauges;
using App.ModelHelper;
using App.Tokens;
using Displays;
using Presentation;

namespace App.Adapters;

internal class LinearGaugeFactory : GraphicCollector
{
    private ChartSettings settings;
    public LinearGaugeFactory(GraphicsContainer container) : base(container)
    {
    }

    public LinearGaugeFactory(GraphicsContainer container, ChartSettings settings) : base(container)
    {
        this.settings = settings;
    }

    protected override IDrawingElement CreateRectangle(IModelScene scene)
    {
        return scene.CreateLinearStatusGauge();
    }

    protected override Shape CreateObject(GraphicsContainer container)
    {
        if (this.settings is null)
        {
            return ((ObjectHost)container).d(collectedPoints[0], collectedPoints[1]);
        }

        return ((ObjectView)container).CreateBoxObject(collectedPoints[0], collectedPoints[1], this.settings);
    }

    /// <summary>
    /// Passes min 0, max 1, six ticks, the default look, the default orientation and zero height,
    /// which match LinearGauge2's default constants.
    /// </summary>
    protected override void SetRectangleParams(IDrawingElement element, double width, double length, double rotation)
    {
        ((IDisplayGaugeValue)(object)element).SetParameters(width, length, rotation, 0.0, 1.0, 6, LinearGauge2.DefaultLookIndex, ShapeKind.Member0, 0.0);
    }
}
