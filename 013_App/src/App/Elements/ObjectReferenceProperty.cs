using App.Model;

namespace App.Elements
{
    /// <summary>
    /// The value of an element reference property (ElementReferenceProperty): the name of the
    /// element of the model it refers to (a process, a station, a cost center, …). The name is saved
    /// and read back as the property's value; finding the element in the model is the other half
    /// of the class.
    /// </summary>
    internal partial class ObjectReferenceProperty : PropertyInstance
    {
        public ObjectReferenceProperty(PropertyDefinition definition, TableRow row)
            : base(definition, row)
        {
        }

        /// <summary>The definition of the property that owns the element (an element's Owner reference).</summary>
        public PropertyDefinition GetProperty() => GetDefinition();

        public PropertyDefinition GetReferenceProperty() => GetDefinition();

        /// <summary>The name the value holds, as entered.</summary>
        public string Expression
        {
            get => StringValue;
            set => StringValue = value;
        }
    }
}
