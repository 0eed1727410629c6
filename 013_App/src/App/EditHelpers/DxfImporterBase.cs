/*
 * Turns a CAD drawing, read by a subclass, into display geometry using two drawing passes. Import
 * gets the model from the abstract ModelFrom. It hides entities the options exclude, every wipeout
 * and hatches with degenerate outlines, then picks a scale to metres from the options or the
 * drawing header. A first pass draws into a CountingGraphicsFactory to learn the object count and
 * the box around every vertex. The second pass draws into the geometry builder, whose origin is
 * that box's low corner and whose progress is measured against that count. Listed failures in
 * either pass are tolerated, and the result carries either the geometry with warnings or an error
 * text.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Cad.Drawing;
using App.ResourceLocations;
using Csv;
using AgentPopulations;
using Presentation;
using WW;
using WW.Math;
using App.Interop;

namespace App.EditHelpers
{
    /// <summary>
    /// Subclasses supply only ModelFrom, which reads the file; option handling, both drawing passes
    /// and building the result are shared here.
    /// </summary>
    abstract class DxfImporterBase : IGraphicsImporter
    {
        /// <summary>
        /// Read by ModelFrom and used again to name the result after the file.
        /// </summary>
        private string filePath;
        /// <summary>
        /// May be null, and every use checks it first; with null, no entities are hidden by option,
        /// units come from the header, and the origin keeps the low corner's Z.
        /// </summary>
        private ImportOptions importOptions;
        private Action doEventsAction;

        // string = error message
        protected abstract WW.Cad.Model.DxfModel ModelFrom(string path, IProgressReporter properties, out string error);

        #region Constructor

        /// <summary>
        /// Only stores its arguments; the file is not opened until Import calls ModelFrom.
        /// </summary>
        public DxfImporterBase(string path, ImportOptions options)
        {
            filePath = path;
            importOptions = options;
        }

        #endregion

        /// <summary>
        /// Runs once, before the type is first used, so the library license is set before any model
        /// is read or drawn.
        /// </summary>
        static DxfImporterBase()
        {
            WW.WWLicense.SetLicense("<CADLIB-LICENSE-KEY>");
        }

        #region private methods

        /// <summary>
        /// Returns how many metres one drawing unit spans, for the builder's scaling; e.g. Feet
        /// gives 0.3048, so a 10-unit line becomes 3.048 m, and Mils gives 0.001 × 0.0254 =
        /// 0.0000254. Unitless and any unit not listed give 1, which leaves coordinates as drawn.
        /// </summary>
        private float ScaleToMeters(WW.Cad.Model.DrawingUnits units)
        {
            switch (units)
            {
                case WW.Cad.Model.DrawingUnits.Angstroms: return 1e-10f;
                case WW.Cad.Model.DrawingUnits.AstronomicalUnits: return 1.49598e+11f;
                case WW.Cad.Model.DrawingUnits.Centimeters: return 0.01f;
                case WW.Cad.Model.DrawingUnits.Decimeters: return 0.1f;
                case WW.Cad.Model.DrawingUnits.Decameters: return 10.0f;
                case WW.Cad.Model.DrawingUnits.Feet: return 0.3048f;
                case WW.Cad.Model.DrawingUnits.Gigameters: return 1000000000.0f;
                case WW.Cad.Model.DrawingUnits.Hectometers: return 100.0f;
                case WW.Cad.Model.DrawingUnits.Inches: return 0.0254f;
                case WW.Cad.Model.DrawingUnits.Kilometers: return 1000.0f;
                case WW.Cad.Model.DrawingUnits.LightYears: return 9460528404600000.0f;
                case WW.Cad.Model.DrawingUnits.Meters: return 1.0f;
                case WW.Cad.Model.DrawingUnits.Microinches: return 2.5e-08f;
                case WW.Cad.Model.DrawingUnits.Microns: return 0.000001f;
                case WW.Cad.Model.DrawingUnits.Miles: return 1609.344f;
                case WW.Cad.Model.DrawingUnits.Millimeters: return 0.001f;
                case WW.Cad.Model.DrawingUnits.Mils: return 0.001f * 0.0254f;
                case WW.Cad.Model.DrawingUnits.Nanometers: return 0.000000001f;
                case WW.Cad.Model.DrawingUnits.Parsecs: return 3.0856802e+16f;
                case WW.Cad.Model.DrawingUnits.Unitless: return 1.0f;
                case WW.Cad.Model.DrawingUnits.Yards: return 0.9144f;
                default:
                    return 1.0f;        // Assume Meters
            }
        }

        /// <summary>
        /// Builds the sequence that the option pass and the degenerate-entity pass walk, through
        /// SequenceHelper.SelectM over the top-level entities. For each entity the selector
        /// supplies the entities of the block it inserts, or else those of the dimension's block,
        /// or nothing for other entities.
        /// </summary>
        private IEnumerable<WW.Cad.Model.Entities.DxfEntity> GetModelSpaceEntities_ConsideringBlocks(WW.Cad.Model.DxfModel model)
        {
            return SequenceHelper.SelectM(model.Entities, (item) =>
            {
                var block = (item as WW.Cad.Model.Entities.DxfInsertBase)?.Block;
                var dim = (item as WW.Cad.Model.Entities.DxfDimension);

                var res = block?.Entities;
                res = res ?? dim?.Block?.Entities;

                return res ?? Enumerable.Empty<WW.Cad.Model.Entities.DxfEntity>();
            });
        }

        /// <summary>
        /// Hides hatches whose first boundary path cannot enclose an area, judging only that path:
        /// no edges, a single line edge, or first two edges that are lines retracing each other.
        /// E.g. edges A→B then B→A make a sliver of zero area and are hidden, while A→B then B→C
        /// are kept whatever follows. A first edge that is not a line keeps the hatch.
        /// </summary>
        private void HideDegenerateEntities(WW.Cad.Model.DxfModel model)
        {
            foreach (var entity in GetModelSpaceEntities_ConsideringBlocks(model))
            {
                var hatch = entity as WW.Cad.Model.Entities.DxfHatch;

                // Hatches without boundary data, or with an empty path list, are left as they are.
                if (hatch != null && hatch.BoundaryPaths != null && hatch.BoundaryPaths.Count > 0 && hatch.BoundaryPaths[0].Edges != null)
                {
                    if (hatch.BoundaryPaths[0].Edges.Count == 0)
                    {
                        hatch.Visible = false;
                    }
                    else if (hatch.BoundaryPaths[0].Edges.Count == 1)
                    {
                        if (hatch.BoundaryPaths[0].Edges[0] as WW.Cad.Model.Entities.DxfHatch.BoundaryPath.LineEdge != null)
                        {
                            hatch.Visible = false;
                        }
                    }
                    else if (hatch.BoundaryPaths[0].Edges.Count >= 2)
                    {
                        var firstEdge = hatch.BoundaryPaths[0].Edges[0] as WW.Cad.Model.Entities.DxfHatch.BoundaryPath.LineEdge;
                        var secondEdge = hatch.BoundaryPaths[0].Edges[1] as WW.Cad.Model.Entities.DxfHatch.BoundaryPath.LineEdge;

                        if (firstEdge != null && secondEdge != null)
                        {
                            if (firstEdge.End == secondEdge.Start && secondEdge.End == firstEdge.Start)
                            {
                                hatch.Visible = false;
                            }
                        }
                    }
                }

                // Every wipeout reached by the walk is hidden, whatever its shape.
                if (entity as WW.Cad.Model.Entities.DxfWipeout != null)
                {
                    entity.Visible = false;
                }
            }
        }

        #endregion

        #region IImporter impl.

        public Action DoEventsAction
        {
            get
            {
                return doEventsAction;
            }
            set
            {
                doEventsAction = value;
            }
        }

        /// <summary>
        /// Returns an error result when ModelFrom gives no model or when the second pass yields no
        /// buffers; otherwise it returns the geometry and any warnings collected along the way.
        /// </summary>
        public ImportResult Import(IProgressReporter properties)
        {
            string error;
            var model = ModelFrom(filePath, properties, out error);
            if (model != null)
            {
                #region Options
                if (importOptions != null)
                {
                    // The walk runs only when hatches or text are excluded; with both imported,
                    // nothing is hidden here.
                    if (!importOptions.ImportHatches || !importOptions.ImportText)
                    {
                        foreach (var e in GetModelSpaceEntities_ConsideringBlocks(model))
                        {
                            if (!importOptions.ImportHatches && e as WW.Cad.Model.Entities.DxfHatch != null)
                            {
                                e.Visible = false;
                            }
                            if (!importOptions.ImportText)
                            {
                                if (e as WW.Cad.Model.Entities.DxfText != null || e as WW.Cad.Model.Entities.DxfMText != null)
                                {
                                    e.Visible = false;
                                }
                            }

                            // Attribute text is reached through each insert's Attributes and is
                            // hidden with the other text when text is off.
                            if (!importOptions.ImportText)
                            {
                                var ins = e as WW.Cad.Model.Entities.DxfInsertBase;
                                if (ins != null)
                                {
                                    foreach (var att in ins.Attributes)
                                    {
                                        att.Visible = false;
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

                // Runs after the option pass and before either drawing pass, so both passes see
                // the same visibility.
                HideDegenerateEntities(model);

                float unitScale = 1;      // UnitScale
                // Explicit units in the options win; otherwise the header's InsUnits decide, and
                // with no header the scale stays 1. E.g. options left Unitless and a header in
                // Millimeters give 0.001.
                if (importOptions != null && importOptions.Units != WW.Cad.Model.DrawingUnits.Unitless)      // If default, 0
                {
                    unitScale = ScaleToMeters(importOptions.Units);
                }
                else if (model.Header != null)
                {
                    unitScale = ScaleToMeters(model.Header.InsUnits);
                }

                // The same cache is given to both ModelSpace surfaces, so whatever it holds after
                // the counting pass is available to the second.
                var triangulationCache = new CharTriangulationCache();
                // Counting pass: records no geometry, only the number of Create calls and the
                // bounds of their vertices.
                var counter = new CountingGraphicsFactory(importOptions, properties, "Examined {0} objects");
                var countingSpace = new WW.Cad.Drawing.DrawContext.Surface.ModelSpace(model, WW.Cad.Drawing.GraphicsConfig.AcadLikeWithBlackBackground, WW.Math.Matrix4D.Identity, triangulationCache);

                try
                {
                    // Listed failures are swallowed, leaving the count and bounds from whatever
                    // was drawn before the throw; other exceptions leave Import.
                    model.Draw(countingSpace, counter);
                }
                catch (ArgumentOutOfRangeException)
                {
                    // OK - model may be partially complete		
                }
                catch (ArgumentException)
                {
                    // OK - model may be partially complete		
                }
                // For evaluation version, SetLicense won't work, but we should be able to ignore the failure for our purposes.
                catch (Exception ex) when (ex.Message.Contains("Could not find calling assembly signed with the licensed strong name key"))
                {
                }
                catch (TypeInitializationException) // due to our WWLicense.SetLicense failing.
                {
                }

                // The low corner becomes the origin subtracted from each vertex. E.g. bounds
                // (5,5,0)–(15,25,3) give origin (5,5,0), or (5,5,3) with AlignToTop, which puts
                // the drawing's highest point at height 0. If nothing was drawn, the corner still
                // holds double.MaxValue.
                var wSize = counter.MinCorner();
                if (importOptions != null && importOptions.AlignToTop)
                {
                    wSize.Z = counter.MaxCorner().Z;
                }

                // Second pass; the counting pass's object count lets its progress run as a
                // fraction of the whole.
                var builder = new DorvetecGeometryBuilder(unitScale, importOptions, wSize, properties, "Converted {0} objects", counter.ObjectCount(), 0.75);

                var modelSpace = new WW.Cad.Drawing.DrawContext.Surface.ModelSpace(model, WW.Cad.Drawing.GraphicsConfig.AcadLikeWithBlackBackground, WW.Math.Matrix4D.Identity, triangulationCache);

                var messages = string.Empty;
                try
                {
                    model.Draw(modelSpace, builder);
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    messages += string.Format("There was an exception while importing the file, not all supported objects may have been imported.\nMessage: {0}\n\n", ex.Message);
                }
                catch (ArgumentException ex)
                {
                    messages += string.Format("There was an exception while importing the file, not all supported objects may have been imported.\nMessage: {0}\n\n", ex.Message);
                }
                catch (Exception ex) when (ex.Message.Contains("Could not find calling assembly signed with the licensed strong name key"))
                {
                    // The when filter lets this catch-all clause sit ahead of the
                    // TypeInitializationException clause; only exceptions whose message holds that
                    // text are caught.
                    messages += string.Format("There was an exception while importing the file, not all supported objects may have been imported.\nMessage: {0}\n\n", ex.Message);
                }
                catch (TypeInitializationException ex) // due to our WWLicense.SetLicense failing.
                {
                    messages += string.Format("There was an exception while importing the file, not all supported objects may have been imported.\nMessage: {0}\n\n", ex.Message);
                }

                // Kept apart from messages so the same list can go into the error text if nothing
                // was built.
                string unsupportedList = null;
                if (model.UnsupportedObjects.Count > 0)
                {
                    messages += "Did not import the following unsupported DXF objects:\n";
                    // One line per unsupported kind: its count, then its name, or "Id" and its
                    // DwgObjectType when the name is blank; e.g. count 2 with no name and type 7
                    // gives "2 Id 7".
                    unsupportedList = string.Join("\n", model.UnsupportedObjects.Select((uo) => string.Format("{0} {1}", uo.Count, string.IsNullOrWhiteSpace(uo.Name) ? string.Format("Id {0}", uo.DwgObjectType) : uo.Name)));
                    messages += unsupportedList;
                }

                // No buffers means nothing usable was drawn, so an error replaces the result,
                // carrying any unsupported list and the ACIS note.
                if (builder.CollectGeometry().Buffers.Count == 0)
                {
                    string errorMsg = "No supported objects found in drawing.";
                    if (!string.IsNullOrWhiteSpace(unsupportedList))
                    {
                        errorMsg += $"\n\nUnsupported objects found:\n{unsupportedList}";
                    }

                    if (builder.FoundAcisSolids())
                    {
                        errorMsg += "\n\nThis file has one or more ACIS / 3DSOLID objects which are not supported. You can use Autocad to change them to Polymesh objects, or export the file from Autocad in another 3d format that Dorvetec supports.";
                    }

                    return ImportResult.WithError(errorMsg);
                }

                // Success, even with warnings: messages travel with the geometry, and the name is
                // the file name without extension, e.g. "site" for plans/site.dxf.
                return new ImportResult(builder.CollectGeometry(), Path.GetFileNameWithoutExtension(filePath), "DXF File", messages);
            }
            else
            {
                // ModelFrom's error text is passed through unchanged.
                return ImportResult.WithError(error);
            }
        }

        #endregion
    }
}

namespace App.EditHelpers
{
    /// <summary>
    /// The first pass of a drawing's import: draws nothing, only counts the objects (for the
    /// second pass's progress) and finds the corners of the box holding every vertex (the
    /// second pass's origin).
    /// </summary>
    class CountingGraphicsFactory : GraphicsFactoryBase<object>
    {
        /// <summary>
        /// Start at the opposite extremes so the first vertex sets both corners; with no vertices
        /// they keep these values.
        /// </summary>
        private Vector4D minCorner = new Vector4D(double.MaxValue, double.MaxValue, double.MaxValue, 1);
        private Vector4D maxCorner = new Vector4D(double.MinValue, double.MinValue, double.MinValue, 1);

        public CountingGraphicsFactory(ImportOptions options, IProgressReporter progress, string statusFormat)
            : base(options, progress, statusFormat)
        {
        }

        public Vector4D MinCorner() => minCorner;

        public Vector4D MaxCorner() => maxCorner;

        /// <summary>
        /// Widens each axis on its own, so the corners need not be vertices: (0,5,1) and (3,2,4)
        /// give min (0,2,1) and max (3,5,4).
        /// </summary>
        private void Extend(IEnumerable<Vector4D> vertices)
        {
            foreach (Vector4D v in vertices)
            {
                minCorner.X = Math.Min(minCorner.X, v.X);
                minCorner.Y = Math.Min(minCorner.Y, v.Y);
                minCorner.Z = Math.Min(minCorner.Z, v.Z);
                maxCorner.X = Math.Max(maxCorner.X, v.X);
                maxCorner.Y = Math.Max(maxCorner.Y, v.Y);
                maxCorner.Z = Math.Max(maxCorner.Z, v.Z);
            }
        }

        /// <summary>
        /// No buffers are kept, and the quad-strip methods below ignore their input, so strips add
        /// nothing to the count or the bounds.
        /// </summary>
        protected override object DataFor(AldaLix.GeometryType type, int requiredCapacity) => null;

        protected override void StartQuadStrip(object data, int index, IList<Vector4D> firstEdge, IList<Vector4D> secondEdge, Vector3D normal)
        {
        }

        protected override void AddQuadToStrip(object data, int index, IList<Vector4D> firstEdge, IList<Vector4D> secondEdge, Vector3D normal)
        {
        }

        public override void SetColor(WW.Drawing.ArgbColor color)
        {
        }

        /// <summary>
        /// Each Create call counts once through ImportCancelled, whatever its vertex count;
        /// SetColor is not counted.
        /// </summary>
        public override void CreateSegment(Vector4D vertex0, Vector4D vertex1)
        {
            if (ImportCancelled())
            {
                return;
            }
            Extend(new[] { vertex0, vertex1 });
        }

        public override void CreatePolyline(IList<Vector4D> vertices, bool closed)
        {
            if (ImportCancelled())
            {
                return;
            }
            Extend(vertices);
        }

        public override void CreateTriangle(Vector4D vertex0, Vector4D vertex1, Vector4D vertex2, IList<bool> edgeVisibility)
        {
            if (ImportCancelled())
            {
                return;
            }
            Extend(new[] { vertex0, vertex1, vertex2 });
        }

        public override void CreateQuad(IList<Vector4D> vertices, IList<bool> edgeVisibility)
        {
            if (ImportCancelled())
            {
                return;
            }
            Extend(vertices);
        }

        public override void CreateTexturedTriangles(byte[] rgbaData, int imageWidth, int imageHeight, Vector3D normal,
            IList<WW.Math.Geometry.Triangulator2D.Triangle> triangleList, IList<Point2D> textureCoordinates, IList<Vector4D> vertices)
        {
            if (ImportCancelled())
            {
                return;
            }
            Extend(vertices);
        }

        public override void CreateTexturedTriangles(WW.Drawing.IBitmap image, Vector3D normal, IList<WW.Math.Geometry.Triangulator2D.Triangle> triangleList, IList<Point2D> textureCoordinates, IList<Vector4D> vertices)
        {
            if (ImportCancelled())
            {
                return;
            }
            Extend(vertices);
        }
    }
}
