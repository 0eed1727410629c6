using App.Model;

namespace App.Properties
{
    /// <summary>
    /// The value of a property that names a list of the model (a list of objects, nodes or
    /// transporters) for one row: the list's name as entered, under the kind of list property
    /// definition it belongs to.
    /// </summary>
    internal class ViewBase<TDefinition> : PropertyInstance where TDefinition : PropertyDefinition
    {
        public ViewBase(TDefinition definition, TableRow row)
            : base(definition, row)
        {
        }
    }
}
