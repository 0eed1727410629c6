using App.Model;

namespace App.Elements
{
    /// <summary>
    /// The value of a changeover matrix property (ChangeoverMatrixPropertyDefinition): the name of
    /// the changeover matrix of the model it refers to. The name is saved and read back as the
    /// property's value.
    /// </summary>
    internal partial class ChangeoverMatrixReference : PropertyInstance
    {
        public ChangeoverMatrixReference(PropertyDefinition definition, TableRow row)
            : base(definition, row)
        {
        }
    }
}
