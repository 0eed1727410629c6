using App.Model;

namespace App.Properties
{
    /// <summary>
    /// The name of one entry of a repeat group (an input argument, a return value). Each row's
    /// value is checked as a name and against the names of the group's other rows.
    /// </summary>
    internal class ArgumentNameProperty : PropertyDefinition
    {
        public ArgumentNameProperty(string name) : base(name)
        {
        }

        public override PropertyInstance CreateInstance(TableRow row) => new RepeatGroupRow(this, row);
    }
}
