using App.Model;

namespace App.Elements
{
    /// <summary>
    /// The value of a property that refers to an object of the model by its name. The name is saved
    /// and read back as the property's value; finding the object in the model when the value
    /// compiles is the other half of the class.
    /// </summary>
    internal partial class ObjectReferenceProperty : PropertyInstance
    {
        public ObjectReferenceProperty(PropertyDefinition definition, TableRow row)
            : base(definition, row)
        {
        }
    }
}
