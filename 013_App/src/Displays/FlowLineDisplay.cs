/*
 * Draws a run space as a textured line along the points its controller holds, tinting one shared
 * flow texture to the symbol's color. Tinted materials live in a static cache keyed by color, so
 * instances drawing the same color reuse one material. On each UpdateGraphics call it picks the
 * material and derives the line width and a dash offset from a traveling entity's moving link. It
 * rebuilds the cross-section extrusion only when that width changes, then sets the vertices from
 * the controller's points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AgentModel;
using AgentPopulations;
using App.Adapters;
using App.Containers;
using App.Drawing;
using App.Facility;
using App.Model2;
using App.ModelHelper;
using App.Tokens;
using Engine;
using Presentation;

namespace Displays
{
    internal class FlowLineDisplay : IDisplayInstance
    {
        /// <summary>
        /// Entries are added and never removed, so the cache grows by one material per distinct
        /// color.
        /// </summary>
        private static readonly Dictionary<Color, FileTextureMaterial> materialCache = new Dictionary<Color, FileTextureMaterial>();
        private static Bitmap flowTexture = BitmapFactory.CreateFlowLineTexture();

        private DisplayController controller;
        private ObjectRunSpace runSpace;
        private ILinkConnector line;
        private ChartSettings symbolGroup;
        private List<Extrusion> extrusions;
        private AldaLix.Vector3 offset;

        public FlowLineDisplay(DisplayController controller, IModelScene scene, ChangeKind change, ObjectRunSpace runSpace)
        {
            dashWidth = -1.0;
            currentScale = AldaLix.Vector3.UNIT_SCALE;
            this.controller = controller;
            this.runSpace = runSpace;
            symbolGroup = ObjectView.FindObjectNode(this.runSpace.Definition as AttachedObjectType);
            line = scene.CreateLine();
            line.Object = new RunSpaceTarget(runSpace);
        }

        /// <summary>
        /// A pure black tint inverts the pixel: (200, 200, 200) becomes (55, 55, 55). Any other
        /// tint multiplies channels, so tint (255, 0, 128) on that pixel gives (200, 0, 100). The
        /// three-argument FromArgb makes the result fully opaque, dropping the pixel's alpha.
        /// </summary>
        private static Color TintColor(Color tint, Color pixel)
        {
            if (tint.R == 0 && tint.G == 0 && tint.B == 0)
            {
                return Color.FromArgb((int)(255 * (1 - pixel.R / 255.0)), (int)(255 * (1 - pixel.G / 255.0)), (int)(255 * (1 - pixel.B / 255.0)));
            }
            return Color.FromArgb((int)(tint.R * pixel.R / 255.0), (int)(tint.G * pixel.G / 255.0), (int)(tint.B * pixel.B / 255.0));
        }

        /// <summary>
        /// Create a tintable material from a bitmap. Cache the bitmap and the color
        /// for each unique combination.
        /// </summary>
        private static FileTextureMaterial GetFlowMaterial(System.Drawing.Color color)
        {
            FileTextureMaterial material = null;
            if (!materialCache.TryGetValue(color, out material))
            {
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(flowTexture.Width, flowTexture.Height);

                for (int x = 0; x < flowTexture.Width; x++)
                {
                    for (int y = 0; y < flowTexture.Height; y++)
                    {
                        System.Drawing.Color tinted = TintColor(color, flowTexture.GetPixel(x, y));
                        bitmap.SetPixel(x, y, tinted);
                    }
                }
                material = FileTextureMaterial.FromBitmap(bitmap, "FlowColorMaterial::" + color.ToString());
                materialCache[color] = material;
            }
            return material;
        }

        /// <summary>
        /// Width the current extrusion was built for; -1 until the first build.
        /// </summary>
        private double dashWidth;

        private AldaLix.Vector3 currentScale;

        public void UpdateGraphics(DisplayGroupKind kind, IModelScene scene, ChangeKind change, AldaLix.Vector3 scale, IDisplayTransform parentGroup, ObjectRunSpace parentRunSpace, PlacementContext context)
        {
            double width = runSpace.GetNominalSize();
            double minimumSize = runSpace.GetMinimumSize();

            MaterialBase material = null;
            if (symbolGroup != null)
            {
                // The symbol's material is used as it is, unless it is a plain color material,
                // which is replaced by the flow texture tinted to that color; with no symbol
                // group, the default flow color is used.
                IStaticSymbol symbol = symbolGroup.FindSymbol(runSpace, runSpace.CurrentParentObjectRunSpace, change as ObjectView).Symbol;
                if (symbol != null)
                    material = symbol.Material;
                if (material is ColorMaterial colorMaterial)
                    material = GetFlowMaterial(colorMaterial.GetColor());
            }
            else
            {
                material = GetFlowMaterial(SymbolDefinition.DefaultFlowColor);
            }
            if (material != null)
            {
                AldaLix.IMaterial appliedMaterial = material.GetMaterial(scene.MaterialProvider);
                if (line is IMaterialAssigner assigner)
                    assigner.SetMaterial(null, 0, appliedMaterial);
            }

            System.Drawing.Color lineColor = System.Drawing.Color.White;
            uint argb = (uint)lineColor.ToArgb();

            double dashOffset = 0.0;

            // Only a traveling entity whose head or tail link is moving gets a link-based width
            // and a dash offset; otherwise the offset stays 0 and any earlier extrusions are
            // passed on unchanged.
            if (runSpace is TravelingEntity travelingEntity
                && ((travelingEntity.GetHeadLink() != null 
                      && travelingEntity.IsHeadMoving()) 
                    || (travelingEntity.GetTailLink() != null 
                         && travelingEntity.IsTailMoving())))
            {
                double segmentLength = 0;
                // A moving tail link takes precedence over the head: it sets the width, and the
                // segment length is its nominal size times its minimum size.
                if (travelingEntity.GetTailLink() != null && travelingEntity.IsTailMoving())
                {
                    width = travelingEntity.GetTailLink().GetNominalSize();
                    segmentLength = travelingEntity.GetTailLink().GetNominalSize() * travelingEntity.GetTailLink().GetMinimumSize();
                }
                else
                {
                    segmentLength = travelingEntity.GetHeadSegmentLength();
                }
                // The dash offset is the negated fractional part of the segments traveled: 7.5
                // traveled over a segment length of 2 gives progress 3.75 and an offset of -0.75,
                // so the pattern repeats once per segment.
                double progress = travelingEntity.GetTraveledDistance() / segmentLength;
                dashOffset = -(progress - (int)progress);

                // A shape with fewer than two points leaves the previous extrusions in place.
                if (extrusions == null || width != dashWidth)
                {
                    dashWidth = width;
                    PointF[] shape = null;
                    if (travelingEntity.IsTailMoving() && travelingEntity.GetTailLink() != null)
                    {
                        shape = travelingEntity.GetTailLink().GetShapeApproximation(width);
                    }
                    else
                    {
                        shape = travelingEntity.GetHeadLink().GetShapeApproximation(width);
                    }
                    if (shape != null && shape.Length > 1)
                    {
                        extrusions = new List<Extrusion>() { new Extrusion() };
                        var surface = new Extrusion.Surface2();
                        extrusions[0].GetSurfaces().Add(surface);
                        foreach (var point in shape)
                        {
                            surface.Add(point);
                        }
                    }
                }
            }
            line.SetParameters(minimumSize, EvlaRex.LineStyle.Solid, argb, extrusions, 1.0, ElementKind.Member0, width, dashOffset, true);

            var vertices = new List<AldaLix.Vector3>();
            foreach (Location2 location in controller.GetPoints())
            {
                // Each controller point is converted and lifted by 0.001 along Y.
                vertices.Add(GeometryConverter.FromEqVector(location) + new AldaLix.Vector3(0, 0.001, 0));
            }
            line.SetVertices(vertices);
        }

        public void DestroyGraphics(IDisplayTransform parentGroup)
        {
            // With no parent group the line destroys itself; clearing the field makes a second
            // call do nothing.
            if (line != null)
            {
                if (parentGroup != null)
                    parentGroup.DestroyChild(line);
                else
                    line.Destroy();
                line = null;
            }
        }

        public IEnumerable<IDrawingElement> TopLevelDisplays
        {
            get
            {
                yield return line;
            }
        }

        public AldaLix.Vector3 Offset { get => offset; set => offset = value; }

        public IEnumerable<IDisplayInstance> ChildDisplays => null;

        public IDisplayContainer Source => null;

        public IEnumerable<AldaLix.IMaterial> AppliedMaterials => null;
    }
}
