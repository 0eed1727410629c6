/*
 * Hosts a 3D camera and viewport on a render window, and turns mouse, wheel, key and drag input
 * either into camera moves or into calls on the current scene view. SetScene is the entry point.
 * It tears down the old viewport and its helpers, creates the render window, camera and viewport
 * for the new scene, and attaches the grid, hint overlays, glow and SSAO helpers that later calls
 * use. Camera state is shared through the camera, viewport and viewType fields, and every position
 * write goes through SetCameraPosition. View changes are animated by ViewTransition, either in a
 * blocking loop or on a precise timer. The display options and view host interfaces forward to the
 * public properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml;
using App.Adapters2;
using App.Drawing;
using App.Elements2;
using App.ListViews;
using App.Model2;
using App.ModelHelper;
using AutoCompleteUi;
using Commands;
using OgreBindingInterfaces;
using MibeRix;
using EvlaRex;
using AldaLix;
using PropertyGrid;

namespace App.ChartHosting
{
    using CancelMode = App.Drawing.DrawingViewBase.CancelMode;
    using ISceneObject = App.ChartHosting.SceneDisplay.ISceneObject;
    using ScaleLabel = App.Adapters2.SceneView.ScaleLabel;
    using SelectionModifiers = App.Adapters2.SceneView.SelectionModifiers;

    /// <summary>
    /// One instance owns at most one render window. The camera and viewport exist only between a
    /// SetScene call with a scene and the next SetScene or Dispose, which is why most input
    /// handlers check HasRenderWindow before touching them.
    /// </summary>
    internal class CameraViewport : IConstructionHost, IDisplayOptions, IViewHost, IDisposable
    {
        /// <summary>
        /// Supplies the window handle, sizes, cursor position, timers and prompts; every redraw
        /// request made here goes to its Redraw or ForceRedraw.
        /// </summary>
        private readonly IRenderWindowHost host;
        /// <summary>
        /// The grid, the two hint overlays, the glow highlighter and the box selection are bound to
        /// the current viewport; SetScene disposes them and builds new ones for each scene.
        /// </summary>
        private ViewportGridRenderer grid;
        private SizeHintOverlay sizeHintOverlay;
        private DirectionHintOverlay directionHintOverlay;
        private CameraTickDriver tickDriver;
        private GlowHighlighter glowHighlighter;
        private SceneDisplay scene;
        private SceneView sceneView;
        private IOgreViewport viewport;
        /// <summary>
        /// Set once a scene frame event has asked for a redraw, so further frame events ask for no
        /// more until ClearPendingInvalidate resets it.
        /// </summary>
        private bool invalidatePending;
        /// <summary>
        /// Index 0 to 3 into CornerOffsets. It picks the diagonal the Ortho camera looks from,
        /// cycles with horizontal middle drags, and goes back to 0 whenever Ortho is applied.
        /// </summary>
        private int cornerIndex;
        /// <summary>
        /// Lowest y the perspective camera may have; ClampPerspectiveCamera and RaiseCamera push
        /// the camera back up to this height.
        /// </summary>
        private const double MinCameraHeight = 0.85;
        /// <summary>
        /// Smallest ortho window height. ClampOrthoCamera also sets the camera's y to this value,
        /// so height and zoom stay equal at the bound.
        /// </summary>
        private const double MinOrthoHeight = 0.25;
        private ViewType viewType;
        /// <summary>
        /// Length of the blocking animation loops in AnimateFrom and AnimateCameraTo.
        /// </summary>
        private const int TransitionMilliseconds = 500;
        /// <summary>
        /// State of the timer-driven transition started by StartTimedTransition; StopTransition
        /// clears all of it together.
        /// </summary>
        private ViewTransition timedTransition;
        private IPreciseTimer transitionTimer;
        private DateTime transitionStart;
        private TimeSpan transitionDuration;
        private Action transitionCompleted;
        /// <summary>
        /// Step rate of timed transitions: 1000 / 15 gives a timer interval of about 66.7 ms.
        /// </summary>
        private const int TransitionFramesPerSecond = 15;
        private IOgreRenderWindow renderWindow;
        private IOgreCamera camera;
        /// <summary>
        /// Set when a standard render throws, so the next RenderFrame takes the recovery path even
        /// if the engine does not report the device as lost.
        /// </summary>
        private bool deviceLost;
        /// <summary>
        /// Relative zoom step. Zooming in by 0.3 leaves 70% of the current zoom distance, and
        /// ZoomAtPoint turns the step into the matching inverse factor when zooming out.
        /// </summary>
        private const double ZoomStepFactor = 0.3;
        /// <summary>
        /// Finer zoom step, used for the wheel when Alt is held.
        /// </summary>
        private const double FineZoomStepFactor = 0.03;
        /// <summary>
        /// Upper bound in degrees for the pitch set by PitchCamera; the lower bound there is 5
        /// degrees.
        /// </summary>
        private const double MaxPitchDegrees = 80d;
        /// <summary>
        /// Height step for Shift+Alt wheel moves in perspective, against 0.5 without Alt.
        /// </summary>
        private const double FineHeightStep = 0.05;
        /// <summary>
        /// Last recorded mouse position. It is the reference for middle-drag thresholds and the
        /// place where selection prompts open.
        /// </summary>
        private System.Drawing.Point lastMousePoint;
        /// <summary>
        /// Ground point grabbed at mouse down; panning moves the camera so this point stays under
        /// the cursor.
        /// </summary>
        private Vector3 panAnchor;
        private bool isPanning;
        /// <summary>
        /// True while the scene consumed the mouse down. Mouse moves then skip all camera handling
        /// until the button is released.
        /// </summary>
        private bool mouseCapturedByScene;
        /// <summary>
        /// Cleared at each mouse down and set by every camera move during the drag, so
        /// IsCameraStationary can tell a click from a drag.
        /// </summary>
        private bool cameraMoved;
        private bool mouseButtonDown;
        /// <summary>
        /// Auto-scroll timer interval, in milliseconds.
        /// </summary>
        private const int AutoScrollInterval = 100;
        /// <summary>
        /// Near clip plane for both projections. OnAutoScrollTick also uses this value as the
        /// fraction of the cursor offset moved per tick.
        /// </summary>
        private const double NearClipDistance = 0.1;
        private ITimer autoScrollTimer;
        private bool useCustomMode;
        private bool showSelectionHighlight;
        private BoxSelectionOverlay boxSelection;
        /// <summary>
        /// Grid snapping radius in pixels; SnapToGridRequest converts it to world units at the
        /// point being snapped.
        /// </summary>
        private const double GridSnapPixels = 8d;
        /// <summary>
        /// These two flags hold the visibility of the size hint and direction hint overlays, and
        /// SetScene copies them onto newly created overlays.
        /// </summary>
        private bool ambientOcclusion;
        private bool outlinesEnabled;
        /// <summary>
        /// Compositor handle returned by the viewport, kept so it can be enabled, disabled and
        /// removed later.
        /// </summary>
        private object ssaoCompositor;
        private bool ssaoEnabled;
        /// <summary>
        /// Changed only through SetForRapidRepaint; RenderFrame reads it after each frame to keep
        /// or stop repeated repaints.
        /// </summary>
        private bool rapidRepaint;

        private IRenderWindowHost Host
        {
            get { return host; }
        }

        /// <summary>
        /// Chains to the full constructor with zooming and aspect keeping both switched on.
        /// </summary>
        public CameraViewport(IRenderWindowHost host) : this(host, true, true)
        {
        }

        private bool zoomOnResize = true;
        private bool keepAspectOnResize = true;
        /// <summary>
        /// -1 means no earlier size is known. UpdateAspect then skips the PreserveView re-centring,
        /// and HandleResize takes its single-step path.
        /// </summary>
        private int lastWidth = -1;
        private int lastHeight = -1;
        /// <summary>
        /// The four label flags, passed in this order to the label layer's Layout and BeginRender;
        /// UpdateLabelLayout and hover updates run only when at least one is set.
        /// </summary>
        private bool showOutlines = true;
        private bool enableShadowsAllowed = true;
        private bool showOverlays = true;
        private bool showCompass = true;
        private bool overlayVisibility = true;
        /// <summary>
        /// White with hasCustomBackground set, so every view type starts on a white background
        /// until BackgroundColour is set to Color.Empty.
        /// </summary>
        private ColourValue backgroundColour = ColourValue.White;
        private bool hasCustomBackground = true;

        /// <summary>
        /// Stores the host and the two flags only; no render window, camera or viewport exists
        /// until SetScene is called with a scene.
        /// </summary>
        public CameraViewport(IRenderWindowHost host, bool zoomOnResize, bool keepAspectOnResize)
        {
            this.host = host;
            this.zoomOnResize = zoomOnResize;
            this.keepAspectOnResize = keepAspectOnResize;
        }

        public string GetTitle()
        {
            return TileResources.No3DError;
        }

        public string GetSubtitle()
        {
            return TileResources.No3DContext;
        }

        /// <summary>
        /// After the first call the field is null, so a second call does nothing.
        /// </summary>
        private void DestroyRenderWindow()
        {
            if (renderWindow != null)
            {
                ((IDisposable)renderWindow).Dispose();
                renderWindow = null;
            }
        }

        public bool IsSetupCorrectly
        {
            // True only while a render window exists. SetScene creates the window when a scene
            // arrives and destroys it when the scene is set to null.
            get { return renderWindow != null; }
        }

        /// <summary>Whether the viewport has its render window, so its menus can act on it.</summary>
        public bool IsAvailable() => IsSetupCorrectly;

        public bool ak() => IsAvailable();

        /// <summary>
        /// Created on first use with the scene current at that moment; later SetScene calls keep
        /// the same driver. Most input handlers call Stop on it, so an automatic rotation started
        /// by ViewRotate ends as soon as the user acts.
        /// </summary>
        private CameraTickDriver TickDriver
        {
            get
            {
                if (tickDriver == null)
                {
                    tickDriver = new CameraTickDriver(this, SceneHost);
                }
                return tickDriver;
            }
        }

        [DefaultValue(true)]
        public bool ZoomOnResize
        {
            get { return zoomOnResize; }
            set { zoomOnResize = value; }
        }

        [DefaultValue(true)]
        public bool KeepAspectOnResize
        {
            get { return keepAspectOnResize; }
            set { keepAspectOnResize = value; }
        }

        [Browsable(false)]
        public SceneDisplay SceneHost
        {
            get { return scene; }
        }

        [Browsable(false)]
        public SceneView SceneContextProperty
        {
            get { return sceneView; }
        }

        [Browsable(false)]
        public SceneView Hun
        {
            get { return SceneContextProperty; }
        }

        [Browsable(false)]
        public SceneView Interaction
        {
            get { return SceneContextProperty; }
        }

        /// <summary>
        /// Host control size in pixels, used for rays, aspect and resize logic. ViewportWidth2 and
        /// ViewportHeight2 read the viewport's own actual size instead, and the label layer and box
        /// overlay use those.
        /// </summary>
        public int Width
        {
            get { return Host.ViewportWidth; }
        }

        public int Height
        {
            get { return Host.ViewportHeight; }
        }

        [Browsable(false)]
        public double ViewportWidth2
        {
            get { return viewport.ActualWidth; }
        }

        [Browsable(false)]
        public double ViewportHeight2
        {
            get { return viewport.ActualHeight; }
        }

        [Browsable(false)]
        public IOgreViewport ViewportObject
        {
            get { return viewport; }
        }

        /// <summary>
        /// Sets the colour on the viewport and on the scene, skipping whichever is absent.
        /// ViewTransition calls it on every step to blend between the old and new backgrounds.
        /// </summary>
        private void ApplyBackgroundColour(ColourValue colour)
        {
            if (viewport != null)
            {
                viewport.BackgroundColor = colour;
            }
            if (scene != null)
            {
                scene.SetBackgroundColour(colour);
            }
        }

        /// <summary>
        /// Every camera position write in this class goes through here; callers apply the ortho or
        /// perspective clamp afterwards where the view type needs it.
        /// </summary>
        private void SetCameraPosition(Vector3 position)
        {
            camera.Position = position;
        }

        /// <summary>
        /// Only asks the host to redraw; nothing is rendered here.
        /// </summary>
        public void Invalidate()
        {
            Host.Redraw();
        }

        public System.Drawing.Point PointToScreen(System.Drawing.Point point)
        {
            return Host.ClientToScreen(point);
        }

        /// <summary>
        /// Replaces the shown scene. The old scene is unhooked, and every helper bound to the old
        /// viewport is disposed before the viewport itself. The render window is then created on
        /// the first non-null scene or destroyed on a null one. With a render window, a new camera
        /// and viewport are built and the helpers are recreated. Passing null for both arguments,
        /// as Dispose does, leaves no camera, viewport or window behind.
        /// </summary>
        public void SetScene(SceneDisplay newScene, SceneView newView)
        {
            if (scene != null)
            {
                // Unsubscribes first, so frame events stop reaching OnSceneFrame, which uses
                // sizeHintOverlay, before the helpers are disposed.
                scene.RemoveFrameHandler(OnSceneFrame);
                if (viewport != null)
                {
                    scene.DetachViewport(viewport);
                }
                if (grid != null)
                {
                    grid.Dispose();
                    grid = null;
                }
                if (sizeHintOverlay != null)
                {
                    sizeHintOverlay.Dispose();
                    sizeHintOverlay = null;
                }
                if (directionHintOverlay != null)
                {
                    directionHintOverlay.Dispose();
                    directionHintOverlay = null;
                }
                if (glowHighlighter != null)
                {
                    glowHighlighter.Dispose();
                    glowHighlighter = null;
                }
                // The compositor is removed through the viewport, so this has to run while the
                // viewport still exists.
                if (ssaoCompositor != null && viewport != null)
                {
                    viewport.RemoveCompositor(ssaoCompositor);
                    ssaoCompositor = null;
                }
                // BoxSelection recreates the overlay lazily, so clearing it here gives the next
                // scene a fresh one.
                if (boxSelection != null)
                {
                    boxSelection.Dispose();
                    boxSelection = null;
                }
                // The camera reference is dropped before the viewports are removed. The viewport
                // is disposed last, after everything that used it is gone. A scene shown while the
                // renderer could not start has no render window.
                camera = null;
                renderWindow?.RemoveAllViewports();
                if (viewport != null)
                {
                    ((IDisposable)viewport).Dispose();
                    viewport = null;
                }
            }
            scene = newScene;
            sceneView = newView;
            // The window is created once, for the first scene. Later scene swaps reuse it, and
            // only a null scene destroys it.
            if (renderWindow == null)
            {
                Host.SetSize(1, 1);
                if (scene != null)
                {
                    // A window factory supplied by the host takes precedence; without one, the
                    // scene's engine creates the window on the host's handle.
                    renderWindow = Host?.CreateRenderWindowFunc?.Invoke() ?? scene.GetEngine().CreateRenderWindow(Host.Handle);
                }
            }
            else if (scene == null)
            {
                DestroyRenderWindow();
            }
            if (scene != null)
            {
                // Registered even without a render window; OnBatchDepthChanged ignores the event
                // while no glow highlighter exists.
                scene.AddDepthChangedHandler(OnBatchDepthChanged);
            }
            if (renderWindow != null)
            {
                camera = scene.GetSceneManager().CreateCamera(renderWindow.Name + "Camera");
                // The camera starts orthographic at the current corner, looking at the origin.
                // InitialOrthoHeight of 25 halved gives an ortho height of 12.5, and ApplyViewType
                // below measures its starting centre and zoom from this setup.
                camera.ProjectionType = OgreCameraProjection.Orthographic;
                camera.NearClipDistance = NearClipDistance;
                // A host height of zero gives an infinite or NaN float aspect rather than an
                // exception; HandleResize sets the aspect again once both sizes are non-zero.
                camera.AspectRatio = WindowAspectRatio;
                SetCameraPosition(CornerOffsets[cornerIndex]);
                camera.LookAt(new Vector3(0d, 0d, 0d));
                camera.FOVy = new Radian(new Degree(60d));
                camera.OrthoWindowHeight = InitialOrthoHeight / 2d;
                // The far clip starts at the shared MaxCameraDistance; the clamps only ever raise
                // it above that floor.
                camera.FarClipDistance = MaxCameraDistance;
                viewport = renderWindow.AddViewport(camera);
                viewport.MaterialScheme = scene.GetEngine().GetMaterialManager().DefaultSchemeName;
                viewport.ShadowsEnabled = false;
                viewport.BackgroundColor = PerspectiveBackground;
                if (scene != null)
                {
                    scene.SetBackgroundColour(PerspectiveBackground);
                }
                scene.AddFrameHandler(OnSceneFrame);
                scene.AttachViewport(viewport);
                scene.GetOverlayManager().AddChangedHandler(OnOverlayChanged);
                grid = new ViewportGridRenderer(scene, viewport, CurrentScaleLabel);
                grid.Show();
                sizeHintOverlay = new SizeHintOverlay(scene, viewport);
                sizeHintOverlay.Visible = ambientOcclusion;
                directionHintOverlay = new DirectionHintOverlay(scene, viewport);
                directionHintOverlay.Visible = outlinesEnabled;
                // The SSAO compositor is always added. UpdateSsaoCompositor, called from
                // ApplyViewType, enables it only when SsaoEnabled is set and the view is
                // Perspective.
                ssaoCompositor = viewport.AddCompositorForSSAO("ssao", 42, 44);
                glowHighlighter = new GlowHighlighter(viewport);
                // The glow highlighter starts enabled only if the scene already has a batch depth
                // above zero; OnBatchDepthChanged keeps it in step afterwards.
                if (scene.GetBatchDepth() > 0)
                {
                    glowHighlighter.Enable();
                }
                else
                {
                    glowHighlighter.Disable();
                }
                // Only drawing views report draw state; other scene views get no cursor updates
                // from here.
                if (sceneView is DrawingViewBase drawingView)
                {
                    drawingView.AddStateChangedHandler(OnDrawStateChanged);
                }
                // The new scene is switched to the top-down view without animation, which also
                // applies the top-down background and the SSAO state for that view.
                ApplyViewType(ViewType.TopDown, false);
                // The view's graphics are built in the scene the viewport now shows.
                sceneView?.GetProject().BindToExistingObjects();
            }
            Invalidate();
        }

        public void A(SceneDisplay newScene, SceneView newView) => SetScene(newScene, newView);

        public void Initialize(SceneDisplay newScene, SceneView newView) => SetScene(newScene, newView);

        /// <summary>
        /// Runs on each scene frame event. The size hint's bounds are marked dirty every time, but
        /// only the first event after ClearPendingInvalidate asks the host to redraw, so a burst of
        /// frames produces one redraw request.
        /// </summary>
        private void OnSceneFrame(SceneDisplay display)
        {
            if (sizeHintOverlay != null)
            {
                sizeHintOverlay.MarkBoundsDirty();
            }
            if (!invalidatePending)
            {
                Invalidate();
                invalidatePending = true;
            }
        }

        public void ClearPendingInvalidate()
        {
            invalidatePending = false;
        }

        /// <summary>
        /// The ground point the camera looks at; it is the pivot for view switches, perspective
        /// zoom distance and the perspective distance clamp.
        /// </summary>
        public Vector3 GetCameraTarget()
        {
            if (Host.IsVisible)
            {
                return Vector3.ZERO;
            }
            return CameraGeometry.GroundIntersection(camera.Position, camera.Direction);
        }

        /// <summary>
        /// Keeps the perspective camera above MinCameraHeight and within MaxDistance of its ground
        /// target, pulling it back along its view line to 95% of the limit (4.75e7). It then widens
        /// the far clip to reach the farthest visible ground point; the far clip never drops below
        /// MaxCameraDistance.
        /// </summary>
        private void ClampPerspectiveCamera()
        {
            if (camera.Position.y <= MinCameraHeight)
            {
                Vector3 position = camera.Position;
                position.y = MinCameraHeight;
                SetCameraPosition(position);
            }
            if (DistanceToTarget > MaxDistance)
            {
                SetCameraPosition(GetCameraTarget() + -camera.Direction.NormalisedCopy * MaxDistance * 0.95);
            }
            camera.FarClipDistance = Math.Max(MaxCameraDistance, FarVisibleDistance);
        }

        /// <summary>
        /// Bounds the ortho window height to the range 0.25 to 4.5e7, the upper bound being 90% of
        /// MaxDistance. At either bound the camera's y is set to the same value, so height equals
        /// zoom; inside the range y is left alone. The far clip becomes at least 10% beyond the
        /// window height, e.g. height 20000 gives 22000.
        /// </summary>
        private void ClampOrthoCamera()
        {
            double maxHeight;
            if (camera.OrthoWindowHeight <= MinOrthoHeight)
            {
                camera.OrthoWindowHeight = MinOrthoHeight;
                Vector3 position = camera.Position;
                SetCameraPosition(new Vector3(position.x, MinOrthoHeight, position.z));
            }
            maxHeight = MaxDistance * 0.9;
            if (camera.OrthoWindowHeight >= maxHeight)
            {
                camera.OrthoWindowHeight = maxHeight;
                Vector3 position = camera.Position;
                SetCameraPosition(new Vector3(position.x, maxHeight, position.z));
            }
            camera.FarClipDistance = Math.Max(MaxCameraDistance, camera.OrthoWindowHeight * 1.1);
        }

        private double DistanceToTarget
        {
            get { return (camera.Position - GetCameraTarget()).Length; }
        }

        private double MaxDistance
        {
            get { return 5e+07; }
        }

        /// <summary>
        /// Angle in radians between the reversed view direction and its horizontal projection,
        /// which is how far the camera looks below the horizon; a camera looking 45 degrees down
        /// gives π/4.
        /// </summary>
        private double PitchAngle
        {
            get
            {
                Vector3 back = -camera.Direction;
                Vector3 flat = back;
                flat.y = 0d;
                back = back.NormalisedCopy;
                flat = flat.NormalisedCopy;
                return Math.Acos(back.DotProduct(flat));
            }
        }

        /// <summary>
        /// Law of sines in the triangle formed by the camera, its ground target and the farthest
        /// visible ground point, which reduces to distance × sin(pitch) / sin(pitch − half FOV).
        /// With a 60 degree FOV, pitch 45 degrees and distance 10, this is 10 × 0.707 / 0.259 ≈
        /// 27.3. When pitch does not exceed half the FOV the result is not a usable distance, and
        /// the caller's Math.Max keeps MaxCameraDistance.
        /// </summary>
        private double FarVisibleDistance
        {
            get
            {
                double halfFov = camera.FOVy.ValueRadians / 2d;
                double distance = DistanceToTarget;
                double nearAngle = Math.PI - PitchAngle;
                double farAngle = Math.PI - (halfFov + nearAngle);
                return distance * Math.Sin(nearAngle) / Math.Sin(farAngle);
            }
        }

        /// <summary>
        /// Ortho views measure zoom as window height, perspective as distance to the ground target;
        /// ApplyViewType carries this single number across a view switch.
        /// </summary>
        private double CurrentZoomDistance()
        {
            if (camera.ProjectionType == OgreCameraProjection.Orthographic)
            {
                return camera.OrthoWindowHeight;
            }
            return (GetCameraTarget() - camera.Position).Length;
        }

        [Browsable(false)]
        [DefaultValue(ViewType.Ortho)]
        public ViewType ViewType
        {
            get { return viewType; }
            set { SetViewType(value, true); }
        }

        /// <summary>
        /// Stops any automatic rotation first, so the tick driver does not move the camera away
        /// from the new view.
        /// </summary>
        private void SetViewType(ViewType type, bool animate)
        {
            TickDriver.Stop();
            ApplyViewType(type, animate);
        }

        /// <summary>
        /// Switches projection and camera placement for a view type while keeping the ground centre
        /// and the zoom, then refreshes the background and SSAO state and optionally animates from
        /// the old state. Nothing happens without a camera.
        /// </summary>
        internal void ApplyViewType(ViewType type, bool animate)
        {
            if (camera != null)
            {
                if (viewType == ViewType.Ortho || keepAspectOnResize)
                {
                    // The centre and zoom are captured before the switch, so the new view is
                    // centred on the same ground point at the same zoom.
                    Vector3 center = GetCameraTarget();
                    double zoom = CurrentZoomDistance();
                    // The previous camera, type and background are kept as the start of the
                    // transition.
                    CameraSettings previous = CurrentCameraSetup;
                    ColourValue previousColour = viewport.BackgroundColor;
                    ViewType previousType = viewType;
                    viewType = type;
                    switch (viewType)
                    {
                        // Ortho always restarts from corner 0, looking at the centre along a
                        // diagonal from 10000 units away on each axis; only the ortho height
                        // carries the zoom.
                        case ViewType.Ortho:
                            camera.ProjectionType = OgreCameraProjection.Orthographic;
                            cornerIndex = 0;
                            SetCameraPosition(CornerOffsets[cornerIndex] + center);
                            camera.LookAt(center);
                            camera.OrthoWindowHeight = zoom;
                            ApplyBackgroundColour(PerspectiveBackground);
                            break;
                        case ViewType.TopDown:
                            camera.ProjectionType = OgreCameraProjection.Orthographic;
                            // Rotating -90 degrees about X points the camera straight down -Y. The
                            // camera is then lifted to a height equal to the zoom, and the ortho
                            // clamp keeps both within range.
                            camera.Orientation = new Quaternion(new Radian(new Degree(-90d)), Vector3.UNIT_X);
                            camera.OrthoWindowHeight = zoom;
                            SetCameraPosition(new Vector3(0d, zoom, 0d) + center);
                            ClampOrthoCamera();
                            ApplyBackgroundColour(TopDownBackground);
                            break;
                        case ViewType.Perspective:
                            camera.ProjectionType = OgreCameraProjection.Perspective;
                            // Places the camera on the (1,1,1) diagonal at the zoom distance from
                            // the centre; zoom 12.5 puts it about 7.2 units out along each axis.
                            SetCameraPosition(new Vector3(1d, 1d, 1d).NormalisedCopy * zoom + center);
                            camera.LookAt(center);
                            camera.NearClipDistance = NearClipDistance;
                            ClampPerspectiveCamera();
                            ApplyBackgroundColour(PerspectiveBackground);
                            break;
                    }
                    UpdateSsaoCompositor();
                    // Animates from the captured state to the state just set, or without animation
                    // only refreshes grid and labels.
                    AnimateFrom(animate, previous, previousType, previousColour);
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// When animating, blocks the calling thread for TransitionMilliseconds and repeatedly
        /// advances a ViewTransition by the elapsed fraction; each Advance renders a frame
        /// directly. Disposing the transition snaps to the exact end state, so the last frame
        /// matches even if the final loop pass stopped short of 1. Either way the grid is marked
        /// for redraw and the labels are laid out for the current mouse position.
        /// </summary>
        private void AnimateFrom(bool animate, CameraSettings from, ViewType fromType, ColourValue fromColour)
        {
            System.Drawing.Point mousePoint = Host.PointToClient(Host.ControlMousePosition);
            if (animate)
            {
                using (ViewTransition transition = new ViewTransition(this, scene, camera, viewport, from, fromType, fromColour, CurrentCameraSetup, viewType, mousePoint, ApplyTransitionStep))
                {
                    Stopwatch stopwatch = new Stopwatch();
                    stopwatch.Start();
                    while (stopwatch.ElapsedMilliseconds < TransitionMilliseconds)
                    {
                        double progress = Math.Min(1d, stopwatch.ElapsedMilliseconds / (double)TransitionMilliseconds);
                        transition.Advance(progress);
                    }
                }
            }
            grid.MarkNeedsRedraw();
            UpdateLabelLayout(mousePoint);
        }

        /// <summary>
        /// Non-blocking counterpart of AnimateFrom. Any running transition is stopped first, step 0
        /// is shown at once, and a precise timer at 15 steps per second advances the transition
        /// until the duration has passed.
        /// </summary>
        private void StartTimedTransition(CameraSettings from, ViewType fromType, ColourValue fromColour, TimeSpan duration, Action completed)
        {
            StopTransition();
            transitionStart = DateTime.Now;
            transitionDuration = duration;
            transitionCompleted = completed;
            System.Drawing.Point mousePoint = Host.PointToClient(Host.ControlMousePosition);
            timedTransition = new ViewTransition(this, scene, camera, viewport, from, fromType, fromColour, CurrentCameraSetup, viewType, mousePoint, ApplyTimedTransitionStep);
            timedTransition.Advance(0d);
            transitionTimer = Host.CreatePreciseTimer(1000d / TransitionFramesPerSecond);
            transitionTimer.Elapsed += OnTransitionTimerElapsed;
            transitionTimer.Start();
        }

        /// <summary>
        /// A tick whose sender is a System.Timers.Timer that is no longer enabled is ignored. Once
        /// the duration is reached, the callback is copied before StopTransition clears the field,
        /// the transition is disposed so the camera lands exactly on its end state, and the
        /// callback runs after that. Before then, progress is elapsed over duration, e.g. 300 ms of
        /// 1.2 s gives 0.25.
        /// </summary>
        private void OnTransitionTimerElapsed(object sender, EventArgs e)
        {
            System.Timers.Timer timer = sender as System.Timers.Timer;
            if (timer != null && !timer.Enabled)
            {
                return;
            }
            TimeSpan elapsed = DateTime.Now - transitionStart;
            if (elapsed >= transitionDuration)
            {
                Action completed = transitionCompleted;
                StopTransition();
                if (completed != null)
                {
                    completed();
                    return;
                }
            }
            else
            {
                double progress = elapsed.TotalMilliseconds / transitionDuration.TotalMilliseconds;
                timedTransition.Advance(progress);
            }
        }

        /// <summary>
        /// Can be called at any time. The handler is removed before the timer is disposed, and
        /// disposing the transition jumps to its end state rather than leaving the camera partway.
        /// </summary>
        private void StopTransition()
        {
            if (transitionTimer != null)
            {
                transitionTimer.Stop();
                transitionTimer.Elapsed -= OnTransitionTimerElapsed;
                transitionTimer.Dispose();
                transitionTimer = null;
            }
            if (timedTransition != null)
            {
                timedTransition.Dispose();
                timedTransition = null;
            }
            transitionCompleted = null;
        }

        /// <summary>
        /// Lays out labels for the current camera and updates hover at the given client point;
        /// skipped entirely when all four label flags are off.
        /// </summary>
        private void UpdateLabelLayout(System.Drawing.Point mousePoint)
        {
            if (showOutlines || enableShadowsAllowed || showOverlays || showCompass)
            {
                scene.GetLabelLayer().Layout(camera, ViewportWidth2, ViewportHeight2, true, true, showOutlines, enableShadowsAllowed, showOverlays, showCompass);
                scene.GetLabelLayer().UpdateHover(mousePoint.X, mousePoint.Y);
            }
        }

        [Browsable(false)]
        public IOgreCamera CameraObject
        {
            get { return camera; }
        }

        [Browsable(false)]
        private bool HasRenderWindow
        {
            get { return renderWindow != null; }
        }

        /// <summary>
        /// Renders one frame when a render window exists, using device-lost recovery when the
        /// engine reports a lost device or a previous render failed. Afterwards, in rapid mode
        /// another repaint is queued with the scheduler; otherwise the scheduler is told rapid mode
        /// is off.
        /// </summary>
        private void RenderFrame()
        {
            if (renderWindow != null && !Host.IsVisible)
            {
                if (scene.GetEngine().IsDeviceLost() || deviceLost)
                {
                    RecoverDeviceLost();
                }
                else
                {
                    RenderStandard();
                }
            }
            if (RapidRepaint)
            {
                scene.GetEngine().GetRepaintScheduler().ScheduleRepaint(scene, true);
                return;
            }
            scene.GetEngine().GetRepaintScheduler().SetRapidRepaint(scene, RapidRepaint);
        }

        /// <summary>
        /// Tries to refresh all render targets and, if the device is back, render one frame.
        /// deviceLost is cleared only when this does not throw; a failure is written to the engine
        /// log and retried on the next RenderFrame. When the device is back, the host is shrunk by
        /// one pixel and restored, telling the window after each change so it goes through a real
        /// resize, and a redraw is requested.
        /// </summary>
        private void RecoverDeviceLost()
        {
            try
            {
                scene.GetEngine().GetRoot().ActiveRenderSystem._updateAllRenderTargets(false);
                if (!scene.GetEngine().IsDeviceLost())
                {
                    scene.GetEngine().GetRoot().RenderOneFrame();
                }
                deviceLost = false;
            }
            catch (Exception ex)
            {
                scene.GetEngine().GetRoot().LogMessage(string.Format("Viewer: Exception in DeviceLost restore logic. Message: {0}\nStack trace:\n{1}", ex.Message, ex.StackTrace));
            }
            if (!scene.GetEngine().IsDeviceLost())
            {
                Host.SetSize(Host.ViewportWidth - 1, Host.ViewportHeight);
                renderWindow.WindowMovedOrResized();
                Host.SetSize(Host.ViewportWidth + 1, Host.ViewportHeight);
                renderWindow.WindowMovedOrResized();
                Invalidate();
            }
        }

        /// <summary>
        /// Prepares shapes and terrain for this viewport, then renders inside the label layer's
        /// render scope, which is disposed after the frame. Frame started and ended events bracket
        /// the update even when it throws; an exception marks the device as lost and requests a
        /// redraw so recovery runs next time.
        /// </summary>
        private void RenderStandard()
        {
            SceneHost.GetShapeRegistry().PrepareFrame();
            SceneHost.GetTerrainManager().PrepareViewport(viewport);
            using (scene.GetLabelLayer().BeginRender(showOutlines, enableShadowsAllowed, showOverlays, showCompass, overlayVisibility, camera, ViewportWidth2, ViewportHeight2))
            {
                scene.GetEngine().GetRoot()._fireFrameStarted();
                try
                {
                    scene.GetEngine().UpdateFrame();
                    renderWindow.Update();
                }
                catch (Exception ex)
                {
                    Trace.TraceError(string.Format("Viewer: Exception in standard render call, setting use ogre paint flag. Message: {0}\nStack trace:\n{1}", ex.Message, ex.StackTrace));
                    deviceLost = true;
                    Invalidate();
                }
                scene.GetEngine().GetRoot()._fireFrameEnded();
            }
        }

        /// <summary>
        /// Returns false without rendering when there is no render window; RenderFrame renders
        /// under the same condition.
        /// </summary>
        public bool TryRenderFrame()
        {
            if (renderWindow != null && !Host.IsVisible)
            {
                RenderFrame();
                return true;
            }
            return false;
        }

        [Browsable(false)]
        private float WindowAspectRatio
        {
            // Width over height of the host in pixels; a zero height gives infinity or NaN rather
            // than an exception.
            get { return (float)Host.ViewportWidth / (float)Host.ViewportHeight; }
        }

        /// <summary>
        /// When set, resizes keep the camera position and ortho height; in TopDown with a known
        /// previous size, the camera is also re-centred and its ortho height scaled.
        /// </summary>
        [Browsable(false)]
        public bool PreserveView { get; set; }

        /// <summary>
        /// Applies a new pixel size to the camera aspect. With PreserveView in TopDown, GroundPoint
        /// is given the new centre pixel but the old size, so it finds the ground point that was at
        /// that pixel before the resize, and the camera moves over it. The ortho height scales with
        /// the height ratio: 600 to 900 pixels turns height 20 into 30, keeping the world size of a
        /// pixel.
        /// </summary>
        private void UpdateAspect(int width, int height)
        {
            double aspect = (double)width / height;
            Vector3 position = Vector3.ZERO;
            // If reading the camera throws, for example while no camera exists, the aspect is left
            // unchanged and the size is not recorded.
            try
            {
                position = camera.Position;
            }
            catch
            {
                return;
            }
            double orthoHeight = camera.OrthoWindowHeight;
            if (PreserveView && ViewType == ViewType.TopDown && lastWidth != -1 && lastHeight != -1)
            {
                Vector3 center = GroundPoint(width / 2d, height / 2d, lastWidth, lastHeight);
                position = new Vector3(center.x, camera.Position.y, center.z);
                if (lastHeight != height)
                {
                    orthoHeight *= (double)height / lastHeight;
                }
            }
            camera.AspectRatio = aspect;
            if (PreserveView)
            {
                SetCameraPosition(position);
                camera.OrthoWindowHeight = orthoHeight;
            }
            lastWidth = width;
            lastHeight = height;
        }

        /// <summary>
        /// Makes the next UpdateAspect treat the size as unknown, which skips the TopDown
        /// re-centring for that call.
        /// </summary>
        public void ResetLastViewSize()
        {
            lastWidth = -1;
            lastHeight = -1;
        }

        // The library panel calls this after it changes its width.
        public void ai() => HandleResize();

        /// <summary>
        /// Tells the render window about the new size, then updates the camera. When both width and
        /// height changed since the last call, the width change is applied first with the old
        /// height and the height change second, so the PreserveView re-centring and height scaling
        /// see one dimension at a time. A zero width or height skips the camera work; exceptions
        /// from the window's resize notification are swallowed.
        /// </summary>
        public void HandleResize()
        {
            if (renderWindow != null && Host.ViewportWidth != 0 && Host.ViewportHeight != 0)
            {
                try
                {
                    renderWindow.WindowMovedOrResized();
                }
                catch (Exception)
                {
                }
                if (lastHeight == -1 || Host.ViewportHeight == lastHeight || Host.ViewportWidth == lastWidth)
                {
                    UpdateAspect(Host.ViewportWidth, Host.ViewportHeight);
                }
                else
                {
                    UpdateAspect(Host.ViewportWidth, lastHeight);
                    UpdateAspect(Host.ViewportWidth, Host.ViewportHeight);
                }
            }
            Invalidate();
        }

        /// <summary>
        /// Zooms about the view centre by one normal step. Because keepPointFixed is false, the
        /// pixel (0, 0) passed along is never used for correction.
        /// </summary>
        public void ZoomStep(bool zoomOut)
        {
            ZoomAtPoint(zoomOut, false, 0, 0, ZoomStepFactor);
        }

        /// <summary>
        /// A zoom-out factor is the inverse of the zoom-in step, so one step out undoes one step
        /// in. With step 0.3, zooming in scales the zoom distance by 0.7, and zooming out uses 1 /
        /// 0.7 − 1 ≈ 0.4286, scaling by about 1.4286; 10 goes to 7 and back to 10.
        /// </summary>
        public void ZoomAtPoint(bool zoomOut, bool keepPointFixed, int x, int y, double step = ZoomStepFactor)
        {
            TickDriver.Stop();
            if (zoomOnResize)
            {
                // The ground point under the cursor is read before zooming and again after; moving
                // the camera by their difference puts that point back under the cursor.
                Vector3 before = GroundPoint(x, y);
                double factor = step;
                if (zoomOut)
                {
                    factor = 1d / (1d - step) - 1d;
                }
                ZoomCamera(factor, !zoomOut);
                if (keepPointFixed)
                {
                    Vector3 shift = GroundPoint(x, y) - before;
                    SetCameraPosition(camera.Position - shift);
                }
                Invalidate();
            }
        }

        /// <summary>
        /// factor is a fraction of the current zoom distance, and invert turns it into a move
        /// toward the target. In perspective the camera slides along its view line and is clamped.
        /// Otherwise both ortho height and camera y become current plus change before the ortho
        /// clamp runs, e.g. height 10 with factor 0.3 and invert gives 7.
        /// </summary>
        public void ZoomCamera(double factor, bool invert = false)
        {
            double current = CurrentZoomDistance();
            double change = current * factor;
            if (invert)
            {
                change = -change;
            }
            if (ViewType == ViewType.Perspective)
            {
                SetCameraPosition(camera.Position + camera.Direction.NormalisedCopy * -change);
                ClampPerspectiveCamera();
            }
            else
            {
                camera.OrthoWindowHeight = current + change;
                Vector3 position = camera.Position;
                SetCameraPosition(new Vector3(position.x, current + change, position.z));
                ClampOrthoCamera();
            }
            Invalidate();
        }

        /// <summary>
        /// Perspective only. The current pitch is taken as the angle from the horizontal projection
        /// of the reversed view direction to that direction; it is moved by degrees (subtracted
        /// when down is set) and clamped to 5 to 80 degrees. Starting from 78, adding 5 gives 80,
        /// so only 2 degrees are applied. When the view centre hits the ground, the camera orbits
        /// that point at constant distance; otherwise the direction turns in place.
        /// </summary>
        private void PitchCamera(bool down, double degrees = 5d)
        {
            if (ViewType == ViewType.Perspective)
            {
                // ViewCenterOnGround is Vector3.ZERO when the centre ray misses the ground, and
                // that value selects the in-place branch below.
                Vector3 center = ViewCenterOnGround;
                if (center != Vector3.ZERO)
                {
                    Vector3 offset = camera.Position - center;
                    double distance = offset.Length;
                    Vector3 back = -camera.Direction;
                    Vector3 backNormal = back.NormalisedCopy;
                    Vector3 flat = backNormal;
                    flat.y = 0d;
                    flat = flat.NormalisedCopy;
                    Quaternion rotation = flat.GetRotationTo(backNormal);
                    Degree angle;
                    Vector3 axis;
                    rotation.ToAngleAxis(out angle, out axis);
                    Degree target = angle + new Degree(down ? -degrees : degrees);
                    target = new Degree(Math.Max(5d, Math.Min(MaxPitchDegrees, target.ValueDegrees)));
                    Degree delta = target - angle;
                    Quaternion turn = default(Quaternion);
                    // The turn axis is horizontal and perpendicular to the view, so the rotation
                    // changes elevation and leaves heading alone.
                    Vector3 turnAxis = backNormal.CrossProduct(Vector3.UNIT_Y);
                    turn.FromAngleAxis(new Radian(delta), turnAxis);
                    offset = turn * back;
                    Vector3 newBack = offset.NormalisedCopy;
                    Vector3 newPosition = center + distance * newBack;
                    SetCameraPosition(newPosition);
                    camera.Direction = -newBack;
                    Invalidate();
                    return;
                }
                // Without a ground centre, the same clamp is applied to the forward direction's
                // angle, and the rotation axis comes from the measured quaternion itself.
                Vector3 flatDirection = camera.Direction;
                flatDirection.y = 0d;
                Vector3 flatNormal = flatDirection.NormalisedCopy;
                Quaternion pitch = flatNormal.GetRotationTo(camera.Direction);
                Degree currentAngle;
                Vector3 pitchAxis;
                pitch.ToAngleAxis(out currentAngle, out pitchAxis);
                Degree wanted = currentAngle + new Degree(down ? -degrees : degrees);
                wanted = new Degree(Math.Max(5d, Math.Min(MaxPitchDegrees, wanted.ValueDegrees)));
                Degree change = wanted - currentAngle;
                Quaternion adjust = default(Quaternion);
                adjust.FromAngleAxis(new Radian(change), pitchAxis);
                Vector3 newDirection = (adjust * camera.Direction).NormalisedCopy;
                camera.Direction = newDirection;
                Invalidate();
            }
        }

        /// <summary>
        /// Perspective only: moves the camera step units up or down, never below MinCameraHeight; a
        /// y of 1.0 lowered by 0.5 stops at 0.85.
        /// </summary>
        private void RaiseCamera(bool down, double step = 0.5)
        {
            if (ViewType == ViewType.Perspective)
            {
                Vector3 position = camera.Position;
                position.y += down ? -step : step;
                position.y = Math.Max(position.y, MinCameraHeight);
                SetCameraPosition(position);
                Invalidate();
            }
        }

        /// <summary>
        /// Moves the camera 0.5 units along the ground. The horizontal part of the view direction
        /// gives the heading, except in TopDown, where the camera looks straight down and that part
        /// would be zero, so -Z is used instead.
        /// </summary>
        private void MoveForward(bool forward)
        {
            Vector3 position = camera.Position;
            Vector3 direction = camera.Direction.NormalisedCopy;
            direction.y = 0d;
            if (ViewType == ViewType.TopDown)
            {
                direction = Vector3.NEGATIVE_UNIT_Z;
            }
            position += direction.NormalisedCopy * (forward ? 0.5 : -0.5);
            SetCameraPosition(position);
            Invalidate();
        }

        /// <summary>
        /// In perspective the side vector is the vertical axis crossed with the view direction; in
        /// the other views it is -X. Left adds 0.5 units of that vector and right subtracts them.
        /// </summary>
        private void Strafe(bool left)
        {
            Vector3 position = camera.Position;
            Vector3 side;
            if (ViewType == ViewType.Perspective)
            {
                Vector3 direction = camera.Direction;
                side = Vector3.UNIT_Y.CrossProduct(direction.NormalisedCopy);
            }
            else
            {
                side = Vector3.NEGATIVE_UNIT_X;
            }
            position += side * (left ? 0.5 : -0.5);
            SetCameraPosition(position);
            Invalidate();
        }

        /// <summary>
        /// Perspective turns the view 5 degrees about the vertical axis and marks the grid for
        /// redraw, TopDown strafes instead, and Ortho only requests a redraw.
        /// </summary>
        private void Yaw(bool left)
        {
            if (ViewType == ViewType.Perspective)
            {
                Vector3 direction = camera.Direction;
                Quaternion rotation = default(Quaternion);
                rotation.FromAngleAxis(new Radian(new Degree(left ? 5d : -5d)), Vector3.UNIT_Y);
                camera.Direction = rotation * direction;
                if (grid != null)
                {
                    grid.MarkNeedsRedraw();
                }
            }
            else if (ViewType == ViewType.TopDown)
            {
                Strafe(left);
            }
            Invalidate();
        }

        /// <summary>
        /// With Control the wheel pitches (0.5 degrees with Alt, otherwise 5). With Shift it raises
        /// or lowers (0.05 or 0.5). Otherwise it zooms at the cursor, keeping that ground point
        /// fixed (step 0.03 with Alt, otherwise 0.3). A negative delta means pitch down, lower or
        /// zoom out. Nothing happens when enabled is false or no render window exists.
        /// </summary>
        public void HandleMouseWheel(int x, int y, int delta, bool enabled, ColumnFlags modifiers)
        {
            TickDriver.Stop();
            if (enabled && HasRenderWindow)
            {
                if ((modifiers & ColumnFlags.Control) != 0)
                {
                    PitchCamera(delta < 0, (modifiers & ColumnFlags.Alt) != 0 ? 0.5 : 5d);
                    return;
                }
                if ((modifiers & ColumnFlags.Shift) != 0)
                {
                    RaiseCamera(delta < 0, (modifiers & ColumnFlags.Alt) != 0 ? FineHeightStep : 0.5);
                    return;
                }
                ZoomAtPoint(delta < 0, true, x, y, (modifiers & ColumnFlags.Alt) != 0 ? FineZoomStepFactor : ZoomStepFactor);
            }
        }

        /// <summary>
        /// Pixel coordinates are divided by the given size to get the 0 to 1 viewport coordinates
        /// the camera expects; with no camera, a default ray is returned.
        /// </summary>
        private Ray GetRay(double x, double y, int width, int height)
        {
            if (camera != null)
            {
                return camera.GetCameraToViewportRay(x / width, y / height);
            }
            return default(Ray);
        }

        private Ray GetRay(double x, double y)
        {
            return GetRay(x, y, Host.ViewportWidth, Host.ViewportHeight);
        }

        /// <summary>
        /// Intersects the ray with the y = 0 ground plane. A miss, such as a ray parallel to or
        /// pointing away from the ground, yields Vector3.ZERO.
        /// </summary>
        private Vector3 GroundPoint(double x, double y, int width, int height)
        {
            Ray ray = GetRay(x, y, width, height);
            Pair<bool, double> hit = ray.Intersects(new Plane(Vector3.UNIT_Y, 0d));
            if (hit.first)
            {
                return ray.GetPoint(hit.second);
            }
            return Vector3.ZERO;
        }

        private Vector3 GroundPoint(int x, int y)
        {
            return GroundPoint((double)x, (double)y, Host.ViewportWidth, Host.ViewportHeight);
        }

        /// <summary>
        /// Additive and Toggle apply only while a button is held (left and middle respectively);
        /// Control and Shift add Exclusive and Extended at any time. A left press with Shift gives
        /// Additive and Extended, while the same keys at mouse up give only Extended, because
        /// mouseButtonDown is already cleared by then.
        /// </summary>
        private SelectionModifiers GetSelectionModifiers(MouseButtonState button, ColumnFlags modifiers)
        {
            SelectionModifiers result = SelectionModifiers.None;
            if (mouseButtonDown)
            {
                if (button == MouseButtonState.Left)
                {
                    result |= SelectionModifiers.Additive;
                }
                else if (button == MouseButtonState.Middle)
                {
                    result |= SelectionModifiers.Toggle;
                }
            }
            if ((modifiers & ColumnFlags.Control) != 0)
            {
                result |= SelectionModifiers.Exclusive;
            }
            if ((modifiers & ColumnFlags.Shift) != 0)
            {
                result |= SelectionModifiers.Extended;
            }
            return result;
        }

        /// <summary>
        /// Stops any running transition and rotation, then offers the click to the scene first. If
        /// the scene consumes it, the mouse counts as captured for the drag. Otherwise the scene
        /// view handles the click with the selection modifiers; left or right then starts a pan
        /// anchored at the ground point under the cursor, and middle just records the point for
        /// drag thresholds.
        /// </summary>
        public void HandleMouseDown(int x, int y, MouseButtonState button, ColumnFlags modifiers)
        {
            StopTransition();
            // Has to be set before GetSelectionModifiers runs below, because the Additive and
            // Toggle modifiers depend on it.
            mouseButtonDown = button != MouseButtonState.None;
            cameraMoved = false;
            TickDriver.Stop();
            if (HasRenderWindow)
            {
                Host.ShowWindow();
                lastMousePoint = new System.Drawing.Point(x, y);
                Ray ray = GetRay((double)x, (double)y);
                if (!scene.DispatchMouseDown(ray, viewport))
                {
                    sceneView.HandleDrawingClick(ray, GetSelectionModifiers(button, modifiers), this);
                    if (button == MouseButtonState.Left || button == MouseButtonState.Right)
                    {
                        panAnchor = GroundPoint(x, y);
                        isPanning = true;
                        return;
                    }
                    if (button == MouseButtonState.Middle)
                    {
                        lastMousePoint = new System.Drawing.Point(x, y);
                        return;
                    }
                }
                else
                {
                    mouseCapturedByScene = true;
                }
            }
        }

        private void MarkCameraMoved()
        {
            cameraMoved = true;
        }

        /// <summary>
        /// False once a pan, middle-drag step or rotation has moved the camera since the last mouse
        /// down.
        /// </summary>
        public bool IsCameraStationary()
        {
            return !cameraMoved;
        }

        public string B(System.Drawing.Point point) => GetInfoAtPoint(point);

        /// <summary>
        /// A label under the pixel with non-blank tooltip text wins. Otherwise the scene view is
        /// asked about the ray through that pixel, and null is returned when there is no scene
        /// view.
        /// </summary>
        public string GetInfoAtPoint(System.Drawing.Point point)
        {
            Ray ray;
            if (scene != null && scene.GetLabelLayer() != null)
            {
                HighlightNode node = scene.GetLabelLayer().FindBitmapTarget(point.X, point.Y) as HighlightNode;
                if (node != null && !string.IsNullOrWhiteSpace(node.GetToolTipText()))
                {
                    return node.GetToolTipText();
                }
            }
            ray = GetRay((double)point.X, (double)point.Y);
            if (sceneView != null)
            {
                return sceneView.GetInfoFor(ray, this);
            }
            return null;
        }

        /// <summary>
        /// Vertical middle-drag distance in pixels needed for one zoom, pitch or raise step: 20 in
        /// perspective, 10 otherwise.
        /// </summary>
        [Browsable(false)]
        private int DragThreshold
        {
            get
            {
                if (ViewType == ViewType.Perspective)
                {
                    return 20;
                }
                return 10;
            }
        }

        /// <summary>
        /// Ground point under the host's centre pixel, using integer halves; an 801 by 600 host
        /// uses pixel (400, 300).
        /// </summary>
        private Vector3 ViewCenterOnGround
        {
            get { return GroundPoint(Host.ViewportWidth / 2, Host.ViewportHeight / 2); }
        }

        /// <summary>
        /// Created lazily from the platform's timer factory and wired to OnAutoScrollTick. When no
        /// scene, engine, platform or factory is present, it returns null, and creation is tried
        /// again on the next call.
        /// </summary>
        private ITimer GetAutoScrollTimer()
        {
            if (autoScrollTimer == null)
            {
                autoScrollTimer = SceneHost?.GetEngine()?.GetPlatform()?.CreateTimerFunc?.Invoke();
                if (autoScrollTimer == null)
                {
                    return null;
                }
                autoScrollTimer.Interval = AutoScrollInterval;
                autoScrollTimer.Tick += OnAutoScrollTick;
            }
            return autoScrollTimer;
        }

        /// <summary>
        /// Auto-scroll runs only while the point is outside the host's client rectangle and the
        /// scene view asks for it; otherwise the timer is disabled. With an 800 pixel wide host, x
        /// = 800 is already outside, because Rectangle.Contains excludes the right and bottom
        /// edges.
        /// </summary>
        private void UpdateAutoScroll(System.Drawing.Point point)
        {
            bool scroll = false;
            System.Drawing.Rectangle bounds = new System.Drawing.Rectangle(0, 0, Host.ViewportWidth, Host.ViewportHeight);
            if (!bounds.Contains(point) && sceneView != null && sceneView.ShouldAutoScroll)
            {
                scroll = true;
            }
            ITimer timer = GetAutoScrollTimer();
            if (timer != null)
            {
                timer.Enabled = scroll;
            }
        }

        /// <summary>
        /// Handles hover, panning and middle-drag camera control. Hover and auto-scroll are updated
        /// on every move. A drag the scene captured at mouse down stops here. Otherwise the scene
        /// view sees the move, and the camera reacts unless IsLocked is set.
        /// </summary>
        public void HandleMouseMove(int x, int y, MouseButtonState button, ColumnFlags modifiers)
        {
            if (button != MouseButtonState.None)
            {
                TickDriver.Stop();
            }
            if (HasRenderWindow)
            {
                UpdateAutoScroll(new System.Drawing.Point(x, y));
                Ray ray = GetRay((double)x, (double)y);
                // The scene always gets the hover first; after a scene capture, nothing below it
                // runs.
                scene.DispatchMouseOver(ray, viewport);
                if (mouseCapturedByScene)
                {
                    return;
                }
                if (button == MouseButtonState.None)
                {
                    if (showOutlines || enableShadowsAllowed || showOverlays || showCompass)
                    {
                        if (scene.GetLabelLayer().UpdateHover(x, y))
                        {
                            Invalidate();
                        }
                    }
                }
                // The scene view sees every move, and its result decides whether a left drag may
                // pan.
                bool handled = sceneView.MouseMove(ray, GetSelectionModifiers(button, modifiers), this);
                // A locked viewport keeps its camera: drags reach the scene view but never pan,
                // orbit or zoom.
                if (IsLocked)
                {
                    return;
                }
                // A right drag always pans; a left drag pans only when the scene view did not
                // handle the move.
                if (button == MouseButtonState.Right || !handled && button == MouseButtonState.Left)
                {
                    if (isPanning)
                    {
                        // With the anchor at (5,0,5) and the cursor now over (7,0,4), the shift is
                        // (2,0,-1). Moving the camera by (-2,0,1) brings the anchor back under the
                        // cursor, and the anchor is then read again for the next move.
                        Vector3 shift = GroundPoint(x, y) - panAnchor;
                        SetCameraPosition(camera.Position - shift);
                        panAnchor = GroundPoint(x, y);
                        Invalidate();
                        MarkCameraMoved();
                    }
                }
                if (button == MouseButtonState.Middle)
                {
                    System.Drawing.Point point = new System.Drawing.Point(x, y);
                    System.Drawing.Size moved = new System.Drawing.Size(point.X - lastMousePoint.X, point.Y - lastMousePoint.Y);
                    // Dragging up past the threshold calls the step with down unset (pitch angle
                    // increased, camera raised, or zoom in), and dragging down does the opposite.
                    // Only Y is reset afterwards, so horizontal movement keeps building up toward
                    // a rotation.
                    if (moved.Height < -DragThreshold)
                    {
                        if ((modifiers & ColumnFlags.Control) != 0)
                        {
                            PitchCamera(false, 5d);
                        }
                        else if ((modifiers & ColumnFlags.Shift) != 0)
                        {
                            RaiseCamera(false, 0.5);
                        }
                        else
                        {
                            ZoomStep(false);
                        }
                        lastMousePoint.Y = point.Y;
                        MarkCameraMoved();
                    }
                    else if (moved.Height > DragThreshold)
                    {
                        if ((modifiers & ColumnFlags.Control) != 0)
                        {
                            PitchCamera(true, 5d);
                        }
                        else if ((modifiers & ColumnFlags.Shift) != 0)
                        {
                            RaiseCamera(true, 0.5);
                        }
                        else
                        {
                            ZoomStep(true);
                        }
                        lastMousePoint.Y = point.Y;
                        MarkCameraMoved();
                    }
                    if (viewType == ViewType.Ortho)
                    {
                        // In Ortho, a horizontal middle drag of at least 30 pixels moves the
                        // camera to the neighbouring corner around the ground point it looks at.
                        // Leftward advances the index (3 wraps to 0), rightward steps back (0
                        // wraps to 3). lastMousePoint is then reset fully, so the next turn needs
                        // another 30 pixels.
                        int rotateThreshold = 30;
                        if (Math.Abs(moved.Width) >= rotateThreshold)
                        {
                            Ray view = new Ray(camera.Position, camera.Direction);
                            Pair<bool, double> hit = view.Intersects(new Plane(Vector3.UNIT_Y, 0d));
                            Vector3 target = view.GetPoint(hit.second);
                            if (moved.Width < -rotateThreshold)
                            {
                                cornerIndex = (cornerIndex + 1) % 4;
                            }
                            else if (moved.Width > rotateThreshold)
                            {
                                cornerIndex--;
                                if (cornerIndex < 0)
                                {
                                    cornerIndex = 3;
                                }
                            }
                            SetCameraPosition(CornerOffsets[cornerIndex] + target);
                            camera.LookAt(target);
                            Invalidate();
                            MarkCameraMoved();
                            lastMousePoint = point;
                            return;
                        }
                    }
                    else if (viewType == ViewType.Perspective)
                    {
                        // Each pixel of horizontal movement is one degree about the vertical axis
                        // through the ground target; 12 pixels to the right give -12 degrees. X is
                        // updated on every move, so rotation follows the increment.
                        double radians = new Degree((double)(-moved.Width)).ValueRadians;
                        RotateAroundTarget(new Radian(radians));
                        lastMousePoint.X = point.X;
                    }
                }
            }
        }

        /// <summary>
        /// Orbits the perspective camera about the vertical axis through the ground point it looks
        /// at, keeping its distance and height, and turns it back toward that point. A zero angle,
        /// another view type, or a view that does not hit the ground leaves the camera unchanged.
        /// </summary>
        public void RotateAroundTarget(Radian angle)
        {
            if (viewType == ViewType.Perspective && angle != new Radian(0d))
            {
                Ray view = new Ray(camera.Position, camera.Direction);
                Pair<bool, double> hit = view.Intersects(new Plane(Vector3.UNIT_Y, 0d));
                if (!hit.first)
                {
                    return;
                }
                Vector3 target = view.GetPoint(hit.second);
                Vector3 position = new Quaternion(angle, Vector3.UNIT_Y).ToRotationMatrix() * (camera.Position - target);
                position += target;
                SetCameraPosition(position);
                camera.LookAt(target);
                Invalidate();
                MarkCameraMoved();
            }
        }

        /// <summary>
        /// Clears the button flag first, so the scene view's MouseUp gets no Additive or Toggle
        /// modifier. The scene gets the release first; only if it does not take it is
        /// lastMousePoint updated and the scene view told. Panning always ends, and scene capture
        /// ends whenever a render window exists.
        /// </summary>
        public void HandleMouseUp(int x, int y, MouseButtonState button, ColumnFlags modifiers)
        {
            mouseButtonDown = false;
            TickDriver.Stop();
            if (HasRenderWindow)
            {
                Ray ray = GetRay((double)x, (double)y);
                if (!scene.ReleaseMouse(ray))
                {
                    lastMousePoint = new System.Drawing.Point(x, y);
                    sceneView.MouseUp(ray, GetSelectionModifiers(button, modifiers), this);
                }
                mouseCapturedByScene = false;
            }
            isPanning = false;
        }

        public void CancelDrawing()
        {
            // Only drawing views have an operation to cancel; any other scene view is left alone.
            if (sceneView != null && sceneView is DrawingViewBase drawingView)
            {
                drawingView.CancelCurrentDrawingOperation(CancelMode.Forced);
            }
        }

        /// <summary>
        /// Both screen-coordinate entry points convert to client coordinates first, because the
        /// bounds test in UpdateAutoScroll works in client pixels.
        /// </summary>
        public void UpdateAutoScrollFromScreen(int x, int y)
        {
            UpdateAutoScroll(Host.PointToClient(new System.Drawing.Point(x, y)));
        }

        public void UpdateAutoScrollFromDrag(int x, int y)
        {
            UpdateAutoScroll(Host.PointToClient(new System.Drawing.Point(x, y)));
        }

        [DefaultValue(false)]
        public bool UseCustomMode
        {
            get { return useCustomMode; }
            set { useCustomMode = value; }
        }

        /// <summary>
        /// True for keys whose value lies between Left and Down, alone or combined with Shift; the
        /// test compares ranges of ColumnFlags values, so it depends on that run of values staying
        /// contiguous.
        /// </summary>
        public bool IsModifierKey(ColumnFlags key)
        {
            if ((key >= ColumnFlags.Left && key <= ColumnFlags.Down) || (key >= (ColumnFlags.Shift | ColumnFlags.Left) && key <= (ColumnFlags.Shift | ColumnFlags.Down)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keys pass through three stages: the repaint scheduler, then the scene view, and, only if
        /// both decline, arrow-key camera movement. Up and Down move along the ground, and Left and
        /// Right yaw, or strafe when Shift is held. The Caps Lock state is folded into the
        /// modifiers before the scene view sees them.
        /// </summary>
        public void HandleKey(ColumnFlags key, ColumnFlags modifiers)
        {
            TickDriver.Stop();
            if (HasRenderWindow)
            {
                if (Host.IsKeyLocked(ColumnFlags.CapsLock))
                {
                    modifiers |= ColumnFlags.CapsLock;
                }
                if (scene.GetEngine().GetRepaintScheduler().HandleKey(key))
                {
                    return;
                }
                if (sceneView.HandleKey(key, modifiers, this))
                {
                    return;
                }
                switch (key)
                {
                    case ColumnFlags.Up:
                        MoveForward(true);
                        return;
                    case ColumnFlags.Down:
                        MoveForward(false);
                        return;
                    case ColumnFlags.Left:
                        if ((modifiers & ColumnFlags.Shift) != 0)
                        {
                            Strafe(true);
                            return;
                        }
                        Yaw(true);
                        return;
                    case ColumnFlags.Right:
                        if ((modifiers & ColumnFlags.Shift) != 0)
                        {
                            Strafe(false);
                            return;
                        }
                        Yaw(false);
                        return;
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Returns On when the scene view accepts the drag and null otherwise. The dragged data is
        /// requested as a string, and screen coordinates are converted to client pixels before the
        /// ray is cast.
        /// </summary>
        public ToggleState? HandleDragEnter(int x, int y, Func<Type, object> getData)
        {
            TickDriver.Stop();
            if (HasRenderWindow)
            {
                System.Drawing.Point client = Host.PointToClient(new System.Drawing.Point(x, y));
                string data = (string)getData(typeof(string));
                if (sceneView.DragEnter(GetRay((double)client.X, (double)client.Y), data, this))
                {
                    return ToggleState.On;
                }
            }
            return null;
        }

        /// <summary>
        /// A rejected drag over gives Off, unlike DragEnter; null is returned only when there is no
        /// render window.
        /// </summary>
        public ToggleState? HandleDragOver(int x, int y)
        {
            TickDriver.Stop();
            if (HasRenderWindow)
            {
                System.Drawing.Point client = Host.PointToClient(new System.Drawing.Point(x, y));
                if (sceneView.DragOver(GetRay((double)client.X, (double)client.Y), this))
                {
                    return ToggleState.On;
                }
                return ToggleState.Off;
            }
            return null;
        }

        public void HandleDragLeave()
        {
            TickDriver.Stop();
            if (HasRenderWindow)
            {
                sceneView.DragLeave();
            }
        }

        /// <summary>
        /// Converts the drop point to client pixels, hands the ray to the scene view, and ends with
        /// a forced host redraw.
        /// </summary>
        public void HandleDrop(int x, int y)
        {
            TickDriver.Stop();
            if (HasRenderWindow)
            {
                System.Drawing.Point client = Host.PointToClient(new System.Drawing.Point(x, y));
                sceneView.DragDrop(GetRay((double)client.X, (double)client.Y), this);
                Host.ForceRedraw();
            }
        }

        /// <summary>
        /// The private wrappers store the flag and request a redraw; the public properties further
        /// down go through them.
        /// </summary>
        private bool OutlinesShown
        {
            get { return showOutlines; }
            set
            {
                showOutlines = value;
                Invalidate();
            }
        }

        private bool SelectionHighlightShown
        {
            get { return showSelectionHighlight; }
            set
            {
                showSelectionHighlight = value;
                Invalidate();
            }
        }

        private bool ShadowsAllowed
        {
            get { return enableShadowsAllowed; }
            set
            {
                enableShadowsAllowed = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The list opens at lastMousePoint, the last position recorded by the mouse handlers.
        /// </summary>
        public void PromptForSelection(Action<object> onSelected, Action onCancelled, IList<ListItem> items)
        {
            TickDriver.Stop();
            Host.PromptForSelection(lastMousePoint, onSelected, onCancelled, items);
        }

        /// <summary>
        /// Created on first access and kept until SetScene disposes it with the other viewport
        /// helpers.
        /// </summary>
        public IBoxSelection BoxSelection
        {
            get
            {
                if (boxSelection == null)
                {
                    boxSelection = new BoxSelectionOverlay(this);
                }
                return boxSelection;
            }
        }

        /// <summary>
        /// Measures how far a world point lies from a line, in screen pixels. The point is
        /// projected to viewport coordinates, a camera ray is cast through it, and the closest
        /// point on the line to that ray is found. Its world distance divided by the world size of
        /// one pixel there gives pixels; 0.3 units at 0.05 units per pixel is 6 pixels. That value
        /// and the closest point are returned.
        /// </summary>
        public TimedOffset SnapToLineRequest(Vector3 point, Vector3 lineStart, Vector3 lineEnd)
        {
            Vector2 screen = CameraGeometry.WorldToViewport(camera, point);
            CameraGeometry.ClosestPointResult closest = CameraGeometry.ClosestPointsOnRay(camera.GetCameraToViewportRay(screen.x, screen.y), lineStart, lineEnd);
            double pixelSize = CameraGeometry.PixelsToWorldDistance(1d, closest.Point, viewport);
            return new TimedOffset(closest.Distance / pixelSize, closest.Point);
        }

        /// <summary>
        /// Snaps x and z to the grid, keeping y, but only while the grid is shown. The grid spacing
        /// is halved level times, which brings it into the range from one to two snap sizes when it
        /// starts larger. With spacing 10 and a snap size of 1, log2(10) ≈ 3.32 gives level 3 and
        /// spacing 1.25, so x = 3.4 becomes 2.72 cells, rounded to 3, which gives 3.75.
        /// </summary>
        public Vector3 SnapToGridRequest(Vector3 point)
        {
            if (!grid.IsShown())
            {
                return point;
            }
            double spacing = grid.gridSpacing;
            double snapSize = CameraGeometry.PixelsToWorldDistance(GridSnapPixels, point, viewport);
            double level, divisor;
            Vector3 scaled, snapped;
            // A non-positive snap size falls back to the viewport centre's ground distance times
            // 8; if that is also unavailable or non-positive, the point is returned unchanged.
            if (snapSize <= 0d)
            {
                double? centerDistance = CameraGeometry.CenterGroundDistance(viewport);
                if (centerDistance.HasValue)
                {
                    snapSize = centerDistance.Value * GridSnapPixels;
                }
            }
            if (snapSize <= 0d)
            {
                return point;
            }
            level = Math.Max(0d, Math.Floor(Math.Log(spacing / snapSize, 2d)));
            divisor = Math.Pow(2d, level);
            spacing /= divisor;
            scaled = point / spacing;
            snapped = new Vector3(Math.Round(scaled.x) * spacing, point.y, Math.Round(scaled.z) * spacing);
            // When the snapped vector fails IsRational, for example after dividing by a zero
            // spacing, the input point is returned.
            if (!snapped.IsRational)
            {
                return point;
            }
            return snapped;
        }

        /// <summary>
        /// World size of one pixel at the ground point in the viewport centre; when the centre ray
        /// misses the ground, 0.001 is returned.
        /// </summary>
        public double SinglePixelSizeRequest()
        {
            Ray ray = camera.GetCameraToViewportRay(0.5, 0.5);
            Pair<bool, double> hit = ray.Intersects(new Plane(Vector3.UNIT_Y, 0d));
            if (hit.first)
            {
                Vector3 point = ray.GetPoint(hit.second);
                return CameraGeometry.PixelsToWorldDistance(1d, point, viewport);
            }
            return 0.001;
        }

        /// <summary>
        /// Returns the visible ground rectangle as two corners at y = 0: the first from Left and
        /// Top, the second from Right and Bottom, with Top and Bottom placed on the z axis.
        /// </summary>
        public Tuple<Vector3, Vector3> ViewExtentRequest()
        {
            CameraGeometry.ViewBounds bounds = CameraGeometry.ComputeViewBounds(camera);
            return Tuple.Create(new Vector3(bounds.Left, 0d, bounds.Top), new Vector3(bounds.Right, 0d, bounds.Bottom));
        }

        public IConstructionLines CreateConstructionLines()
        {
            return new ConstructionLineRenderer(this);
        }

        /// <summary>
        /// TopDown maps to Top, and any other value also reads as Top.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(DisplayOrientation.Top)]
        public DisplayOrientation DisplayOrientation
        {
            get
            {
                switch (ViewType)
                {
                    case ViewType.Perspective:
                        return DisplayOrientation.Perspective;
                    case ViewType.Ortho:
                        return DisplayOrientation.Ortho;
                    case ViewType.TopDown:
                        return DisplayOrientation.Top;
                    default:
                        return DisplayOrientation.Top;
                }
            }
            set { SetOrientation(value, true); }
        }

        /// <summary>
        /// Switches the view type through SetViewType, which also stops the tick driver; unknown
        /// orientations are ignored.
        /// </summary>
        private void SetOrientation(DisplayOrientation orientation, bool animate)
        {
            switch (orientation)
            {
                case DisplayOrientation.Ortho:
                    SetViewType(ViewType.Ortho, animate);
                    return;
                case DisplayOrientation.Perspective:
                    SetViewType(ViewType.Perspective, animate);
                    return;
                case DisplayOrientation.Top:
                    SetViewType(ViewType.TopDown, animate);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Serialises the view as a small XML document with a declaration, a CameraState root and
        /// child elements Type, Position, Direction and Zoom, with vectors written as, for example,
        /// "1, 2, 3". The setter reads the elements back in the same fixed order, so a document
        /// with elements reordered or missing throws.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string CameraState2
        {
            get
            {
                if (Host.IsVisible)
                {
                    return null;
                }
                StringWriter stringWriter = new StringWriter();
                XmlTextWriter writer = new XmlTextWriter(stringWriter);
                writer.WriteStartDocument(true);
                writer.WriteStartElement("CameraState");
                writer.WriteElementString("Type", ViewType.ToString());
                writer.WriteElementString("Position", FormatVector(camera.Position));
                writer.WriteElementString("Direction", FormatVector(camera.Direction));
                writer.WriteElementString("Zoom", camera.OrthoWindowHeight.ToString(CultureInfo.InvariantCulture.NumberFormat));
                writer.WriteEndElement();
                writer.WriteEndDocument();
                return stringWriter.ToString();
            }
            set
            {
                if (Host.IsVisible)
                {
                    return;
                }
                // DTD processing is prohibited and no resolver is set, so the string cannot pull
                // in DTDs or external resources.
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                XmlReader reader = XmlReader.Create(new StringReader(value), settings);
                reader.ReadStartElement("CameraState");
                ViewType type = ViewType.TopDown;
                Enum.TryParse<ViewType>(reader.ReadElementString("Type"), out type);
                // The type is applied first without animation, since it repositions the camera;
                // the stored position, direction and zoom then override that placement.
                ApplyViewType(type, false);
                SetCameraPosition(ParseVector(reader.ReadElementString("Position")));
                camera.Direction = ParseVector(reader.ReadElementString("Direction"));
                camera.OrthoWindowHeight = float.Parse(reader.ReadElementString("Zoom"), CultureInfo.InvariantCulture.NumberFormat);
                // In top-down, the camera height is set back to the ortho height, the same
                // relation ApplyViewType and ClampOrthoCamera keep.
                if (ViewType == ViewType.TopDown)
                {
                    Vector3 position = camera.Position;
                    SetCameraPosition(new Vector3(position.x, camera.OrthoWindowHeight, position.z));
                }
            }
        }

        /// <summary>
        /// A vector (1.5, 2, -3) becomes "1.5, 2, -3". The invariant culture keeps the decimal
        /// point a dot, so the comma can safely act as the separator.
        /// </summary>
        private string FormatVector(Vector3 vector)
        {
            IFormatProvider format = CultureInfo.InvariantCulture.NumberFormat;
            return string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0}, {1}, {2}", vector.x.ToString(format), vector.y.ToString(format), vector.z.ToString(format));
        }

        /// <summary>
        /// Splits on commas and parses the first three parts; double.Parse's default style accepts
        /// the space after each comma. Fewer than three parts throws.
        /// </summary>
        private Vector3 ParseVector(string text)
        {
            string[] parts = text.Split(new[] { ',' }, StringSplitOptions.None);
            IFormatProvider format = CultureInfo.InvariantCulture.NumberFormat;
            return new Vector3(double.Parse(parts[0], format), double.Parse(parts[1], format), double.Parse(parts[2], format));
        }

        /// <summary>
        /// True only when every bit of mask is set in the viewport's visibility mask; a mask of 12
        /// needs both the 4 and the 8 bit, and a mask of 0 is always true.
        /// </summary>
        public bool IsVisible(uint mask)
        {
            return (viewport.VisibilityMask & mask) == mask;
        }

        [Browsable(false)]
        [DefaultValue(false)]
        public bool ShowGrid
        {
            // Reads and writes the grid's axis setting; without a grid the getter is false and the
            // setter does nothing.
            get { return grid != null && grid.IsActive(); }
            set
            {
                if (grid != null)
                {
                    grid.SetUseBlueAxes(value);
                    Invalidate();
                }
            }
        }

        [Browsable(false)]
        [DefaultValue(false)]
        public bool SnapToGrid
        {
            // Shows or hides the grid, which also decides whether SnapToGridRequest snaps at all.
            get { return grid != null && grid.IsShown(); }
            set
            {
                if (grid != null)
                {
                    grid.SetShown(value);
                    Invalidate();
                }
            }
        }

        [Browsable(false)]
        [DefaultValue(true)]
        public bool ShowOutlines
        {
            get { return OutlinesShown; }
            set { OutlinesShown = value; }
        }

        [Browsable(false)]
        [DefaultValue(false)]
        public bool ShowSelectionHighlight
        {
            get { return SelectionHighlightShown; }
            set { SelectionHighlightShown = value; }
        }

        [Browsable(false)]
        [DefaultValue(true)]
        public bool EnableShadowsAllowed
        {
            get { return ShadowsAllowed; }
            set { ShadowsAllowed = value; }
        }

        /// <summary>
        /// Whether mouse drags leave the camera where it is.
        /// </summary>
        [Browsable(false)]
        [DefaultValue(false)]
        public bool IsLocked { get; set; }

        /// <summary>
        /// Switches one of the viewport's optional features on or off.
        /// </summary>
        public void SetFeatureEnabled(ViewportFeature feature, bool enabled)
        {
            // Each feature goes through its public property, so the change is stored and a redraw
            // requested; values outside the four cases do nothing.
            switch (feature)
            {
                case ViewportFeature.Outlines:
                    ShowOutlines = enabled;
                    break;
                case ViewportFeature.Shadows:
                    EnableShadowsAllowed = enabled;
                    break;
                case ViewportFeature.Overlays:
                    ShowOverlays = enabled;
                    break;
                case ViewportFeature.Compass:
                    ShowCompass = enabled;
                    break;
            }
        }

        [Browsable(false)]
        [DefaultValue(true)]
        public bool ShowOverlays
        {
            get { return showOverlays; }
            set
            {
                showOverlays = value;
                Invalidate();
            }
        }

        [Browsable(false)]
        [DefaultValue(true)]
        public bool ShowCompass
        {
            get { return showCompass; }
            set
            {
                showCompass = value;
                Invalidate();
            }
        }

        [Browsable(false)]
        [DefaultValue(false)]
        public bool AmbientOcclusion
        {
            // Drives the size hint overlay's visibility now and again when SetScene recreates the
            // overlay.
            get { return ambientOcclusion; }
            set
            {
                ambientOcclusion = value;
                if (sizeHintOverlay != null)
                {
                    sizeHintOverlay.Visible = ambientOcclusion;
                }
                Invalidate();
            }
        }

        [Browsable(false)]
        [DefaultValue(false)]
        public bool OutlinesEnabledProperty
        {
            // Drives the direction hint overlay's visibility now and again when SetScene recreates
            // the overlay.
            get { return outlinesEnabled; }
            set
            {
                outlinesEnabled = value;
                if (directionHintOverlay != null)
                {
                    directionHintOverlay.Visible = outlinesEnabled;
                }
                Invalidate();
            }
        }

        [Browsable(false)]
        [DefaultValue(true)]
        public bool OverlayVisibility
        {
            // Toggles bit 512 of the viewport's visibility mask when a viewport exists; the stored
            // flag is also passed to the label layer's BeginRender every frame.
            get { return overlayVisibility; }
            set
            {
                overlayVisibility = value;
                if (viewport != null)
                {
                    if (overlayVisibility)
                    {
                        viewport.VisibilityMask = viewport.VisibilityMask | 512u;
                    }
                    else
                    {
                        viewport.VisibilityMask = viewport.VisibilityMask & ~512u;
                    }
                }
                Invalidate();
            }
        }

        [Browsable(false)]
        [DefaultValue(false)]
        public bool ShowLayerOne
        {
            // Each layer property owns one bit of the viewport visibility mask: 4, 8, 16, 32 and
            // 64 for layers one to five. Without a viewport the getter reads false and the setter
            // does nothing.
            get { return viewport != null && (viewport.VisibilityMask & 4u) != 0u; }
            set
            {
                if (viewport != null)
                {
                    if (value)
                    {
                        viewport.VisibilityMask = viewport.VisibilityMask | 4u;
                    }
                    else
                    {
                        viewport.VisibilityMask = viewport.VisibilityMask & ~4u;
                    }
                    Invalidate();
                }
            }
        }

        [Browsable(false)]
        [DefaultValue(true)]
        public bool ShowLayerTwo
        {
            get { return viewport != null && (viewport.VisibilityMask & 8u) != 0u; }
            set
            {
                if (viewport != null)
                {
                    if (value)
                    {
                        viewport.VisibilityMask = viewport.VisibilityMask | 8u;
                    }
                    else
                    {
                        viewport.VisibilityMask = viewport.VisibilityMask & ~8u;
                    }
                    Invalidate();
                }
            }
        }

        [Browsable(false)]
        [DefaultValue(true)]
        public bool ShowLayerThree
        {
            get { return viewport != null && (viewport.VisibilityMask & 16u) != 0u; }
            set
            {
                if (viewport != null)
                {
                    if (value)
                    {
                        viewport.VisibilityMask = viewport.VisibilityMask | 16u;
                    }
                    else
                    {
                        viewport.VisibilityMask = viewport.VisibilityMask & ~16u;
                    }
                    Invalidate();
                }
            }
        }

        [Browsable(false)]
        [DefaultValue(true)]
        public bool ShowLayerFour
        {
            get { return viewport != null && (viewport.VisibilityMask & 32u) != 0u; }
            set
            {
                if (viewport != null)
                {
                    if (value)
                    {
                        viewport.VisibilityMask = viewport.VisibilityMask | 32u;
                    }
                    else
                    {
                        viewport.VisibilityMask = viewport.VisibilityMask & ~32u;
                    }
                    Invalidate();
                }
            }
        }

        [Browsable(false)]
        [DefaultValue(true)]
        public bool ShowLayerFive
        {
            get { return viewport != null && (viewport.VisibilityMask & 64u) != 0u; }
            set
            {
                if (viewport != null)
                {
                    if (value)
                    {
                        viewport.VisibilityMask = viewport.VisibilityMask | 64u;
                    }
                    else
                    {
                        viewport.VisibilityMask = viewport.VisibilityMask & ~64u;
                    }
                    Invalidate();
                }
            }
        }

        [Browsable(false)]
        [DefaultValue(false)]
        public bool ShadowsEnabled
        {
            // Shadows and SSAO exclude each other: turning shadows on switches SSAO off, and
            // SsaoEnabled does the reverse. The terrain updates its shadows for the viewport after
            // every change. Without a viewport nothing is stored and the getter reads false.
            get { return viewport != null && viewport.ShadowsEnabled; }
            set
            {
                if (viewport != null)
                {
                    viewport.ShadowsEnabled = value;
                    if (viewport.ShadowsEnabled && SsaoEnabled)
                    {
                        SsaoEnabled = false;
                    }
                    if (scene != null)
                    {
                        scene.GetTerrainManager().UpdateShadows(viewport);
                    }
                    Invalidate();
                }
            }
        }

        [Browsable(false)]
        [DefaultValue(false)]
        public bool SsaoEnabled
        {
            // Stored only when a viewport exists. Enabling clears shadows first, and the
            // compositor is then updated, which switches it on only in perspective. The recursion
            // with ShadowsEnabled stops after one round, because each side only clears the other.
            get { return ssaoEnabled; }
            set
            {
                if (viewport == null)
                {
                    return;
                }
                if (value != ssaoEnabled)
                {
                    ssaoEnabled = value;
                    if (ssaoEnabled && ShadowsEnabled)
                    {
                        ShadowsEnabled = false;
                    }
                    UpdateSsaoCompositor();
                }
                Invalidate();
            }
        }

        /// <summary>
        /// The compositor runs only in Perspective with SSAO requested; every other combination
        /// disables it, and nothing happens before the compositor exists.
        /// </summary>
        private void UpdateSsaoCompositor()
        {
            if (ssaoCompositor != null && viewport != null)
            {
                if (ssaoEnabled && ViewType == ViewType.Perspective)
                {
                    viewport.SetCompositorEnabled(ssaoCompositor, true);
                    return;
                }
                viewport.SetCompositorEnabled(ssaoCompositor, false);
            }
        }

        /// <summary>
        /// Without a custom colour, perspective and ortho use black and top-down uses white; with
        /// one, every view uses it.
        /// </summary>
        private ColourValue PerspectiveBackground
        {
            get
            {
                if (hasCustomBackground)
                {
                    return backgroundColour;
                }
                return ColourValue.Black;
            }
        }

        private ColourValue TopDownBackground
        {
            get
            {
                if (hasCustomBackground)
                {
                    return backgroundColour;
                }
                return ColourValue.White;
            }
        }

        /// <summary>
        /// Color.Empty means no custom colour: the stored colour is reset and the view defaults
        /// apply. Any other colour is stored as ARGB and read back through the same packed value.
        /// The setter repaints the background at once in TopDown and Perspective.
        /// </summary>
        [Browsable(false)]
        public System.Drawing.Color BackgroundColour
        {
            get
            {
                if (!hasCustomBackground)
                {
                    return System.Drawing.Color.Empty;
                }
                return System.Drawing.Color.FromArgb((int)backgroundColour.GetAsARGB());
            }
            set
            {
                if (value == System.Drawing.Color.Empty)
                {
                    hasCustomBackground = false;
                    backgroundColour = ColourValue.ZERO;
                }
                else
                {
                    hasCustomBackground = true;
                    backgroundColour.SetAsARGB((uint)value.ToArgb());
                }
                ViewType current = viewType;
                if (current != ViewType.TopDown)
                {
                    if (current == ViewType.Perspective)
                    {
                        ApplyBackgroundColour(PerspectiveBackground);
                    }
                }
                else
                {
                    ApplyBackgroundColour(TopDownBackground);
                }
                Invalidate();
            }
        }

        /// <summary>
        /// Read-only here; SetForRapidRepaint is the only writer.
        /// </summary>
        public bool RapidRepaint
        {
            get { return rapidRepaint; }
        }

        // The display options and view host members, in the order of IDisplayOptions, reach the
        // properties above.
        DisplayOrientation IDisplayOptions.Orientation { get { return DisplayOrientation; } set { DisplayOrientation = value; } }
        /// <summary>
        /// Axis and Grid map to two different grid switches: Axis to ShowGrid, and Grid to
        /// SnapToGrid, which also gates snapping.
        /// </summary>
        bool IDisplayOptions.Axis { get { return ShowGrid; } set { ShowGrid = value; } }
        bool IDisplayOptions.Grid { get { return SnapToGrid; } set { SnapToGrid = value; } }
        /// <summary>
        /// The four label options map to the four flags the label layer receives, in the order
        /// Labels, NodeLabels, DynamicLabels, Breakpoints.
        /// </summary>
        bool IDisplayOptions.Labels { get { return ShowOutlines; } set { ShowOutlines = value; } }
        bool IDisplayOptions.LinkLabels { get { return ShowSelectionHighlight; } set { ShowSelectionHighlight = value; } }
        bool IDisplayOptions.NodeLabels { get { return EnableShadowsAllowed; } set { EnableShadowsAllowed = value; } }
        bool IDisplayOptions.DynamicLabels { get { return ShowOverlays; } set { ShowOverlays = value; } }
        bool IDisplayOptions.Breakpoints { get { return ShowCompass; } set { ShowCompass = value; } }
        bool IDisplayOptions.SizeHint { get { return AmbientOcclusion; } set { AmbientOcclusion = value; } }
        bool IDisplayOptions.DirectionHint { get { return OutlinesEnabledProperty; } set { OutlinesEnabledProperty = value; } }
        bool IDisplayOptions.PolylineArrows { get { return OverlayVisibility; } set { OverlayVisibility = value; } }
        bool IDisplayOptions.Nodes { get { return ShowLayerOne; } set { ShowLayerOne = value; } }
        bool IDisplayOptions.Queues { get { return ShowLayerTwo; } set { ShowLayerTwo = value; } }
        bool IDisplayOptions.Links { get { return ShowLayerThree; } set { ShowLayerThree = value; } }
        bool IDisplayOptions.StatusObjects { get { return ShowLayerFour; } set { ShowLayerFour = value; } }
        bool IDisplayOptions.Buttons { get { return ShowLayerFive; } set { ShowLayerFive = value; } }
        bool IDisplayOptions.Shadows { get { return ShadowsEnabled; } set { ShadowsEnabled = value; } }
        bool IDisplayOptions.SSAO { get { return SsaoEnabled; } set { SsaoEnabled = value; } }
        System.Drawing.Color IDisplayOptions.BackgroundColor { get { return BackgroundColour; } set { BackgroundColour = value; } }
        string IDisplayOptions.CameraState { get { return CameraState2; } set { CameraState2 = value; } }
        /// <summary>
        /// The view host members are read-only views of the same properties.
        /// </summary>
        IOgreCamera IViewHost.Camera { get { return CameraObject; } }
        ViewType IViewHost.Type { get { return ViewType; } }
        bool IViewHost.Labels { get { return ShowOutlines; } }
        bool IViewHost.NodeLabels { get { return EnableShadowsAllowed; } }
        bool IViewHost.Nodes { get { return ShowLayerOne; } }
        double IViewHost.ViewportWidth { get { return ViewportWidth2; } }
        double IViewHost.ViewportHeight { get { return ViewportHeight2; } }
        IOgreViewport IViewHost.Viewport { get { return ViewportObject; } }

        /// <summary>
        /// Rapid mode stops the host's own repaint timer, and leaving it restarts that timer unless
        /// the host has focus. The scheduler is told only when the value actually changed, the host
        /// is active and a scene exists; RenderFrame also updates it after each frame.
        /// </summary>
        public void SetForRapidRepaint(bool enable)
        {
            bool changed = rapidRepaint != enable;
            rapidRepaint = enable;
            if (rapidRepaint)
            {
                Host.StopAutoRepaint();
            }
            else if (!Host.Focused)
            {
                Host.StartAutoRepaint();
            }
            if (Host.IsActive & changed && scene != null)
            {
                scene.GetEngine().GetRepaintScheduler().SetRapidRepaint(scene, enable);
            }
        }

        /// <summary>
        /// Fits the whole scene. Transitions and rotation are stopped, the size hint is refreshed,
        /// and the bounds of everything under the root node that passes the flags are computed;
        /// nothing moves if they are not finite. The move is then animated from the previous state.
        /// </summary>
        public void ViewAll()
        {
            StopTransition();
            TickDriver.Stop();
            if (sizeHintOverlay != null)
            {
                sizeHintOverlay.Refresh();
            }
            List<uint> includeFlags = CameraGeometry.IncludeFlags();
            // The shared include flags plus the extra flag 128 decide which nodes count toward the
            // bounds.
            includeFlags.Add(128u);
            AxisAlignedBox bounds = CameraGeometry.ComputeSceneBounds(scene.GetSceneManager().RootSceneNode, includeFlags, CameraGeometry.ExcludeFlags());
            if (bounds.IsFinite)
            {
                CameraSettings previous = CurrentCameraSetup;
                double distance = CameraGeometry.RequiredCameraDistance(bounds, camera);
                // Perspective keeps its direction and backs off from the box centre by the
                // distance CameraGeometry computes for the box.
                if (ViewType == ViewType.Perspective)
                {
                    SetCameraPosition(bounds.Center + -camera.Direction.NormalisedCopy * distance);
                    ClampPerspectiveCamera();
                }
                else
                {
                    // Ortho and top-down frame the larger of the x and z extents; a 40 by 25
                    // footprint gives ortho height 40 and a camera 40 units back along its view
                    // line from the centre.
                    double size = Math.Max(bounds.Maximum.x - bounds.Minimum.x, bounds.Maximum.z - bounds.Minimum.z);
                    SetCameraPosition(bounds.Center + -camera.Direction.NormalisedCopy * size);
                    camera.OrthoWindowHeight = size;
                    ClampOrthoCamera();
                }
                // Top-down keeps its straight-down orientation; other views turn to face the box
                // centre.
                if (ViewType != ViewType.TopDown)
                {
                    camera.LookAt(bounds.Center);
                }
                AnimateFrom(true, previous, viewType, scene.GetBackgroundColour());
                Invalidate();
            }
        }

        /// <summary>
        /// Switches to perspective without animation if needed, then starts the tick driver; the
        /// next input handler that calls TickDriver.Stop ends the rotation.
        /// </summary>
        public void ViewRotate()
        {
            StopTransition();
            if (ViewType != ViewType.Perspective)
            {
                ApplyViewType(ViewType.Perspective, false);
            }
            TickDriver.Start();
        }

        /// <summary>
        /// Snapshot of orientation, position, direction and ortho height. With no camera it is the
        /// default value, whose Zoom of 0 ApplyCameraSettings treats as keeping the current height.
        /// </summary>
        public CameraSettings CurrentCameraSetup
        {
            get
            {
                if (camera != null)
                {
                    return new CameraSettings { Orientation = DisplayOrientation, Location = camera.Position, Direction = camera.Direction, Zoom = camera.OrthoWindowHeight };
                }
                return default(CameraSettings);
            }
        }

        /// <summary>
        /// The name is not used here. The settings are applied at once, and with animate the
        /// blocking transition runs from the state before the change.
        /// </summary>
        public void SetView(string name, CameraSettings settings, bool animate)
        {
            StopTransition();
            if (camera != null)
            {
                CameraSettings previous = CurrentCameraSetup;
                ViewType previousType = ViewType;
                ColourValue previousColour = viewport.BackgroundColor;
                ApplyCameraSettings(settings);
                if (animate)
                {
                    AnimateFrom(true, previous, previousType, previousColour);
                }
            }
        }

        /// <summary>
        /// Same as the other SetView, but the transition runs on the precise timer for the given
        /// duration, and completed is invoked when it ends. Without animate, completed is never
        /// called.
        /// </summary>
        public void SetView(string name, CameraSettings settings, bool animate, TimeSpan duration, Action completed)
        {
            StopTransition();
            if (camera != null)
            {
                CameraSettings previous = CurrentCameraSetup;
                ViewType previousType = ViewType;
                ColourValue previousColour = viewport.BackgroundColor;
                ApplyCameraSettings(settings);
                if (animate)
                {
                    StartTimedTransition(previous, previousType, previousColour, duration, completed);
                }
            }
        }

        /// <summary>
        /// Only Top and Perspective are handled; the ViewType setter used here animates the change.
        /// </summary>
        public void SetDefaultView(DisplayOrientation orientation)
        {
            StopTransition();
            switch (orientation)
            {
                case DisplayOrientation.Top:
                    ViewType = ViewType.TopDown;
                    return;
                case DisplayOrientation.Perspective:
                    ViewType = ViewType.Perspective;
                    return;
            }
        }

        /// <summary>
        /// Applies stored settings in an order that matters. SetOrientation comes first because
        /// switching view type repositions the camera, and the stored location then overrides that.
        /// Direction is applied only for perspective, since Top and Ortho keep the orientation
        /// their view type gives. A Zoom of 0 leaves the ortho height unchanged. For Top, the
        /// camera height is then set equal to the ortho height and clamped.
        /// </summary>
        private void ApplyCameraSettings(CameraSettings settings)
        {
            if (camera != null)
            {
                SetOrientation(settings.Orientation, false);
                SetCameraPosition(settings.Location);
                if (settings.Orientation == DisplayOrientation.Perspective)
                {
                    camera.Direction = settings.Direction;
                }
                if (settings.Zoom != 0d)
                {
                    camera.OrthoWindowHeight = settings.Zoom;
                }
                if (settings.Orientation == DisplayOrientation.Top)
                {
                    SetCameraPosition(new Vector3(settings.Location.x, camera.OrthoWindowHeight, settings.Location.z));
                    ClampOrthoCamera();
                }
            }
        }

        /// <summary>
        /// Temporarily applies the requested settings to the live camera and renders an image whose
        /// longer side is 128 pixels while the shorter side keeps the host's aspect. It then
        /// restores the previous settings and halves the image. An 800 by 600 host renders 128 by
        /// 96 and returns 64 by 48.
        /// </summary>
        public System.Drawing.Image ThumbnailFor(CameraSettings settings)
        {
            CameraSettings previous = CurrentCameraSetup;
            ApplyCameraSettings(settings);
            int width = 128;
            int height = 128;
            if (Host.ViewportWidth > Host.ViewportHeight)
            {
                width = 128;
                height = (int)((double)Host.ViewportHeight / (double)Host.ViewportWidth * 128d);
            }
            else
            {
                height = 128;
                width = (int)((double)Host.ViewportWidth / (double)Host.ViewportHeight * 128d);
            }
            // The image creator receives a camera factory that copies the live camera, a viewport
            // setup that copies background and overlay settings and returns a grid renderer as
            // state, and a cleanup that disposes that grid renderer.
            System.Drawing.Image image = SceneHost.GetSceneManager().ImageCreator.CreateImage(width, height, CreateThumbnailCamera, true, sceneManager => null, SetupThumbnailViewport, state => (state as ViewportGridRenderer).Dispose());
            ApplyCameraSettings(previous);
            if (image != null)
            {
                image = image.GetThumbnailImage(width / 2, height / 2, null, IntPtr.Zero);
            }
            return image;
        }

        /// <summary>
        /// Pans the camera, keeping its direction, so that its view line passes through the
        /// object's bounding box centre. The view ray is intersected with a horizontal plane built
        /// from the centre's height, and the camera is shifted by the gap between that hit and the
        /// centre. If the centre lies above the camera, the camera is first pulled back along its
        /// view by twice the height difference. Only a non-zero shift is animated.
        /// </summary>
        public void MoveCameraTo(IDrawingElement element)
        {
            StopTransition();
            if (scene != null)
            {
                ISceneObject sceneObject = element as ISceneObject;
                if (sceneObject != null)
                {
                    CameraSettings target = CurrentCameraSetup;
                    Ray view = new Ray(target.Location, target.Direction);
                    AxisAlignedBox bounds = scene.GetBoundingBox(sceneObject, ViewportObject);
                    if (bounds.IsFinite)
                    {
                        double rise = bounds.Center.y - target.Location.y;
                        if (rise > 0d)
                        {
                            target.Location = target.Location - target.Direction * rise * 2d;
                        }
                        Vector3 center = bounds.Center;
                        Pair<bool, double> hit = view.Intersects(new Plane(Vector3.UNIT_Y, bounds.Center.y));
                        Vector3 viewPoint = view.GetPoint(hit.second);
                        Vector3 shift = center - viewPoint;
                        target.Location += shift;
                        if (!shift.IsZeroLength)
                        {
                            AnimateCameraTo(target);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Blocking 500 ms loop that moves only the location, linearly from start to target,
        /// applying the settings and rendering a frame on each pass; the exact target is applied at
        /// the end. Direction and zoom keep their start values throughout.
        /// </summary>
        private void AnimateCameraTo(CameraSettings target)
        {
            CameraSettings start = CurrentCameraSetup;
            CameraSettings end = target;
            Vector3 travel = end.Location - start.Location;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            while (stopwatch.ElapsedMilliseconds < TransitionMilliseconds)
            {
                double progress = Math.Min(1d, stopwatch.ElapsedMilliseconds / (double)TransitionMilliseconds);
                CameraSettings step = start;
                step.Location += travel * progress;
                ApplyCameraSettings(step);
                RenderFrame();
            }
            ApplyCameraSettings(end);
            Invalidate();
        }

        /// <summary>
        /// Each session forwards Watch calls to this viewport.
        /// </summary>
        public IControllerSession EnterControllerMode()
        {
            return new CameraWatcher(this);
        }

        private static bool HasNaN(Vector3 vector)
        {
            return double.IsNaN(vector.x) || double.IsNaN(vector.y) || double.IsNaN(vector.z);
        }

        /// <summary>
        /// Frames a scene object for a controller session. Elements that are not scene objects, or
        /// whose bounds are infinite or contain NaN, are ignored. Ready and Failed switch to
        /// perspective and aim along the group's local X axis. Unset pans so the ground target sits
        /// under the box centre. Pending only turns the camera toward the centre. With animate, the
        /// blocking transition then runs from the state before the change.
        /// </summary>
        private void Watch(IDrawingElement element, LoadState mode, bool animate, double distanceFactor)
        {
            StopTransition();
            ISceneObject sceneObject = element as ISceneObject;
            if (sceneObject != null)
            {
                AxisAlignedBox bounds = scene.GetBoundingBox(sceneObject, ViewportObject);
                if (bounds.IsFinite && !HasNaN(bounds.Minimum) && !HasNaN(bounds.Maximum))
                {
                    CameraSettings previous = CurrentCameraSetup;
                    ViewType previousType = ViewType;
                    ColourValue previousColour = viewport.BackgroundColor;
                    switch (mode)
                    {
                        case LoadState.Ready:
                            {
                                if (ViewType != ViewType.Perspective)
                                {
                                    ApplyViewType(ViewType.Perspective, false);
                                }
                                SceneGroup group = sceneObject as SceneGroup;
                                if (group != null)
                                {
                                    // The group's X axis, tilted 15 degrees about the horizontal
                                    // side axis, becomes the view direction. The camera backs off
                                    // from the box centre by the distance needed to fit the box
                                    // times distanceFactor; factor 1.5 with a required distance of
                                    // 20 gives 30.
                                    Vector3 forward = (group.WorldOrientation * Vector3.UNIT_X).NormalisedCopy;
                                    Vector3 side = Vector3.UNIT_Y.CrossProduct(forward);
                                    Quaternion tilt = default(Quaternion);
                                    tilt.FromAngleAxis(new Radian(new Degree(15d)), side);
                                    forward = tilt * forward;
                                    camera.Direction = forward;
                                    double distance = CameraGeometry.RequiredCameraDistance(bounds, camera);
                                    SetCameraPosition(bounds.Center + -camera.Direction.NormalisedCopy * distance * distanceFactor);
                                    Invalidate();
                                }
                                break;
                            }
                        case LoadState.Failed:
                            {
                                if (ViewType != ViewType.Perspective)
                                {
                                    ApplyViewType(ViewType.Perspective, false);
                                }
                                SceneGroup group = sceneObject as SceneGroup;
                                if (group != null)
                                {
                                    // The camera is placed along the group's X axis, 1.5 times the
                                    // larger horizontal box size from the centre, and given that
                                    // axis as its direction; a 4 by 6 footprint puts it 9 units
                                    // out.
                                    Vector3 forward = (group.WorldOrientation * Vector3.UNIT_X).NormalisedCopy;
                                    Vector3 position = bounds.Center;
                                    position += forward * (1.5 * Math.Max(bounds.Size.x, bounds.Size.z));
                                    SetCameraPosition(position);
                                    camera.Direction = forward;
                                    Invalidate();
                                }
                                break;
                            }
                        case LoadState.Unset:
                            {
                                // Unset keeps the view type and direction, moves only
                                // horizontally, and skips the move when the target is
                                // Vector3.ZERO.
                                Vector3 target = GetCameraTarget();
                                if (target != Vector3.ZERO)
                                {
                                    Vector3 center = bounds.Center;
                                    center.y = 0d;
                                    Vector3 shift = center - target;
                                    SetCameraPosition(camera.Position + shift);
                                    Invalidate();
                                }
                                break;
                            }
                        case LoadState.Pending:
                            if (ViewType != ViewType.Perspective)
                            {
                                ApplyViewType(ViewType.Perspective, false);
                            }
                            // Pending keeps the camera position and only turns it, so the grid is
                            // marked for redraw.
                            camera.LookAt(bounds.Center);
                            if (grid != null)
                            {
                                grid.MarkNeedsRedraw();
                            }
                            Invalidate();
                            break;
                    }
                    if (animate)
                    {
                        AnimateFrom(true, previous, previousType, previousColour);
                    }
                }
            }
        }

        /// <summary>
        /// Renderer statistics, such as "Batches: 12, Faces: 34,567", with faces formatted using
        /// the current culture's group separator; null before a viewport exists.
        /// </summary>
        public string StatusMessage
        {
            get
            {
                if (viewport != null)
                {
                    return string.Format("Batches: {0}, Faces: {1:N0}", viewport._getNumRenderedBatches(), viewport._getNumRenderedFaces());
                }
                return null;
            }
        }

        public void ToggleHelp()
        {
            if (scene != null)
            {
                scene.GetOverlayManager().ToggleHelp();
            }
        }

        /// <summary>
        /// The grid is marked for redraw before the host redraws, so the new units show on that
        /// frame.
        /// </summary>
        public void NotifyGridUnitsUpdated()
        {
            if (grid != null)
            {
                grid.MarkNeedsRedraw();
            }
            Invalidate();
        }

        /// <summary>
        /// Closes the project's views while the scene view is still known, then SetScene(null,
        /// null) tears down the camera, viewport, helpers and render window; the
        /// DestroyRenderWindow call after it then finds nothing left. The tick driver and any timed
        /// transition are released last.
        /// </summary>
        public void Dispose()
        {
            if (sceneView != null)
            {
                sceneView.GetProject().CloseViews();
            }
            SetScene(null, null);
            DestroyRenderWindow();
            if (tickDriver != null)
            {
                tickDriver.Dispose();
                tickDriver = null;
            }
            StopTransition();
        }

        /// <summary>
        /// An int; SetScene divides it by 2d, giving an initial ortho height of 12.5.
        /// </summary>
        private static readonly int InitialOrthoHeight = 25;
        /// <summary>
        /// Public and static, so a change affects the far clip floor of every viewport.
        /// </summary>
        public static double MaxCameraDistance = 10000d;
        private static readonly int CornerDistance = 10000;
        /// <summary>
        /// Four diagonal offsets, 90 degrees apart around the vertical axis and all 10000 units up;
        /// the Ortho view cycles through them with horizontal middle drags.
        /// </summary>
        private static readonly Vector3[] CornerOffsets = new Vector3[]
        {
            new Vector3(CornerDistance, CornerDistance, CornerDistance),
            new Vector3(CornerDistance, CornerDistance, -CornerDistance),
            new Vector3(-CornerDistance, CornerDistance, -CornerDistance),
            new Vector3(-CornerDistance, CornerDistance, CornerDistance)
        };

        /// <summary>
        /// Keeps the glow highlighter in step with the scene's batch depth: disabled at exactly
        /// zero and enabled otherwise. Events that arrive while no highlighter exists are ignored.
        /// </summary>
        private void OnBatchDepthChanged(SceneDisplay display)
        {
            if (glowHighlighter != null)
            {
                if (display.GetBatchDepth() == 0)
                {
                    glowHighlighter.Disable();
                    return;
                }
                glowHighlighter.Enable();
            }
        }

        private void OnOverlayChanged(OverlayManager manager)
        {
            Invalidate();
        }

        /// <summary>
        /// Passed to the grid renderer as a callback rather than a value; it gives None while no
        /// scene view is set.
        /// </summary>
        private ScaleLabel CurrentScaleLabel()
        {
            if (sceneView != null)
            {
                return sceneView.GetScaleLabel();
            }
            return ScaleLabel.None;
        }

        /// <summary>
        /// Idle and Started both update the cursor, and Started also forces a host redraw; other
        /// states are ignored.
        /// </summary>
        private void OnDrawStateChanged(DrawingViewBase.DrawState state)
        {
            switch (state)
            {
                case DrawingViewBase.DrawState.Idle:
                    Host.UpdateCursor(state);
                    return;
                case DrawingViewBase.DrawState.Started:
                    Host.UpdateCursor(state);
                    Host.ForceRedraw();
                    return;
            }
        }

        /// <summary>
        /// Both step callbacks apply settings the same way. ViewTransition calls them on every
        /// frame and once more with the end state when it is disposed.
        /// </summary>
        private void ApplyTransitionStep(CameraSettings settings)
        {
            ApplyCameraSettings(settings);
        }

        private void ApplyTimedTransitionStep(CameraSettings settings)
        {
            ApplyCameraSettings(settings);
        }

        /// <summary>
        /// Runs every 100 ms while the cursor is outside the viewport during a drag. The camera
        /// moves horizontally by 0.1 of the ground offset from the view centre to the point under
        /// the cursor, so 30 units away moves 3 units per tick. The move is then replayed as a
        /// mouse move with the current buttons, so drags and drawing follow the scrolled view.
        /// Exceptions are traced and the timer keeps running.
        /// </summary>
        private void OnAutoScrollTick(object sender, EventArgs e)
        {
            try
            {
                System.Drawing.Point client = Host.PointToClient(Host.CursorPosition);
                Vector3 offset = GroundPoint(client.X, client.Y) - ViewCenterOnGround;
                offset.y = 0d;
                SetCameraPosition(camera.Position + offset * NearClipDistance);
                Invalidate();
                HandleMouseMove(client.X, client.Y, Host.ControlMouseButtons, ColumnFlags.None);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Problem with auto-scroll. Message: " + ex.Message + ". Stack trace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Copies projection, aspect, near clip, position, direction and ortho height from the live
        /// camera, which ThumbnailFor has just set to the requested settings.
        /// </summary>
        private IOgreCamera CreateThumbnailCamera(IOgreSceneManager sceneManager)
        {
            IOgreCamera thumbnailCamera = sceneManager.CreateCamera("thumbnailcam");
            thumbnailCamera.ProjectionType = camera.ProjectionType;
            thumbnailCamera.AspectRatio = camera.AspectRatio;
            thumbnailCamera.NearClipDistance = camera.NearClipDistance;
            thumbnailCamera.Position = camera.Position;
            thumbnailCamera.Direction = camera.Direction;
            thumbnailCamera.OrthoWindowHeight = camera.OrthoWindowHeight;
            return thumbnailCamera;
        }

        /// <summary>
        /// Mirrors background and overlay state and returns a grid renderer as state.
        /// ThumbnailFor's cleanup casts that state back and disposes it, so the return value has to
        /// stay a ViewportGridRenderer.
        /// </summary>
        private object SetupThumbnailViewport(IOgreViewport thumbnailViewport)
        {
            thumbnailViewport.BackgroundColor = viewport.BackgroundColor;
            thumbnailViewport.OverlaysEnabled = viewport.OverlaysEnabled;
            return new ViewportGridRenderer(scene, thumbnailViewport, null);
        }

        /// <summary>
        /// Interpolates camera settings and background colour between two states. It is created
        /// after the new state has been applied, reads the target background from the scene at
        /// construction, and drives each step through applySettings. Dispose always finishes on the
        /// exact end state, so callers either wrap it in using or dispose it when a timed run ends.
        /// </summary>
        private class ViewTransition : IDisposable
        {
            private readonly CameraViewport owner;
            private readonly CameraSettings from;
            private readonly ViewType fromType;
            private readonly ColourValue fromColour;
            private readonly System.Drawing.Point mousePoint;
            private readonly CameraSettings to;
            private readonly ColourValue toColour;
            private readonly ViewType toType;
            private OverlayManager.ViewChangeAdjuster overlayAdjuster;
            private readonly Action<CameraSettings> applySettings;

            public ViewTransition(CameraViewport owner, SceneDisplay scene, IOgreCamera camera, IOgreViewport viewport, CameraSettings from, ViewType fromType, ColourValue fromColour, CameraSettings to, ViewType toType, System.Drawing.Point mousePoint, Action<CameraSettings> applySettings)
            {
                this.owner = owner;
                this.from = from;
                this.fromType = fromType;
                this.fromColour = fromColour;
                this.mousePoint = mousePoint;
                this.applySettings = applySettings;
                this.toType = toType;
                this.to = to;
                toColour = scene.GetBackgroundColour();
                overlayAdjuster = scene.GetOverlayManager().CreateViewChangeAdjuster(viewport);
            }

            /// <summary>
            /// Converts a view direction to a rotation for slerping. A direction within 0.0001 of
            /// straight down has no defined heading, so it gets a fixed 90 degree turn about -X
            /// instead; other directions are built from heading and pitch with no roll.
            /// </summary>
            private static Quaternion DirectionToOrientation(Vector3 direction)
            {
                direction.Normalise();
                double pitch;
                if (Math.Abs(-1d - direction.y) < 0.0001)
                {
                    Quaternion down = default(Quaternion);
                    down.FromAngleAxis(new Radian(Math.PI / 2d), -Vector3.UNIT_X);
                    return down;
                }
                double heading = direction.ComputeHeading();
                pitch = direction.ComputePitch();
                return Quaternion.FromAngles(heading, pitch, 0d);
            }

            /// <summary>
            /// The orientation stays Top only when both ends are Top; any other pair animates as
            /// Perspective. The direction is slerped between the two rotations and applied to -Z,
            /// while location and zoom move linearly; progress 0.25 from zoom 10 to 30 gives 15.
            /// </summary>
            private CameraSettings Interpolate(CameraSettings start, CameraSettings end, double progress)
            {
                CameraSettings result = default(CameraSettings);
                result.Orientation = EvlaRex.DisplayOrientation.Perspective;
                if (start.Orientation == EvlaRex.DisplayOrientation.Top && end.Orientation == EvlaRex.DisplayOrientation.Top)
                {
                    result.Orientation = EvlaRex.DisplayOrientation.Top;
                }
                Quaternion startRotation = DirectionToOrientation(start.Direction);
                Quaternion endRotation = DirectionToOrientation(end.Direction);
                Quaternion rotation = Quaternion.Slerp(progress, startRotation, endRotation, true);
                result.Direction = rotation * -Vector3.UNIT_Z;
                result.Location = start.Location + (end.Location - start.Location) * progress;
                result.Zoom = start.Zoom + (end.Zoom - start.Zoom) * progress;
                return result;
            }

            /// <summary>
            /// One frame of the transition: blend the colour, apply the interpolated camera, adjust
            /// overlays, refresh grid and labels, then render synchronously. Going from black to
            /// white, progress 0.5 gives 0.5 on each channel.
            /// </summary>
            public void Advance(double progress)
            {
                ColourValue colourStep = (toColour - fromColour) * progress;
                owner.ApplyBackgroundColour(fromColour + colourStep);
                CameraSettings settings = Interpolate(from, to, progress);
                applySettings(settings);
                overlayAdjuster.AdjustForViewChange(fromType, toType, (float)progress);
                owner.grid.MarkNeedsRedraw();
                owner.UpdateLabelLayout(mousePoint);
                owner.RenderFrame();
            }

            /// <summary>
            /// Forces the overlays to the fully changed state before disposing the adjuster, then
            /// applies the final colour and settings. A second Dispose skips the adjuster but
            /// applies the end state again.
            /// </summary>
            public void Dispose()
            {
                if (overlayAdjuster != null)
                {
                    overlayAdjuster.AdjustForViewChange(fromType, toType, 1f);
                    overlayAdjuster.Dispose();
                    overlayAdjuster = null;
                }
                owner.ApplyBackgroundColour(toColour);
                applySettings(to);
                owner.Invalidate();
            }
        }

        /// <summary>
        /// Draws the rubber-band rectangle for box selection as a bordered 2D panel in its own
        /// overlay. The overlay and panel are created on the first SetBoxExtents and destroyed by
        /// ClearBox or Dispose, so each drag after a clear starts from fresh objects.
        /// </summary>
        private class BoxSelectionOverlay : IBoxSelection, IDisposable
        {
            private readonly CameraViewport owner;
            private readonly SceneDisplay scene;
            /// <summary>
            /// Shared by all instances; every overlay or panel created takes the next number, so
            /// their names differ from one creation to the next.
            /// </summary>
            private static int overlayCounter;
            private IOgreOverlay overlay;
            private IOgreOverlayElement panel;

            public BoxSelectionOverlay(CameraViewport owner)
            {
                this.owner = owner;
                scene = owner.SceneHost;
            }

            private int NextId
            {
                get { return overlayCounter++; }
            }

            private IOgreOverlay Overlay
            {
                get
                {
                    if (overlay == null)
                    {
                        overlay = scene.GetEngine().GetOverlayManager().CreateOverlay("BoxSelectOverlay::" + NextId.ToString());
                        overlay.Show();
                    }
                    return overlay;
                }
            }

            private IOgreOverlayElement Panel
            {
                get
                {
                    if (panel == null)
                    {
                        panel = scene.GetEngine().GetOverlayManager().CreateOverlayElement("BorderPanel", "BoxSelectBoxContainerPanel::" + NextId.ToString());
                        Overlay.Add2D(panel);
                        panel.SetParameter("border_size", "1 1 1 1");
                        panel.MetricsMode = OverlayMetricsMode.Pixels;
                        panel.SetParameter("border_material", "Dorvetec/BoxSelectBorder");
                        panel.MaterialName = "Dorvetec/BoxSelectInside";
                        panel.SetEnabled(true);
                        panel.Show();
                    }
                    return panel;
                }
            }

            /// <summary>
            /// Both world corners are projected to 0 to 1 viewport coordinates, sorted into a
            /// minimum and maximum per axis, and scaled to pixels. Corners at (0.2, 0.3) and (0.1,
            /// 0.6) on an 800 by 600 viewport give a panel at (80, 180) sized 80 by 180.
            /// </summary>
            public void SetBoxExtents(Vector3 corner1, Vector3 corner2)
            {
                Vector2 screen1 = CameraGeometry.WorldToViewport(owner.CameraObject, corner1);
                Vector2 screen2 = CameraGeometry.WorldToViewport(owner.CameraObject, corner2);
                Vector2 min = new Vector2(Math.Min(screen1.x, screen2.x), Math.Min(screen1.y, screen2.y));
                Vector2 max = new Vector2(Math.Max(screen1.x, screen2.x), Math.Max(screen1.y, screen2.y));
                Panel.SetPosition(min.x * owner.ViewportWidth2, min.y * owner.ViewportHeight2);
                Panel.SetDimensions((max.x - min.x) * owner.ViewportWidth2, (max.y - min.y) * owner.ViewportHeight2);
                owner.Invalidate();
            }

            public void ClearBox()
            {
                if (RemoveOverlay())
                {
                    owner.Invalidate();
                }
            }

            /// <summary>
            /// The panel is taken out of its overlay before it is destroyed, and the overlay is
            /// destroyed after it. The result says whether anything existed, so ClearBox only
            /// redraws when something disappeared.
            /// </summary>
            private bool RemoveOverlay()
            {
                bool removed = false;
                if (panel != null)
                {
                    if (overlay != null)
                    {
                        overlay.Remove2D(panel);
                    }
                    scene.GetEngine().GetOverlayManager().DestroyOverlayElement(panel);
                    ((IDisposable)panel).Dispose();
                    panel = null;
                    removed = true;
                }
                if (overlay != null)
                {
                    scene.GetEngine().GetOverlayManager().DestroyOverlay(overlay);
                    ((IDisposable)overlay).Dispose();
                    overlay = null;
                    removed = true;
                }
                return removed;
            }

            public void Dispose()
            {
                RemoveOverlay();
            }
        }

        /// <summary>
        /// Shows two dashed guide lines, one for x and one for z, as dynamic manual objects. Each
        /// instance clones its own material with depth write and depth check turned off and draws
        /// in the overlay render queue, so the lines are drawn over scene geometry.
        /// </summary>
        private class ConstructionLineRenderer : IConstructionLines, IDisposable
        {
            private readonly CameraViewport owner;
            private readonly SceneDisplay scene;
            private readonly IOgreManualObject xLine;
            private readonly IOgreManualObject zLine;
            private readonly string materialName;
            private static int lineCounter;
            private bool disposed;
            private const int DashPixels = 4;
            private const int GapPixels = 2;

            public ConstructionLineRenderer(CameraViewport owner)
            {
                this.owner = owner;
                scene = owner.SceneHost;
                int id = lineCounter++;
                materialName = "ConstructionLine::" + id.ToString() + "::Material";
                scene.GetEngine().GetMaterialManager().CreateClone(materialName, MaterialNames.ColorMaterial);
                scene.GetEngine().GetMaterialManager().ModifyDepthWriteAndDepthCheck(materialName, false);
                xLine = scene.GetSceneManager().CreateManualObject("ConstructionLine::" + id.ToString() + "::X");
                xLine.Dynamic = true;
                xLine.EstimateVertexCount(1024);
                ((IOgreMoveableObject)xLine).CastShadows = false;
                ((IOgreMoveableObject)xLine).RenderQueueGroup = (byte)scene.GetEngine().GetRenderQueues().RENDER_QUEUE_OVERLAY;
                zLine = scene.GetSceneManager().CreateManualObject("ConstructionLine::" + id.ToString() + "::Z");
                zLine.Dynamic = true;
                zLine.EstimateVertexCount(1024);
                ((IOgreMoveableObject)zLine).CastShadows = false;
                ((IOgreMoveableObject)zLine).RenderQueueGroup = (byte)scene.GetEngine().GetRenderQueues().RENDER_QUEUE_OVERLAY;
                // Each line gets an initial two-vertex section at the origin, so section 0 exists
                // when DrawDashedLine later calls BeginUpdate(0); both lines start hidden.
                xLine.Begin(materialName, OgreRenderOperation.LineList);
                xLine.Position(Vector3.ZERO);
                xLine.Colour(LineColour);
                xLine.Position(Vector3.ZERO);
                xLine.Colour(LineColour);
                xLine.End();
                zLine.Begin(materialName, OgreRenderOperation.LineList);
                zLine.Position(Vector3.ZERO);
                zLine.Colour(LineColour);
                zLine.Position(Vector3.ZERO);
                zLine.Colour(LineColour);
                zLine.End();
                ((IOgreMoveableObject)xLine).Visible = false;
                ((IOgreMoveableObject)zLine).Visible = false;
                scene.GetSceneManager().RootSceneNode.AttachObject(xLine);
                scene.GetSceneManager().RootSceneNode.AttachObject(zLine);
            }

            /// <summary>
            /// The 4 pixel dash and 2 pixel gap are converted to world units at the viewport
            /// centre, so dashes keep their on-screen size as the view zooms. With a pixel size of
            /// 0.01 and a line of length 1, dashes of 0.04 start every 0.06, giving 17 dashes with
            /// the last ending at the line's end. A zero-length line gives an empty section.
            /// </summary>
            private void DrawDashedLine(IOgreManualObject line, Vector3 start, Vector3 end)
            {
                double pixelSize = owner.SinglePixelSizeRequest();
                Vector3 span = end - start;
                double length = span.Length;
                Vector3 direction = span / length;
                double dash = pixelSize * DashPixels;
                double gap = pixelSize * GapPixels;
                line.BeginUpdate(0);
                double offset = 0d;
                while (offset < length)
                {
                    double dashEnd = Math.Min(length, offset + dash);
                    line.Position(start + direction * offset);
                    line.Colour(LineColour);
                    line.Position(start + direction * dashEnd);
                    line.Colour(LineColour);
                    offset += dash + gap;
                }
                line.End();
            }

            /// <summary>
            /// A hidden line keeps its old geometry but is not drawn; either way the scene raises a
            /// frame so the change appears.
            /// </summary>
            public void SetXLine(bool visible, Vector3 start, Vector3 end)
            {
                if (visible)
                {
                    DrawDashedLine(xLine, start, end);
                }
                ((IOgreMoveableObject)xLine).Visible = visible;
                scene.RaiseFrame();
            }

            public void SetZLine(bool visible, Vector3 start, Vector3 end)
            {
                if (visible)
                {
                    DrawDashedLine(zLine, start, end);
                }
                ((IOgreMoveableObject)zLine).Visible = visible;
                scene.RaiseFrame();
            }

            /// <summary>
            /// The disposed flag makes repeated calls return at once. Objects are detached before
            /// they are destroyed, and the cloned material is removed last.
            /// </summary>
            public void Dispose()
            {
                if (disposed)
                {
                    return;
                }
                disposed = true;
                scene.GetSceneManager().RootSceneNode.DetachObject(xLine);
                scene.GetSceneManager().RootSceneNode.DetachObject(zLine);
                scene.GetSceneManager().DestroyManualObject(xLine);
                scene.GetSceneManager().DestroyManualObject(zLine);
                scene.GetEngine().GetMaterialManager().RemoveMaterial(materialName);
                scene.RaiseFrame();
            }

            /// <summary>
            /// The same colour is written for every vertex of both lines.
            /// </summary>
            private static readonly ColourValue LineColour = new ColourValue(0.6, 0.8, 0.92);
        }

        /// <summary>
        /// Session object returned by EnterControllerMode; it forwards Watch to the viewport and
        /// holds nothing to release.
        /// </summary>
        private class CameraWatcher : IControllerSession, IDisposable
        {
            private CameraViewport owner;

            public CameraWatcher(CameraViewport owner)
            {
                this.owner = owner;
            }

            public void Watch(IDrawingElement element, LoadState mode, bool animate, double distanceFactor)
            {
                owner.Watch(element, mode, animate, distanceFactor);
            }

            public void Dispose()
            {
            }
        }
    }
}

namespace App.ChartHosting
{
    /// <summary>
    /// The optional features a viewport can switch off (SetFeatureEnabled).
    /// </summary>
    public enum ViewportFeature
    {
        /// <summary>
        /// SetFeatureEnabled maps this to ShowOutlines, one of the label layer flags.
        /// </summary>
        Outlines,
        /// <summary>
        /// Maps to EnableShadowsAllowed, which is also one of the label layer flags rather than
        /// ShadowsEnabled.
        /// </summary>
        Shadows,
        /// <summary>
        /// Maps to ShowOverlays.
        /// </summary>
        Overlays,
        /// <summary>
        /// Maps to ShowCompass.
        /// </summary>
        Compass
    }
}
