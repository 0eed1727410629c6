using App.Model;

namespace App.Facility
{
    /// <summary>
    /// The value of a property that names a state variable (optionally one of its elements) to read
    /// or assign while a model runs. The name is saved and read back as the property's value.
    /// </summary>
    internal partial class StateReference : PropertyInstance
    {
        public StateReference(PropertyDefinition definition, TableRow row)
            : base(definition, row)
        {
        }
    }
}
