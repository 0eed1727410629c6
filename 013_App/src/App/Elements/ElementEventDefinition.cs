namespace App.Elements
{
    using App.Model;

    /// <summary>
    /// A property that names an event (the event a process, timer, step or element waits for or
    /// fires).
    /// </summary>
    internal class ElementEventDefinition : PropertyDefinition
    {
        public ElementEventDefinition(string name) : base(name)
        {
        }

        /// <summary>
        /// Whether the value may be edited; read only when not.
        /// </summary>
        public void SetIsEditable(bool value) => SetEditable(value);

        public void e(bool value) => SetIsEditable(value);
    }
}
