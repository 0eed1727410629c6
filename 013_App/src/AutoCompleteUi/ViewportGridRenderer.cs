/*
 * Draws a reference grid with distance labels, fitted to the camera, into one viewport, and
 * rebuilds it only when the camera or a setting changes. The constructor creates a dynamic line
 * object on its own scene node and hooks the viewport's pre- and post-update events. The
 * pre-update handler makes the grid visible and, while it is shown, runs UpdateGrid; the
 * post-update handler hides the grid and the label overlay again. UpdateGrid compares the camera
 * with cached values, recycles label elements, rebuilds line geometry sized to the visible area,
 * then destroys labels that were not placed. Setters only store a value and flag a redraw, which
 * the next pre-update picks up.
 */
using System;
using System.Collections.Generic;
using App;
using App.Adapters2;
using App.ChartHosting;
using App.ModelHelper;
using OgreBindingInterfaces;
using AldaLix;

namespace AutoCompleteUi
{
    internal class ViewportGridRenderer : IDisposable
    {
        private IOgreSceneManager sceneManager;
        private IOgreViewport viewport;
        /// <summary>
        /// Set by Show and Hide; while false, the line object is detached and pre-updates skip
        /// rebuilding.
        /// </summary>
        private bool shown;
        private GridRenderQueue renderQueue;
        /// <summary>
        /// Camera state from the last check; CheckCameraChanged and CheckCameraMoved compare
        /// against these fields and overwrite them.
        /// </summary>
        private IOgreCamera lastCamera;
        private bool lastParallel;
        private Vector3 lastCameraPosition;
        private Vector3 lastCameraDirection;
        private double lastNearClipDistance;
        private Radian lastFovY;
        private double lastAspectRatio;
        private IOgreManualObject gridObject;
        private IOgreSceneNode gridNode;

        /// <summary>
        /// Starts true so the first shown pre-update builds the grid even if the camera values
        /// match the defaults.
        /// </summary>
        private bool needsRedraw = true;

        private const string GridMaterialName = "ViewportGrid";

        private Action<IOgreViewport> preUpdateHandler;
        private Action<IOgreViewport> postUpdateHandler;
        private SceneDisplay sceneDisplay;
        /// <summary>
        /// Colour of major lines and label text; minorColour shares its RGB and gets its alpha from
        /// BuildGrid, based on how far apart the lines are on screen.
        /// </summary>
        private ColourValue gridColour = new global::AldaLix.ColourValue(0.7, 0.7, 0.7);
        private ColourValue minorColour = new global::AldaLix.ColourValue(0.7, 0.7, 0.7);
        /// <summary>
        /// Ratio between successive grid spacings and the interval of major lines: with 10, spacing
        /// steps through powers of ten and every tenth line from the origin is major.
        /// </summary>
        private uint majorEvery = 10;
        private double lineWeight = 1000.0;

        private bool showLabels = true;
        private bool showGrid = true;

        private Func<SceneView.ScaleLabel> scaleLabelProvider;

        private const double GridHeightOffset = -0.05;

        private bool useBlueAxes = true;
        /// <summary>
        /// Labels are pooled: labelElements holds every live element in placement order,
        /// unusedLabelElements collects those not yet reused during a rebuild, and usedLabelCount
        /// is the next pool slot to reuse.
        /// </summary>
        private List<IOgreOverlayElement> labelElements = new List<global::OgreBindingInterfaces.IOgreOverlayElement>();
        private IOgreOverlay measureOverlay;
        private List<IOgreOverlayElement> unusedLabelElements = new List<global::OgreBindingInterfaces.IOgreOverlayElement>();
        private int usedLabelCount = 0;
        /// <summary>
        /// -1 means the font size has not been read yet; GetLabelHeight fills it in on first use.
        /// </summary>
        private double labelHeight = -1.0;

        /// <summary>
        /// Shared across instances and only ever incremented, so each newly created label panel
        /// gets a new name suffix.
        /// </summary>
        private static int labelCounter = 0;

        private const string LabelFontName = "TinyFont";

        /// <summary>
        /// FormatDistance indexes this table with floor(log10(span)) + 4 and clamps the result, so
        /// entry 0 covers spans below 0.001 and the last entry covers spans of 1000 and more.
        /// Factor converts a value into the unit named by Suffix.
        /// </summary>
        private UnitScale[] unitScales = new UnitScale[]
        {
        new UnitScale
        {
        Factor = 1000000.0,
        Suffix = "um",
        },
        new UnitScale
        {
        Factor = 1000.0,
        Suffix = "mm",
        },
        new UnitScale
        {
        Factor = 100.0,
        Suffix = "cm",
        },
        new UnitScale
        {
        Factor = 100.0,
        Suffix = "cm",
        },
        new UnitScale
        {
        Factor = 1.0,
        Suffix = "m",
        },
        new UnitScale
        {
        Factor = 1.0,
        Suffix = "m",
        },
        new UnitScale
        {
        Factor = 1.0,
        Suffix = "m",
        },
        new UnitScale
        {
        Factor = 0.001,
        Suffix = "km",
        }
        };

        /// <summary>
        /// Spacing of the last built grid in world units, that is, after the scale-label factor has
        /// been divided out.
        /// </summary>
        public double gridSpacing = 1.0;

        /// <summary>
        /// Views whose bounds exceed this magnitude are not rebuilt.
        /// </summary>
        private static double maxExtent = 10000000000.0;

        /// <summary>
        /// CreateGridObject reads the viewport, and SetRenderQueue writes to the object it creates,
        /// so these assignments must run in this order.
        /// </summary>
        public ViewportGridRenderer(SceneDisplay display, IOgreViewport targetViewport, Func<SceneView.ScaleLabel> labelProvider)
        {
            sceneDisplay = display;
            // Lets the grid tear itself down when the scene display is disposed.
            sceneDisplay.Disposing += OnSceneDisposing;
            sceneManager = display.GetSceneManager();
            viewport = targetViewport;
            scaleLabelProvider = labelProvider;
            CreateGridObject();
            SetRenderQueue(GridRenderQueue.WorldGeometry);
            preUpdateHandler = OnPreViewportUpdate;
            postUpdateHandler = OnPostViewportUpdate;
            viewport.PreViewportUpdate += preUpdateHandler;
            viewport.PostViewportUpdate += postUpdateHandler;
        }

        private void OnSceneDisposing(IModelScene scene)
        {
            Dispose();
        }

        /// <summary>
        /// The gridObject check makes teardown happen only once; a second call, for example from
        /// Disposing after an explicit Dispose, only removes the Disposing handler again. The
        /// overlay and its labels are destroyed before the line object and its node.
        /// </summary>
        public void Dispose()
        {
            if (gridObject != null)
            {
                DestroyOverlay();
                if (viewport != null)
                {
                    viewport.PreViewportUpdate -= preUpdateHandler;
                    viewport.PostViewportUpdate -= postUpdateHandler;
                    viewport = null;
                }
                DestroyGridObject();
            }

            sceneDisplay.Disposing -= OnSceneDisposing;
        }

        private SceneView.ScaleLabel GetScaleLabel()
        {
            if (scaleLabelProvider != null)
            {
                return scaleLabelProvider();
            }

            return SceneView.ScaleLabel.None;
        }

        /// <summary>
        /// Major lines are forced opaque; the alpha of the minor copy is overwritten on every
        /// rebuild.
        /// </summary>
        public void SetGridColour(ColourValue colour)
        {
            gridColour = colour;
            gridColour.a = 255;
            minorColour = gridColour;
            MarkNeedsRedraw();
        }

        public void SetMajorEvery(uint value)
        {
            majorEvery = value;
            MarkNeedsRedraw();
        }

        /// <summary>
        /// Puts the line object in the group just before the world geometry queue or the overlay
        /// queue; a value outside the enum leaves the group unchanged.
        /// </summary>
        public void SetRenderQueue(GridRenderQueue queue)
        {
            renderQueue = queue;
            switch (renderQueue)
            {
                case GridRenderQueue.WorldGeometry:
                    gridObject.RenderQueueGroup = (byte)(sceneDisplay.GetEngine().l().RENDER_QUEUE_WORLD_GEOMETRY_1 - 1);
                    break;
                case GridRenderQueue.Overlay:
                    gridObject.RenderQueueGroup = (byte)(sceneDisplay.GetEngine().l().RENDER_QUEUE_OVERLAY - 1);
                    break;
            }
        }

        public void SetLineWeight(float weight)
        {
            lineWeight = weight;
            MarkNeedsRedraw();
        }

        public void SetShowLabels(bool value)
        {
            showLabels = value;
            MarkNeedsRedraw();
        }

        public void SetShowGrid(bool value)
        {
            showGrid = value;
            MarkNeedsRedraw();
        }

        /// <summary>
        /// True only while the grid is shown and its axis lines are drawn in blue.
        /// </summary>
        public bool IsActive()
        {
            if (shown)
            {
                return useBlueAxes;
            }

            return false;
        }

        public void SetUseBlueAxes(bool value)
        {
            useBlueAxes = value;
            MarkNeedsRedraw();
        }

        public void MarkNeedsRedraw()
        {
            needsRedraw = true;
        }

        public bool IsShown()
        {
            return shown;
        }

        /// <summary>
        /// Only attaches the object and flags a redraw; the geometry is built on the next
        /// pre-update of this viewport.
        /// </summary>
        public void Show()
        {
            shown = true;
            if (!gridObject.IsAttached)
            {
                gridNode.AttachObject(gridObject);
            }

            if (measureOverlay != null)
            {
                measureOverlay.Show();
            }

            MarkNeedsRedraw();
        }

        /// <summary>
        /// Detaches the object but keeps its geometry and labels; a later Show reattaches it and
        /// rebuilds.
        /// </summary>
        public void Hide()
        {
            shown = false;
            if (gridObject.IsAttached)
            {
                gridNode.DetachObject(gridObject);
            }

            if (measureOverlay != null)
            {
                measureOverlay.Hide();
            }
        }

        public void Toggle()
        {
            SetShown(!shown);
        }

        public void SetShown(bool value)
        {
            if (value)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        /// <summary>
        /// Visible is switched on only for the length of this viewport's render and switched off
        /// again in OnPostViewportUpdate. After Dispose the viewport field is null, so this check
        /// no longer matches.
        /// </summary>
        internal void OnPreViewportUpdate(IOgreViewport updatedViewport)
        {
            if (updatedViewport == viewport)
            {
                gridObject.Visible = true;
                if (measureOverlay != null && shown)
                {
                    measureOverlay.Show();
                }

                if (shown)
                {
                    UpdateGrid();
                }
            }
        }

        internal void OnPostViewportUpdate(IOgreViewport updatedViewport)
        {
            if (updatedViewport == viewport)
            {
                gridObject.Visible = false;
                if (measureOverlay != null)
                {
                    measureOverlay.Hide();
                }
            }
        }

        private void CreateGridObject()
        {
            // The name joins the render target name and the z-order, so each viewport gets its own
            // object and node; the same string names both.
            string text = viewport.TargetName + "::";
            text = text + viewport.ZOrder + "::ViewportGrid";
            gridObject = sceneManager.CreateManualObject(text);
            gridObject.Dynamic = true;
            // Zero query flags keep scene queries from returning the grid.
            gridObject.QueryFlags = 0u;
            gridObject.Visible = false;
            gridObject.CastShadows = false;
            gridObject.VisibilityFlags = 128u;
            gridNode = sceneManager.RootSceneNode.CreateChildSceneNode(text);
            // The node sits slightly below the ground plane at GridHeightOffset; BuildGrid later
            // moves it to the view centre at the same height.
            gridNode.Position = new Vector3(0.0, -0.05, 0.0);
            shown = false;
            // The material is created once per engine by cloning the colour material and switching
            // it to no shadows, no lighting and alpha blending, which the alpha of the minor lines
            // depends on.
            if (!sceneDisplay.GetEngine().K().Exists("ViewportGrid"))
            {
                sceneDisplay.GetEngine().K().CreateClone("ViewportGrid", MaterialNames.ColorMaterial);
                sceneDisplay.GetEngine().K().ModifyNoShadowNoLightingAlphaBlend("ViewportGrid");
            }
        }

        private void DestroyGridObject()
        {
            sceneManager.DestroyManualObject(gridObject);
            gridObject = null;
            sceneManager.DestroySceneNode(gridNode.Name);
            gridNode = null;
        }

        /// <summary>
        /// The three steps must run in this order: BuildGrid takes labels back from the pool, and
        /// RemoveUnusedLabels then destroys whatever is left.
        /// </summary>
        private void UpdateGrid()
        {
            if (!shown)
            {
                return;
            }

            if (viewport.Camera == null)
            {
                return;
            }

            // Runs even when needsRedraw is already set, so the camera values are kept current.
            bool cameraChanged = CheckCameraChanged();
            if (cameraChanged || needsRedraw)
            {
                BeginLabels();
                BuildGrid();
                RemoveUnusedLabels();
                needsRedraw = false;
            }
        }

        private void BeginLabels()
        {
            if (measureOverlay == null)
            {
                measureOverlay = sceneDisplay.GetEngine().j().CreateOverlay(viewport.TargetName + "::" + viewport.ZOrder + "::GridMeasureOverlay");
                measureOverlay.Show();
            }

            // Every existing element starts out as unused; PlaceLabel takes back the ones it
            // reuses.
            unusedLabelElements.AddRange(labelElements);
            usedLabelCount = 0;
        }

        private void DestroyOverlay()
        {
            if (measureOverlay != null)
            {
                foreach (IOgreOverlayElement item in labelElements)
                {
                    measureOverlay.Remove2D(item);
                    sceneDisplay.GetEngine().j().DestroyOverlayElement(item);
                }

                labelElements.Clear();
                sceneDisplay.GetEngine().j().DestroyOverlay(measureOverlay);
                measureOverlay = null;
            }
        }

        /// <summary>
        /// Converts the font's point size to pixels at 96 per 72 points, so 9 pt gives 12 px, then
        /// applies the current overlay scale, which is read on every call.
        /// </summary>
        private double GetLabelHeight()
        {
            if (labelHeight != -1.0)
            {
                return labelHeight * SceneOverlayManager.OverlayScale.GetScale();
            }

            double ptSize = sceneDisplay.GetEngine().N().FontManager.GetFont("TinyFont").PtSize;
            labelHeight = ptSize * 96.0 / 72.0;
            return labelHeight * SceneOverlayManager.OverlayScale.GetScale();
        }

        private void AddLabelForLine(Vector3 start, Vector3 end, string caption)
        {
            // Labels are placed only when the camera looks straight down the negative Y axis,
            // within one degree; in any other view the lines are drawn without labels.
            if (viewport.Camera != null && viewport.Camera.Direction.DirectionEquals(-global::AldaLix.Vector3.UNIT_Y, new global::AldaLix.Radian(new global::AldaLix.Degree(1.0))))
            {
                Vector2 startPoint = CameraGeometry.WorldToViewport(viewport.Camera, start);
                Vector2 direction = CameraGeometry.WorldToViewport(viewport.Camera, end) - startPoint;
                Vector2 center = startPoint + direction / 2.0;
                // Passes the line's midpoint and the direction toward its start point, so the
                // label lands where the line leaves the view on the start side.
                AddLabelAtEdge(center, -direction, caption);
            }
        }

        /// <summary>
        /// Without a suffix, the unit comes from the span of the view, not from the value. A span
        /// of 250 gives index 6 and metres, so 30 prints as 30m; a span of 0.05 gives index 2 and
        /// centimetres, so 0.03 prints as 3cm. A zero value prints without a suffix.
        /// </summary>
        private string FormatDistance(double value, double span, string suffix)
        {
            // Rounding happens before conversion, so precision is three decimals in the input
            // unit.
            value = Math.Round(value, 3);
            if (suffix == null)
            {
                int index = (int)Math.Floor(Math.Log10(Math.Abs(span))) + 4;
                if (index < 0)
                {
                    index = 0;
                }

                if (index > unitScales.Length - 1)
                {
                    index = unitScales.Length - 1;
                }

                value *= unitScales[index].Factor;
                suffix = unitScales[index].Suffix;
            }

            if (value == 0.0)
            {
                return value.ToString();
            }

            return string.Format("{0}{1}", value.ToString("0.####"), suffix);
        }

        /// <summary>
        /// The ray starts 1000 units out along the direction and points back at the centre, so its
        /// first hit on the flat 0..1 box is the border point on that side; the result is then
        /// scaled to pixels. If the ray misses the box, nothing is placed.
        /// </summary>
        private void AddLabelAtEdge(Vector2 center, Vector2 direction, string caption)
        {
            Vector3 vector = new global::AldaLix.Vector3(direction.x, 0.0, direction.y).NormalisedCopy;
            Ray ray = new Ray(new global::AldaLix.Vector3(center.x, 0.0, center.y) + vector * 1000.0, -vector);
            Pair<bool, double> hit = ray.Intersects(new AxisAlignedBox(0.0, 0.0, 0.0, 1.0, 0.0, 1.0));
            if (hit.first)
            {
                Vector3 point = ray.GetPoint(hit.second);
                double x = point.x * viewport.ActualWidth;
                double y = point.z * viewport.ActualHeight;
                PlaceLabel(x, y, caption);
            }
        }

        /// <summary>
        /// Fixed width in pixels, used only to keep labels from running past the right edge.
        /// </summary>
        private int GetLabelWidth(string caption)
        {
            return 16;
        }

        /// <summary>
        /// Reuses the pool element at usedLabelCount when there is one; otherwise it creates a
        /// 32-pixel panel with a child text area named after it, both sized by the overlay scale.
        /// The position is then clamped so the label stays inside the viewport.
        /// </summary>
        private void PlaceLabel(double x, double y, string caption)
        {
            IOgreOverlayElement element = null;
            if (labelElements.Count > usedLabelCount)
            {
                element = labelElements[usedLabelCount];
                unusedLabelElements.Remove(element);
            }
            else
            {
                double factor = SceneOverlayManager.OverlayScale.GetScale();
                IOgreOverlayManager overlayManager = sceneDisplay.GetEngine().j();
                string type = "Panel";
                string name = measureOverlay.Name;
                string separator = "::Measurement::";
                int index = labelCounter++;
                element = overlayManager.CreateOverlayElement(type, name + separator + index.ToString());
                measureOverlay.Add2D(element);
                element.MetricsMode = OverlayMetricsMode.Pixels;
                element.Width = 32.0 * factor;
                element.Height = 32.0 * factor;
                IOgreOverlayElement textElement = sceneDisplay.GetEngine().j().CreateOverlayElement("TextArea", element.Name + "::Text");
                textElement.MetricsMode = OverlayMetricsMode.Pixels;
                textElement.SetParameter("font_name", "TinyFont");
                textElement.SetParameter("char_height", ((int)GetLabelHeight()).ToString());
                textElement.SetDimensions(32.0 * factor, 32.0 * factor);
                textElement.Color = gridColour;
                textElement.SetPosition(2.0 * factor, 2.0 * factor);
                element.AddChild(textElement);
                labelElements.Add(element);
            }

            // Finds the text area through the name given to it at creation.
            element.GetChild(element.Name + "::Text").Caption = caption;
            if (x < 0.0)
            {
                x = 0.0;
            }

            int labelWidth = GetLabelWidth(caption);
            if (x > viewport.ActualWidth - labelWidth)
            {
                x = viewport.ActualWidth - labelWidth;
            }

            if (y < 0.0)
            {
                y = 0.0;
            }

            if (y > viewport.ActualHeight - GetLabelHeight())
            {
                y = viewport.ActualHeight - GetLabelHeight();
            }

            element.SetPosition(x, y);
            usedLabelCount++;
        }

        /// <summary>
        /// Destroys the elements not reused in this rebuild, so the pool shrinks to the number of
        /// labels placed.
        /// </summary>
        private void RemoveUnusedLabels()
        {
            foreach (IOgreOverlayElement item in unusedLabelElements)
            {
                labelElements.Remove(item);
                measureOverlay.Remove2D(item);
                sceneDisplay.GetEngine().j().DestroyOverlayElement(item);
            }

            unusedLabelElements.Clear();
        }

        private void BuildGrid()
        {
            int actualWidth = (int)viewport.ActualWidth;
            // Nothing is built for a viewport with no width; UpdateGrid still clears the redraw
            // flag and removes every label.
            if (actualWidth <= 0)
            {
                return;
            }

            CameraGeometry.ViewBounds bounds = CameraGeometry.ComputeViewBounds(viewport.Camera);
            double width = bounds.Width;
            double height = bounds.Height;
            double left = bounds.Left;
            double right = bounds.Right;
            double bottom = bounds.Bottom;
            double top = bounds.Top;
            // Oversized bounds skip the rebuild and leave the previous lines in place.
            if (Math.Abs(left) > maxExtent || Math.Abs(right) > maxExtent || Math.Abs(bottom) > maxExtent || Math.Abs(top) > maxExtent)
            {
                return;
            }

            // The scale label converts world units into display units; its factor is applied only
            // when it carries a suffix. All bounds are multiplied here and divided back before
            // vertices are written.
            double scale = 1.0;
            SceneView.ScaleLabel scaleLabel = GetScaleLabel();
            if (scaleLabel.UnitSuffix != null)
            {
                scale = scaleLabel.ScaleFactor;
            }

            width *= scale;
            height *= scale;
            left *= scale;
            right *= scale;
            bottom *= scale;
            top *= scale;
            double spanX = Math.Abs(right - left);
            double spanZ = Math.Abs(bottom - top);
            double pixelsPerUnit = (double)actualWidth / width;
            double spacing = 0.0;
            int steps = 0;
            double density = pixelsPerUnit;
            // Picks a power of majorEvery so that one spacing covers about 10 to 10×majorEvery
            // pixels. With majorEvery 10 and a 1000-pixel viewport, a 5000-unit view gives 0.2 px
            // per unit, which reaches 20 after two multiplications, so the spacing is 100. A
            // 2-unit view gives 500 px per unit, which falls to 50 after one division, so the
            // spacing is 0.1.
            if (pixelsPerUnit < 10.0)
            {
                while (density < 10.0)
                {
                    density *= majorEvery;
                    steps++;
                }

                spacing = Math.Pow(majorEvery, steps);
            }
            else
            {
                while (density > (double)(majorEvery * 10))
                {
                    steps++;
                    density /= majorEvery;
                }

                spacing = Math.Pow(1.0 / (double)majorEvery, steps);
            }

            gridSpacing = spacing / scale;
            // Pixels between adjacent lines divided by majorEvery*10-10, capped at 1. With spacing
            // 100 at 0.2 px per unit, the lines are 20 px apart and 20/90 ≈ 0.22, so minor lines
            // get alpha 56. At 90 px or more, minor lines are opaque and every line gets a label.
            double val = pixelsPerUnit * spacing / (double)(majorEvery * 10 - 10);
            if (val > 1.0)
            {
                val = 1.0;
            }

            minorColour.a = (byte)(255.0 * val);
            ColourValue xAxisColour = gridColour;
            ColourValue zAxisColour = gridColour;
            // The line with x index 0 is the Z axis, and the row with z index 0 is the X axis.
            if (useBlueAxes)
            {
                xAxisColour = ColourValue.Blue;
                zAxisColour = ColourValue.Blue;
            }

            // These counts only size the vertex estimate; the loops decide how many lines are
            // actually drawn.
            int columnCount = (int)(width / spacing) + 1;
            int rowCount = (int)(height / spacing) + 1;
            // The view centre, back in world units. The node moves there and vertices are written
            // relative to it.
            Vector3 vector = new global::AldaLix.Vector3(left + (right - left) / 2.0, 0.0, top + (bottom - top) / 2.0) / scale;
            gridNode.Position = new global::AldaLix.Vector3(vector.x, -0.05, vector.z);
            gridObject.EstimateVertexCount(2 * columnCount + 2 * rowCount);
            // The using block begins the section, or rewrites the existing one, and ends it on
            // exit.
            using (new ManualObjectSection(gridObject, "ViewportGrid"))
            {
                // Truncate rounds toward zero, so with spacing 100 a left edge of -250 starts at
                // -200, while a left edge of 250 starts at 200, just outside the view.
                for (double x = spacing * Math.Truncate(left / spacing); x <= right; x += spacing)
                {
                    // Rounds x/spacing half away from zero, so an x that has drifted to 2.9999
                    // steps still gets index 3; the index decides whether the line is an axis,
                    // major or minor.
                    int indexX = ((!(x == 0.0)) ? ((x < 0.0) ? ((int)Math.Truncate(x / spacing - 0.5)) : ((int)Math.Truncate(x / spacing + 0.5))) : ((int)x));
                    // Major lines fall on multiples of majorEvery, counted from the origin.
                    bool isMajor = (double)(indexX % (int)majorEvery) == 0.0;
                    ColourValue lineColour = ((indexX == 0) ? zAxisColour : (isMajor ? gridColour : minorColour));
                    // Only major lines are labelled, unless the lines are far enough apart for
                    // minor lines to be fully opaque.
                    if (isMajor || val >= 1.0)
                    {
                        AddLabelForLine(new global::AldaLix.Vector3(x, 0.0, bottom) / scale, new global::AldaLix.Vector3(x, 0.0, top) / scale, FormatDistance(x, spanX, scaleLabel.UnitSuffix));
                    }

                    // Each line is two vertices of the line list, each with an upward normal and
                    // the line's colour.
                    gridObject.Position(new global::AldaLix.Vector3(x, 0.0, bottom) / scale - vector);
                    gridObject.Normal(global::AldaLix.Vector3.UNIT_Y);
                    gridObject.Colour(lineColour);
                    gridObject.Position(new global::AldaLix.Vector3(x, 0.0, top) / scale - vector);
                    gridObject.Normal(global::AldaLix.Vector3.UNIT_Y);
                    gridObject.Colour(lineColour);
                }

                // Mirrors the column loop along Z, using the X axis colour for index 0.
                for (double z = spacing * Math.Truncate(bottom / spacing); z <= top; z += spacing)
                {
                    int indexZ = ((!(z == 0.0)) ? ((z < 0.0) ? ((int)Math.Truncate(z / spacing - 0.5)) : ((int)Math.Truncate(z / spacing + 0.5))) : ((int)z));
                    bool isMajorRow = (double)(indexZ % (int)majorEvery) == 0.0;
                    ColourValue rowColour = ((indexZ == 0) ? xAxisColour : (isMajorRow ? gridColour : minorColour));
                    if (isMajorRow || val >= 1.0)
                    {
                        AddLabelForLine(new global::AldaLix.Vector3(left, 0.0, z) / scale, new global::AldaLix.Vector3(right, 0.0, z) / scale, FormatDistance(z, spanZ, scaleLabel.UnitSuffix));
                    }

                    gridObject.Position(new global::AldaLix.Vector3(left, 0.0, z) / scale - vector);
                    gridObject.Normal(global::AldaLix.Vector3.UNIT_Y);
                    gridObject.Colour(rowColour);
                    gridObject.Position(new global::AldaLix.Vector3(right, 0.0, z) / scale - vector);
                    gridObject.Normal(global::AldaLix.Vector3.UNIT_Y);
                    gridObject.Colour(rowColour);
                }
            }
        }

        /// <summary>
        /// Reports a change when the viewport has switched camera, when the projection type has
        /// flipped, or when CheckCameraMoved finds a difference; each new value is stored for the
        /// next comparison.
        /// </summary>
        private bool CheckCameraChanged()
        {
            bool flag = false;
            IOgreCamera camera = viewport.Camera;
            if (camera == null)
            {
                return false;
            }

            if (camera != lastCamera)
            {
                lastCamera = camera;
                flag = true;
            }

            bool parallel = camera.ProjectionType == OgreCameraProjection.Orthographic;
            if (parallel != lastParallel)
            {
                lastParallel = parallel;
                flag = true;
                // Depth write and depth test are turned on for perspective cameras and off for
                // orthographic ones.
                sceneDisplay.GetEngine().K().ModifyDepthWriteAndDepthCheck("ViewportGrid", !parallel);
            }

            // When flag is already true, the short-circuit skips CheckCameraMoved, so its stored
            // values are refreshed on the next pass, which can report one more change.
            return flag || CheckCameraMoved();
        }

        private bool CheckCameraMoved()
        {
            bool result = false;
            IOgreCamera camera = viewport.Camera;
            if (camera == null)
            {
                return false;
            }

            if (camera.Position != lastCameraPosition)
            {
                lastCameraPosition = camera.Position;
                result = true;
            }

            if (camera.Direction != lastCameraDirection)
            {
                lastCameraDirection = camera.Direction;
                result = true;
            }

            if (camera.NearClipDistance != lastNearClipDistance)
            {
                lastNearClipDistance = camera.NearClipDistance;
                result = true;
            }

            if (camera.FOVy != lastFovY)
            {
                lastFovY = camera.FOVy;
                result = true;
            }

            if (camera.AspectRatio != lastAspectRatio)
            {
                lastAspectRatio = camera.AspectRatio;
                result = true;
            }

            // Custom view or projection matrices are not compared, so they force a rebuild on
            // every pass.
            if (camera.IsCustomProjectionMatrixEnabled || camera.IsCustomViewMatrixEnabled)
            {
                result = true;
            }

            return result;
        }

        public enum GridRenderQueue
        {
            WorldGeometry = 0,
            Overlay = 1
        }

        private struct UnitScale
        {
            public double Factor;
            public string Suffix;
        }

        /// <summary>
        /// The first build begins a line-list section with the given material; later builds rewrite
        /// section 0 in place, so the object keeps a single section.
        /// </summary>
        private class ManualObjectSection : IDisposable
        {
            private readonly IOgreManualObject manualObject;

            public ManualObjectSection(IOgreManualObject target, string materialName)
            {
                manualObject = target;
                if (manualObject.NumSections > 0)
                {
                    manualObject.BeginUpdate(0);
                }
                else
                {
                    manualObject.Begin(materialName, OgreRenderOperation.LineList);
                }
            }

            public void Dispose()
            {
                manualObject.End();
            }
        }
    }
}
