namespace Displays
{
    using AgentPopulations;
    using AldaLix;
    using App.ModelHelper;

    /// <summary>
    /// A drawing element that the 2D/3D view shows and edits as one (a shape, a label, a polyline, a
    /// link box): its bounds, the display it makes in a scene, moving and deleting it.
    /// </summary>
    internal interface IDisplayContainer
    {
        AxisAlignedBox BoundingBox { get; }

        IDisplayInstance CreateDisplayInstance(IModelScene scene, ChangeKind changeContext, DisplayRole role, Vector3 offset);

        void Offset(Vector3 amount, SymbolAlignment alignment);

        void Delete(ChangeKind changeContext);
    }
}
