namespace GalteZa
{
    /// <summary>
    /// A table column of task dependencies.
    /// </summary>
    public interface ITaskDependencyTableColumn : ITableColumn, ITaskDependencyPropertyDefinition
    {
    }
}
