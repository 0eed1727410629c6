/*
 * Declares the layout-side contracts for placed objects: hosts of extra displays, height,
 * referenced symbols and path decorators, tooltips, rotation behavior, animation and run spaces.
 * It also declares the construction-line machinery. A source says whether construction lines apply
 * and creates a provider. The provider returns an OptionalVectorPair for a point, given an
 * IConstructionContext. That context offers grid snapping, projection, scale, bounds and
 * BeginSession, and the disposable session it returns either previews or commits.
 */
namespace Layout
{

    internal interface IAdditionalDisplayHost
    {
        void DestroyAdditionalDisplays(App.ModelHelper.IDrawingElement p0);
        void RestoreAdditionalDisplays();
    }

    internal interface IHasHeight
    {
        double Height { get; set; }
    }

    internal interface IReferenceVisitor
    {
        void ForEachReferencedSymbol(System.Action<global::App.Adapters.SymbolDefinition> p0);
        void ForEachReferencedPathDecorator(System.Action<global::Displays.PathDecorator> p0);
    }

    internal interface ITooltipSource
    {
        string ObjectTip { get; }
    }

    internal interface IExternalViewOption
    {
        bool UseInExternalView { get; set; }
    }

    /// <summary>
    /// The final parameter is a Displays.IObjectPlacement, the type whose AttachChild hangs drawing
    /// elements under a group. An array of Location2 travels alongside the single Location2.
    /// </summary>
    internal delegate void ObjectPlacedHandler(global::AgentModel.Agent2 p0, global::Engine.Location2 p1, AldaLix.Vector3 p2, AldaLix.Quaternion p3, global::Engine.Location2[] p4, Displays.IObjectPlacement group);

    internal interface IAnimatable
    {
        bool IsAnimated { get; }
    }

    internal interface IAttachedVersionFactory
    {
        global::Displays.IDisplayContainer CreateAttachedVersion(global::App.Drawing.ObjectHost p0, global::App.Facility.AttachedObjectType p1, AldaLix.Vector3 p2);
    }

    internal interface IDecoratedObject
    {
        global::Displays.PathDecorator Decorator { get; set; }
        System.Collections.Generic.IEnumerable<global::Presentation.SurfaceAddress> RepeatPartSurfaceInfo { get; }
        double DecoratorWidth { get; set; }
    }

    /// <summary>
    /// Each read-only Supports flag is paired with a settable Parent flag. The interface itself
    /// does not stop a caller from setting a Parent flag whose Supports flag is false.
    /// </summary>
    internal interface IRotationBehavior
    {
        bool SupportsRotationChangesLocation { get; }
        bool ParentRotationChangesLocation { get; set; }
        bool SupportsRotationChangesOrientation { get; }
        bool ParentRotationChangesOrientation { get; set; }
    }

    /// <summary>
    /// Disabled is 0, so an unassigned ConstructionLineMode is Disabled.
    /// </summary>
    internal enum ConstructionLineMode
    {
        Disabled = 0,
        Enabled = 1,
    }

    internal interface IConstructionLineSource
    {
        bool ShouldUseConstructionLines { get; }
        IConstructionLineProvider CreateProvider();
    }

    internal interface IRunSpaceHolder
    {
        global::App.Facility.ObjectRunSpace ObjectRunSpace { get; }
    }

    internal interface IConstructionLineProvider
    {
        global::App.Model2.OptionalVectorPair GetConstructionLinesFor(AldaLix.Vector3 p0, IConstructionContext p1);
    }

    internal interface IConstructionContext
    {
        /// <summary>
        /// Takes two callbacks and a list of App.Model2.ListItem, which an implementation receives
        /// before its other members are used.
        /// </summary>
        void Initialize(System.Action<object> p0, System.Action p1, System.Collections.Generic.IList<global::App.Model2.ListItem> p2);

        [System.Runtime.CompilerServices.SpecialName]
        global::App.Model2.IBoxSelection GetSession();

        global::App.Model2.TimedOffset SnapToGrid(AldaLix.Vector3 p0, AldaLix.Vector3 p1, AldaLix.Vector3 p2);
        AldaLix.Vector3 Project(AldaLix.Vector3 p0);
        double GetScale();
        System.Tuple<AldaLix.Vector3, AldaLix.Vector3> GetBounds();
        IConstructionSession BeginSession();
    }

    /// <summary>
    /// Because the session is IDisposable, one obtained from BeginSession fits a using block.
    /// Preview and Commit take the same bool and two vectors.
    /// </summary>
    public interface IConstructionSession : System.IDisposable
    {
        void Commit(bool p0, AldaLix.Vector3 p1, AldaLix.Vector3 p2);
        void Preview(bool p0, AldaLix.Vector3 p1, AldaLix.Vector3 p2);
    }

    internal enum ConstructionLineKind
    {
        Standard = 0,
    }
}
