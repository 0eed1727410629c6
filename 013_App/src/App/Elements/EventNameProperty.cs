using App.Model;

namespace App.Elements
{
    /// <summary>
    /// The value of a property that names an event of the model (a timer's triggering event, the
    /// event a step waits for or fires). The name is saved and read back as the property's value.
    /// </summary>
    internal partial class EventNameProperty : PropertyInstance
    {
        public EventNameProperty(PropertyDefinition definition, TableRow row)
            : base(definition, row)
        {
        }
    }
}
