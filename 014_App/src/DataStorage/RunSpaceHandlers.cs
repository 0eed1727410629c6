namespace DataStorage;

/// <summary>
/// Pairs a run space with the handler to raise when it changes.
/// </summary>
public struct RunSpaceHandlers
{
  public readonly Shapes.Origin RunSpace;
  public readonly EventHandler<RunSpaceEventArgs>? RunSpaceChanged;

  public RunSpaceHandlers(Shapes.Origin table, EventHandler<RunSpaceEventArgs>? onRowAllocatedEvent)
  {
    RunSpace = table;
    RunSpaceChanged = onRowAllocatedEvent;
  }

  /// <summary>
  /// Empty has a null run space and no handler.
  /// </summary>
  public static readonly RunSpaceHandlers Empty = new RunSpaceHandlers(null!, null);
}
