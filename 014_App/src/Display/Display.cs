/*
 * Declares the contracts of a display layer. A host creates display contexts for a chosen camera
 * projection and lists displays by scope. Each context hands out renderers, style objects and a
 * material factory, gives access to sky and camera settings, and lets callers register per-frame
 * handlers. Smaller interfaces cover naming, positioning, rotation, visibility, value holding,
 * change notification, imports and grid updates. A graphics node contract ties a display object to
 * its top-level displays, child nodes and materials.
 */
using System;
using System.Collections.Generic;
using AddInRegistry;
using Charts;
using Collections;
using ElementModel;
using IGridObject = PropertyGrid.IGridObject;
using Layout;
using Licensing;
using Materials;
using AldaLix;
using AgentPopulations;
using App.Adapters;
using AutoCompleteUi;
using Displays;
using DisplayObjectBase = AgentPopulations.ChangeKind;
using Destination = App.Facility.ObjectRunSpace;
using ElementContainer = App.Facility.FacilityModel;
using IPolylineRenderer = Materials.IPolylineRenderer;

namespace Display
{
    internal interface IVisibilityToggle
    {
        void SetVisible(bool visible);
    }

    internal interface IChangeNotifier
    {
        void AddChangedHandler(EventHandler handler);
        void RemoveChangedHandler(EventHandler handler);
    }

    /// <summary>
    /// The transform is IDisposable, so whoever obtains one, for example from
    /// IDisplayContext.GetTransformHandle, must dispose it.
    /// </summary>
    public interface IDisplayTransform : IDisposable
    {
        void SetPosition(Vector3 position);
        void AttachDisplay(IAddInAccessor display);
        object GetTag();
        void SetTag(object tag);
    }

    public interface INamedDisplay
    {
        string GetDisplayName();
        void SetDisplayName(string name);
        void Resize(double width, double height);
    }

    public interface IDisplayCollection
    {
        IEnumerable<IImageSource> GetDisplays();
    }

    public interface IDisplayProperties
    {
        string GetCaption();
        void SetCaption(string caption);
        double GetScale();
        void SetScale(double scale);
        bool GetEnabled();
        void SetEnabled(bool enabled);
    }

    internal interface IValueHolder
    {
        object GetValue();
        void SetValue(object value);
    }

    /// <summary>
    /// Each context comes from IDisplayHost.CreateDisplayContext for one CameraProjection value and
    /// is disposable.
    /// </summary>
    public interface IDisplayContext : IDisposable
    {
        SubpartSelector CreateLayer(ComponentKey key);
        Mesh[] GetLayersByType(MeshSelector selector);
        Mesh[] GetLayersByKind(MeshKey key);
        IColorRenderer GetRenderer();
        IColorRenderer GetPrimaryRenderer();
        IVectorTransform CreateHandle(Vector3 position);
        IAddInAccessor FindDisplayAt(Vector3 position);
        IPolylineRenderer GetGeometryBuilder();
        ILineRenderer GetBrush();
        ILineRenderer GetPen();
        ILineDrawable GetTransform();
        ILineDrawable GetCamera();
        ILineDrawable GetLight();
        IPolylineStyleRenderer GetTexture();
        ILineDrawable GetMatrix();
        IPolylineStyleRenderer GetSampler();
        ILineRenderer GetLineStyle();
        ITextRenderer GetFillStyle();
        /// <summary>
        /// There are three fill-style getters: a plain one, one for a given display, and a default
        /// one, so a caller picks by whether it has a display to pass.
        /// </summary>
        ITextRenderer GetFillStyleFor(IAddInAccessor associatedDisplayable);
        ITextRenderer GetFillStyleDefault();
        ITextRenderer GetFontStyle();
        IImageRenderer GetMeshStyle();
        ILabelRenderer GetMaterialStyle();
        IObjectPlacement GetModelNode();
        IDisplayTransform GetTransformHandle();
        IPathRenderer GetShadingStyle();
        IShapeRenderer GetShadowStyle();
        GeometryHandle CreateGeometry(IGeometrySource source);
        IBoundsRenderer GetBlendStyle();
        IArcRenderer GetDepthStyle();
        ITextBlockRenderer GetCullStyle();
        IChartRenderer GetLightingStyle();
        ITableRenderer GetFogStyle();
        IStatusChartRenderer GetEffectStyle();
        IMeterRenderer GetAlphaStyle();
        IGaugeRenderer GetSkyStyle();
        IStackedBarRenderer GetWaterStyle();
        IAnimatedRenderer GetTerrainStyle();
        IMaterialFactory GetMaterialFactory();
        /// <summary>
        /// This returns a System.Drawing.Image, which is IDisposable, so the caller disposes the
        /// image it creates.
        /// </summary>
        System.Drawing.Image CreateImage(int width, int height);
        ISkySettings GetSkyAccess();
        ICameraSettings GetLightAccess();
        /// <summary>
        /// Handlers receive the context itself, so one handler can serve several contexts; removal
        /// uses standard delegate equality, so the caller passes an equal delegate.
        /// </summary>
        void AddFrameHandler(Action<IDisplayContext> handler);
        void RemoveFrameHandler(Action<IDisplayContext> handler);
    }

    internal interface ISubpartMaterialApplier
    {
        /// <summary>
        /// The subpart is located by the path of displays leading to it plus an index within that
        /// path's last display.
        /// </summary>
        void ApplyMaterial(IList<IAddInAccessor> subpartPath, int subpartIndex, IMaterial material);
    }

    public interface IDisplayHost
    {
        /// <summary>
        /// Every call creates a new context, and contexts are IDisposable, so the caller disposes
        /// each one it gets back.
        /// </summary>
        IDisplayContext CreateDisplayContext(CameraProjection projection);
        IDisplayCollection GetChildDisplays();
        IDisplayCollection GetAllDisplays();
        IDisplayCollection GetTopDisplays();
        IDisplayCollection GetVisibleDisplays();
        IDisplayCollection GetSelectedDisplays();
        string GetDisplayTitle();
        string GetDisplayLabel();
        string GetDisplayNote();
    }

    internal interface IImportDispatcher
    {
        /// <summary>
        /// This callback is settable and separate from the progress reporter that Import takes.
        /// </summary>
        Action DoEventsAction { get; set; }
        ImportResult Import(IProgressReporter progress);
    }

    internal interface IItemFilter
    {
        bool Accepts(object item);
    }

    public enum AxisLock
    {
        Free = 0,
        Locked = 1,
    }

    internal interface IRotatable
    {
        double Rotation { get; set; }
    }

    internal interface IMoveConstraint
    {
        bool CanMoveUnderSelectionSet(AgentPopulations.SelectionSet selection);
    }

    public enum SelectionShape
    {
        Box = 0,
        Lasso = 1,
    }

    internal interface ITopLevelResolver
    {
        IAddInAccessor TopLevelDisplayThatContains(IDisplayObject displayObject);
    }

    public enum DisplayLayer
    {
        Background = 0,
        Foreground = 1,
        Overlay = 2,
    }

    public interface IVectorTransform
    {
        void Translate(Vector3 offset);
        void Reset();
        void Normalize();
    }

    public interface IImageSource
    {
        System.Drawing.Image GetIcon();
        string GetIconName();
    }

    public enum SubpartMode
    {
        Single = 0,
        Multiple = 1,
    }

    /// <summary>
    /// Pairs a material with a weight; no range or sum rule for Weight is declared here.
    /// </summary>
    public struct MaterialWeight
    {
        public IMaterial Material;
        public double Weight;
    }

    public interface ISkySettings
    {
        EvlaRex.SkyType GetSkyType();
        void SetSkyType(EvlaRex.SkyType skyType);
        void SetMaterial(IMaterial material);
        void SetTimeOfDay(DateTime time, double latitude);
        double GetCloudCover();
        void SetCloudCover(double cloudCover);
        bool GetHazeEnabled();
        void SetHazeEnabled(bool enabled);
        /// <summary>
        /// Speed and direction are given together in one call; this contract does not fix their
        /// units.
        /// </summary>
        void SetWindVector(double speed, double direction);
    }

    public interface ICameraSettings
    {
        NameSet GetCameraMode();
        void SetCameraMode(NameSet mode);
        void ApplyCameraPreset(ImageryOverlay preset);
    }

    public interface IMaterialFactory
    {
        IMaterial CreateColorMaterial(System.Drawing.Color color);
        IMaterial CreateTextureMaterial(ITextureSource texture);
        /// <summary>
        /// This takes six texture sources by position, against four for CreateBlendedMaterial, so
        /// argument order matters.
        /// </summary>
        IMaterial CreateLayeredMaterial(ITextureSource first, ITextureSource second, ITextureSource third, ITextureSource fourth, ITextureSource fifth, ITextureSource sixth);
        IMaterial CreateSimpleTextureMaterial(ITextureSource texture);
        IMaterial CreateBlendedMaterial(ITextureSource first, ITextureSource second, ITextureSource third, ITextureSource fourth);
    }

    public enum CameraProjection
    {
        Perspective = 0,
        Orthographic = 1,
    }

    internal interface IStringProvider
    {
        string[] GetNames();
        string GetDefaultName();
        /// <summary>
        /// Combines a name with an IItemFilter, whose Accepts method answers item by item, and
        /// returns an IImportDispatcher that runs the import.
        /// </summary>
        IImportDispatcher CreateFilteredImporter(string name, IItemFilter filter);
    }

    internal interface IImporterFactory
    {
        IImportDispatcher CreateImporterFor(IProgressReporter progress);
    }

    internal interface IGridUpdateHandler
    {
        void ApplyGridObjects(IGridObject[] gridObjects, ElementContainer container);
    }

    public interface IPositionable
    {
        /// <summary>
        /// Each move carries its own AxisLock, so Free or Locked is chosen per call.
        /// </summary>
        void Offset(Vector3 offset, AxisLock axisLock);
        Vector3 Position { get; }
    }

    internal interface IRotationState
    {
        object RotationEffectsHandle { get; set; }
    }

    public enum GizmoMode
    {
        Move = 0,
        Rotate = 1,
        Scale = 2,
    }

    internal interface IGraphicsNode
    {
        /// <summary>
        /// UpdateGraphics and DestroyGraphics both take an IObjectPlacement, so a caller tearing a
        /// node down can pass the placement it used for updates.
        /// </summary>
        void UpdateGraphics(SelectionShape shape, IDisplayContext host, DisplayObjectBase context, Vector3 location, IObjectPlacement placement, Destination destination, ContextParams parameters);
        void DestroyGraphics(IObjectPlacement placement);
        IEnumerable<IAddInAccessor> TopLevelDisplays { get; }
        Vector3 Offset { get; set; }
        /// <summary>
        /// Child nodes have the node's own type, so nodes form a tree that a caller can walk
        /// recursively.
        /// </summary>
        IEnumerable<IGraphicsNode> ChildNodes { get; }
        IDisplayObject Source { get; }
        IEnumerable<IMaterial> Materials { get; }
    }
}
