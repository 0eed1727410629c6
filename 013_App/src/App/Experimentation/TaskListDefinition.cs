using App.Model;

namespace App.Experimentation
{
    /// <summary>
    /// A task's property that names the tasks it depends on: its immediate predecessors or its
    /// immediate successors in the task sequence.
    /// </summary>
    internal class TaskListDefinition : PropertyDefinition, GalteZa.ITaskDependencyPropertyDefinition, GalteZa.ITaskDependencyTableColumn
    {
        public TaskListDefinition(string name) : base(name)
        {
        }

        public override PropertyInstance CreateInstance(TableRow row)
        {
            return new NumberListProperty(this, row);
        }
    }
}
