namespace App.Interop
{
    /// <summary>
    /// The Gantt control as the timelines of a Gantt view draw on it: rows, layers, time items,
    /// columns and cells, all through the Gantt control's own members.
    /// </summary>
    interface IGanttRenderer : IGanttControl
    {
    }
}
