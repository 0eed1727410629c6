namespace DataStorage;

/// <summary>
/// Carries the run space that raised the event.
/// </summary>
public class RunSpaceEventArgs : EventArgs
{
  public readonly Shapes.Origin EventRunSpace;

  public RunSpaceEventArgs(Shapes.Origin runSpace)
  {
    EventRunSpace = runSpace;
  }
}
