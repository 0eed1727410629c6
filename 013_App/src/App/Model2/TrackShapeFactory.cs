/*
 * Builds preset PathDecorator definitions: a sample curve, a railway track, one- and two-lane
 * roads, and a conveyor. Each definition combines coloured Extrusions, whose surfaces are point
 * profiles with X offsets across the path and Y heights, with RepeatParts that place objects at a
 * fixed spacing along the path. The conveyor nests decorators: its repeat part holds a short line
 * decorated by a support definition. That support is made from leg and brace profiles, each also
 * mirrored by negating X. All builders are static and return a new definition for the given
 * context on every call.
 */
using AgentModel;
using AgentStatistics;
using AldaLix;
using System.Collections.Generic;
using System.Drawing;

namespace App.Model2
{
    internal class TrackShapeFactory
    {
        /// <summary>
        /// Fixed dimensions. Of these, the builders below reference StripeWidth and
        /// RailInnerOffset, and the conveyor repeats literal values equal to ConveyorWidth,
        /// BedHeight, RailWidth and SupportSpacing.
        /// </summary>
        private const float LaneWidth = 3.6575f;
        private const float ShoulderWidth = 0.6096f;
        private const float StripeWidth = 0.1524f;
        private const float ConveyorWidth = 1.5f;
        private const float BedHeight = 0.05f;
        private const float RailHeight = 0.1f;
        private const float RailWidth = 0.1f;
        private const float SupportHeight = 1.5f;
        private const float SupportThickness = 0.1f;
        private const float SupportInset = 0.25f;
        private const float RailInnerOffset = 0.65f;
        private const float LegDepth = 0.25f;
        private const float BraceHeight = 0.1f;
        private const float BraceGap = 0.1f;
        private const float FootOffset = 1.05f;
        private const float SupportHalfLength = 0.05f;
        private const float SupportSpacing = 2f;

        /// <summary>
        /// One extrusion with a two-point surface, plus a repeat part holding a plane that spans 20
        /// by 20 in X and Z at Y 0, centred on the origin, placed every 30 units.
        /// </summary>
        public static Displays.PathDecorator CreateCurve(ModelContext context)
        {
            Extrusion.Surface2 surface = new Extrusion.Surface2();
            surface.Add(new PointF(-2f, 20f));
            surface.Add(new PointF(-10f, 15f));
            Extrusion extrusion = new Extrusion();
            extrusion.GetSurfaces().Add(surface);
            Displays.PathDecorator.RepeatPart repeatPart = new Displays.PathDecorator.RepeatPart(null);
            repeatPart.GetContext().AddPlane(new Vector3(-10.0, 0.0, -10.0), new Vector3(10.0, 0.0, 10.0)).LineWidth = 0.0;
            repeatPart.SetSpacing(30f);
            Displays.PathDecorator decorator = new Displays.PathDecorator(context);
            decorator.GetExtrusions().Add(extrusion);
            decorator.GetRepeatParts().Add(repeatPart);
            return decorator;
        }

        public static Displays.PathDecorator CreateTrack(ModelContext context)
        {
            // Local track dimensions; the rail height reuses StripeWidth, 0.1524.
            float railOffset = 0.71755f;
            float railWidth = 0.0635f;
            float railHeight = TrackShapeFactory.StripeWidth;
            float tieLength = 2.5908f;
            float tieHeight = 0.1778f;
            float tieWidth = 0.2286f;
            float tieSpacing = 0.508f;
            Extrusion.Surface2 surface = new Extrusion.Surface2();
            // Left rail cross-section: X from -0.78105 to -0.71755 and Y from 0.1778 to 0.3302.
            // The rail's bottom sits at tieHeight, so it rests on top of the ties.
            surface.Add(new PointF(-(railOffset + railWidth), tieHeight));
            surface.Add(new PointF(-railOffset, tieHeight));
            surface.Add(new PointF(-railOffset, tieHeight + railHeight));
            surface.Add(new PointF(-(railOffset + railWidth), tieHeight + railHeight));
            Extrusion extrusion = new Extrusion();
            extrusion.SetColor(Color.Silver);
            extrusion.GetSurfaces().Add(surface);
            surface = new Extrusion.Surface2();
            // Right rail, the same rectangle mirrored to positive X and added to the same silver
            // extrusion.
            surface.Add(new PointF(railOffset, tieHeight + railHeight));
            surface.Add(new PointF(railOffset + railWidth, tieHeight + railHeight));
            surface.Add(new PointF(railOffset + railWidth, tieHeight));
            surface.Add(new PointF(railOffset, tieHeight));
            extrusion.GetSurfaces().Add(surface);
            Displays.PathDecorator.RepeatPart repeatPart = new Displays.PathDecorator.RepeatPart(null);
            // Tie centred on the path: ±0.1143 in X and ±1.2954 in Z. With height 0.1778 its top
            // meets the rail bottoms, and it repeats every 0.508.
            RectangleObject tie = repeatPart.GetContext().AddRectangle(new Vector3(-(tieWidth / 2f), 0.0, -(tieLength / 2f)), new Vector3(tieWidth / 2f, 0.0, tieLength / 2f));
            tie.LineWidth = 0.0;
            // SetFillColor takes an unsigned ARGB value, so the signed ToArgb result is cast.
            tie.SetFillColor((uint) Color.SaddleBrown.ToArgb());
            tie.SetHeight(tieHeight);
            repeatPart.SetSpacing(tieSpacing);
            Displays.PathDecorator decorator = new Displays.PathDecorator(context);
            decorator.GetExtrusions().Add(extrusion);
            decorator.GetRepeatParts().Add(repeatPart);
            decorator.Name = "Track";
            return decorator;
        }

        public static Displays.PathDecorator CreateSingleLaneRoad(ModelContext context)
        {
            // Slab from X -2.13355 to 2.59075, 4.7243 wide and 0.05 tall, offset from centre. The
            // stripes are 0.06 tall, so they stand 0.01 above the slab.
            Displays.PathDecorator decorator = new Displays.PathDecorator(context) {Name = "Single Lane"};
            Extrusion extrusion = new Extrusion();
            extrusion.SetColor(Color.DimGray);
            decorator.GetExtrusions().Add(extrusion);
            Extrusion.Surface2 surface = new Extrusion.Surface2();
            surface.Add(new PointF(-2.13355f, 0.05f));
            surface.Add(new PointF(2.59075f, 0.05f));
            surface.Add(new PointF(2.59075f, 0.0f));
            surface.Add(new PointF(-2.13355f, 0.0f));
            extrusion.GetSurfaces().Add(surface);
            extrusion = new Extrusion();
            extrusion.SetColor(Color.Yellow);
            decorator.GetExtrusions().Add(extrusion);
            surface = new Extrusion.Surface2();
            // Yellow stripe from -1.98115 to -1.82875, 0.1524 wide. The white stripe below mirrors
            // it on the positive side.
            surface.Add(new PointF(-1.82875f, 0.06f));
            surface.Add(new PointF(-1.98115f, 0.06f));
            surface.Add(new PointF(-1.98115f, 0.0f));
            surface.Add(new PointF(-1.82875f, 0.0f));
            extrusion.GetSurfaces().Add(surface);
            extrusion = new Extrusion();
            extrusion.SetColor(Color.White);
            decorator.GetExtrusions().Add(extrusion);
            surface = new Extrusion.Surface2();
            surface.Add(new PointF(1.82875f, 0.06f));
            surface.Add(new PointF(1.98115f, 0.06f));
            surface.Add(new PointF(1.98115f, 0.0f));
            surface.Add(new PointF(1.82875f, 0.0f));
            extrusion.GetSurfaces().Add(surface);
            return decorator;
        }

        public static Displays.PathDecorator CreateTwoLaneRoad(ModelContext context)
        {
            // Slab spans ±4.7243 (9.4486 wide) and 0.05 tall. Each extrusion can carry several
            // surfaces that share its colour.
            Displays.PathDecorator decorator = new Displays.PathDecorator(context) {Name = "Two Lane"};
            Extrusion extrusion = new Extrusion();
            extrusion.SetColor(Color.DimGray);
            decorator.GetExtrusions().Add(extrusion);
            Extrusion.Surface2 surface = new Extrusion.Surface2();
            surface.Add(new PointF(-4.7243f, 0.05f));
            surface.Add(new PointF(4.7243f, 0.05f));
            surface.Add(new PointF(4.7243f, 0.0f));
            surface.Add(new PointF(-4.7243f, 0.0f));
            extrusion.GetSurfaces().Add(surface);
            extrusion = new Extrusion();
            extrusion.SetColor(Color.Yellow);
            decorator.GetExtrusions().Add(extrusion);
            surface = new Extrusion.Surface2();
            // Centre pair: two 0.1524-wide yellow stripes from ±0.1524 to ±0.3048, with a 0.3048
            // gap between them.
            surface.Add(new PointF(-0.1524f, 0.06f));
            surface.Add(new PointF(-0.3048f, 0.06f));
            surface.Add(new PointF(-0.3048f, 0.0f));
            surface.Add(new PointF(-0.1524f, 0.0f));
            extrusion.GetSurfaces().Add(surface);
            surface = new Extrusion.Surface2();
            surface.Add(new PointF(TrackShapeFactory.StripeWidth, 0.06f));
            surface.Add(new PointF(0.3048f, 0.06f));
            surface.Add(new PointF(0.3048f, 0.0f));
            surface.Add(new PointF(TrackShapeFactory.StripeWidth, 0.0f));
            extrusion.GetSurfaces().Add(surface);
            extrusion = new Extrusion();
            extrusion.SetColor(Color.White);
            decorator.GetExtrusions().Add(extrusion);
            surface = new Extrusion.Surface2();
            // White edge stripes at ±3.9623 to ±4.1147, again 0.1524 wide and 0.06 tall.
            surface.Add(new PointF(-3.9623f, 0.06f));
            surface.Add(new PointF(-4.1147f, 0.06f));
            surface.Add(new PointF(-4.1147f, 0.0f));
            surface.Add(new PointF(-3.9623f, 0.0f));
            extrusion.GetSurfaces().Add(surface);
            surface = new Extrusion.Surface2();
            surface.Add(new PointF(3.9623f, 0.06f));
            surface.Add(new PointF(4.1147f, 0.06f));
            surface.Add(new PointF(4.1147f, 0.0f));
            surface.Add(new PointF(3.9623f, 0.0f));
            extrusion.GetSurfaces().Add(surface);
            return decorator;
        }

        /// <summary>
        /// Outline of one leg, hanging below the path at negative Y. It starts with a top edge from
        /// X 0.4 to 0.75, runs down to a foot at Y -1.5, then returns up the inner side at X 0.65
        /// to Y -0.25. A new list is returned on every call.
        /// </summary>
        private static List<PointF> GetSupportLegPoints()
        {
            return new List<PointF>
            {
                new PointF(0.39999998f, 0.0f),
                new PointF(0.75f, 0.0f),
                new PointF(0.75f, -1.25f),
                new PointF(1f, -1.5f),
                new PointF(RailInnerOffset, -1.5f),
                new PointF(RailInnerOffset, -0.25f)
            };
        }

        /// <summary>
        /// A 0.1-tall diagonal band from X 0.65 (Y -0.35 to -0.45) down to X -0.65 (Y -1.5 to
        /// -1.4). Mirroring it gives the opposite diagonal, so the two cross.
        /// </summary>
        private static List<PointF> GetSupportBracePoints()
        {
            return new List<PointF>
            {
                new PointF(RailInnerOffset, -0.35f),
                new PointF(RailInnerOffset, -0.45f),
                new PointF(-0.65f, -1.5f),
                new PointF(-0.65f, -1.4f)
            };
        }

        /// <summary>
        /// Used only as the decorator of the conveyor's repeated line. It is one gray extrusion
        /// with four surfaces: the leg, the leg mirrored, the brace and the brace mirrored.
        /// </summary>
        private static Displays.PathDecorator CreateConveyorSupport(ModelContext context)
        {
            Extrusion.Surface2 surface = null;
            Displays.PathDecorator decorator = new Displays.PathDecorator(context) {Name = "ConveyorSupport"};
            Extrusion extrusion = new Extrusion();
            extrusion.SetColor(Color.Gray);
            decorator.GetExtrusions().Add(extrusion);
            surface = new Extrusion.Surface2();
            List<PointF> legPoints = TrackShapeFactory.GetSupportLegPoints();
            // The lambda captures the variable surface, not its value. ForEach runs at once, so
            // each call fills whichever surface is assigned at that moment, before the next
            // reassignment.
            legPoints.ForEach(point => surface.Add(point));
            extrusion.GetSurfaces().Add(surface);
            surface = new Extrusion.Surface2();
            legPoints.ForEach(point => surface.Add(new PointF(-point.X, point.Y)));
            extrusion.GetSurfaces().Add(surface);
            List<PointF> bracePoints = TrackShapeFactory.GetSupportBracePoints();
            surface = new Extrusion.Surface2();
            bracePoints.ForEach(point => surface.Add(point));
            extrusion.GetSurfaces().Add(surface);
            surface = new Extrusion.Surface2();
            bracePoints.ForEach(point => surface.Add(new PointF(-point.X, point.Y)));
            extrusion.GetSurfaces().Add(surface);
            return decorator;
        }

        public static Displays.PathDecorator CreateConveyor(ModelContext context)
        {
            Displays.PathDecorator decorator = new Displays.PathDecorator(context) {Name = "Conveyor"};
            Displays.PathDecorator.RepeatPart repeatPart = new Displays.PathDecorator.RepeatPart(null);
            // A 0.1-long segment along X; 0.05000000074505806 is float 0.05 widened to double. Its
            // decorator is the support definition, so every repeated item carries the support
            // profile, placed every 2 units.
            repeatPart.GetContext().AddLine(new List<Vector3>
            {
                new Vector3(-0.05000000074505806, 0.0, 0.0),
                new Vector3(0.05000000074505806, 0.0, 0.0)
            }).Decorator = TrackShapeFactory.CreateConveyorSupport(context);
            repeatPart.SetSpacing(2f);
            decorator.GetRepeatParts().Add(repeatPart);
            Extrusion extrusion = new Extrusion();
            extrusion.SetColor(Color.Gray);
            decorator.GetExtrusions().Add(extrusion);
            Extrusion.Surface2 surface = new Extrusion.Surface2();
            // Bed slab 1.5 wide (±0.75) and 0.05 tall.
            surface.Add(new PointF(-0.75f, 0.0f));
            surface.Add(new PointF(-0.75f, 0.05f));
            surface.Add(new PointF(0.75f, 0.05f));
            surface.Add(new PointF(0.75f, 0.0f));
            extrusion.GetSurfaces().Add(surface);
            extrusion = new Extrusion();
            extrusion.SetColor(Color.Blue);
            decorator.GetExtrusions().Add(extrusion);
            // Blue side rails, each 0.1 wide from 0.65 to 0.75 and 0.1 tall, on both edges. The
            // right one uses RailInnerOffset for 0.65.
            surface = new Extrusion.Surface2();
            surface.Add(new PointF(-0.75f, 0.0f));
            surface.Add(new PointF(-0.75f, 0.1f));
            surface.Add(new PointF(-0.65f, 0.1f));
            surface.Add(new PointF(-0.65f, 0.0f));
            extrusion.GetSurfaces().Add(surface);
            surface = new Extrusion.Surface2();
            surface.Add(new PointF(0.75f, 0.0f));
            surface.Add(new PointF(0.75f, 0.1f));
            surface.Add(new PointF(RailInnerOffset, 0.1f));
            surface.Add(new PointF(RailInnerOffset, 0.0f));
            extrusion.GetSurfaces().Add(surface);
            return decorator;
        }

        public TrackShapeFactory()
            : base()
        {
        }
    }
}
