namespace App.Interop
{
    /// <summary>
    /// A Gantt control that shows the resource rows of a run: the resource Gantt fills it through the
    /// Gantt control's rows, layers and time items.
    /// </summary>
    interface IResourceGanttView : IGanttControl
    {
    }
}
