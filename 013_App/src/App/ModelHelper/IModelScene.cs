/*
 * Scene service that hit-tests a ray or a region, builds the displayable objects the model draws,
 * and exposes material, sky and map helpers. Each factory method returns a new object typed by the
 * interface the caller works with. The scene is disposable, and it passes a scene to Disposing
 * handlers so that holders can react to its teardown.
 */
using System;
using System.Drawing;
using AgentPopulations;
using App.Drawing;
using App.Expressions;
using Displays;
using App.Facility;

namespace App.ModelHelper
{
	internal interface IModelScene : IDisposable
	{
		// Hit test.
		DisplayPlacement HitTest(RayHit position);

		// Region test.
		DisplayWrapper[] RegionHitTest(BoundsWrapper fence);
		/// <summary>
		/// Variant of the region test that takes a RayPair rather than bounds and returns wrappers
		/// in the same way RegionHitTest does.
		/// </summary>
		DisplayWrapper[] RubberBandRegionHitTest(RayPair fence);

		// Simple model displayable creation.
		IColorable CreateNode();
		IColorable CreateNodeRegulator();
		IPolylineBuilder CreateLineAt(AldaLix.Vector3 startPosition);
		IDrawingElement CreateVertexHandleAt(AldaLix.Vector3 location);
		ILinkPolyline CreateQueue();
		ILineConfig CreateQueueSet();
		ILineConfig CreateRectangle();
		ILinkConnector CreateLine();
		ILinkConnector CreateLinkLine();
		ILinkConnector CreateLinkSpaceLine();
		ILineStyled CreatePolygon();
		ILinkConnector CreateCurve();
		ILineStyled CreateClosedCurve();
		ILineConfig CreateEllipse();
		ITextBounds CreateLabel();
		/// <summary>
		/// This overload ties the label to a given drawing element; the overload above takes no
		/// element.
		/// </summary>
		ITextBounds CreateLabel(IDrawingElement associatedDisplayable);
		ITextBounds CreateNodeLabel();
		ITextBounds CreateDynamicLabel();
		IBitmapLabel CreateIndicator();
		IDisplayRichLabel CreateRichLabel();
		IDisplayTransform CreateGroup();
		IStaticFormation CreateStaticFormation();
		IDisplayStaticFormation CreateStaticFormationReference();
		IDisplayFormation CreateStaticFormationReferenceRepeatable();
		DefinitionBase CreateGeometryDefinition(AldaLix.IGeometrySource source);
		IDisplayDefinitionHost CreateGeometry();
		IDisplayLine CreateBoundingBox();
		IDisplayText CreateStatusLabel();
		IDisplayPlotChart CreateStatusPlot();
		IDisplaySlicedChart CreateStatusPie();
		IDisplayStatusChart CreateStatusChart();
		IDisplayGauge CreateCircularStatusGauge();
		IDisplayGaugeValue CreateLinearStatusGauge();
		IDisplayStackedBar CreateStatusStackedBar();
		IDisplayClickable CreateButton();

		// Misc.
		IMaterialFactory MaterialProvider { get; }
		/// <summary>
		/// Creates an image of the requested width and height.
		/// </summary>
		Image CreateImage(int width, int height);

		// Additional stuff.
		ISky Sky { get; }
		/// <summary>
		/// Map counterpart of Sky; IMap.UpdateProjection receives camera projection updates.
		/// </summary>
		IMap Map { get; }

		// Events.
		event Action<IModelScene> Disposing;
	}
}
