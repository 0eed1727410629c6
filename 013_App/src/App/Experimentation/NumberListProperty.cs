using App.Model;

namespace App.Experimentation
{
    /// <summary>
    /// The value of a task's predecessors or successors column: the task numbers written one
    /// after another. The task sequence reads the text and splits it into numbers.
    /// </summary>
    internal class NumberListProperty : PropertyInstance
    {
        public NumberListProperty(PropertyDefinition definition, TableRow row)
            : base(definition, row)
        {
        }
    }
}
