namespace Extensibility
{
    /// <summary>
    /// Callback that takes an entity and a state.
    /// </summary>
    public delegate void StateCallback(Grids.AllocationHost entity, CT state);
}
