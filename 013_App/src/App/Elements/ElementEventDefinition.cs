namespace App.Elements
{
    using App.Model;

    /// <summary>
    /// A property that names an event (the event a process, timer, step or element waits for or
    /// fires).
    /// </summary>
    internal class ElementEventDefinition : PropertyDefinition, GalteZa.IEventReferencePropertyDefinition, GalteZa.IEventReferenceTableColumn
    {
        public ElementEventDefinition(string name) : base(name)
        {
        }

        /// <summary>
        /// A row's value of an event name property is an EventNameProperty, which the steps and
        /// processes read the named event through.
        /// </summary>
        public override PropertyInstance CreateInstance(TableRow row)
        {
            return new EventNameProperty(this, row);
        }

        /// <summary>
        /// Whether the value may be edited; read only when not.
        /// </summary>
        public void SetIsEditable(bool value) => SetEditable(value);

        public void e(bool value) => SetIsEditable(value);
    }
}
