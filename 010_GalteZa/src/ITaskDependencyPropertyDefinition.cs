namespace GalteZa
{
    /// <summary>
    /// A property definition whose value lists the tasks a task depends on.
    /// </summary>
    public interface ITaskDependencyPropertyDefinition : IPropertyDefinition
    {
    }
}
