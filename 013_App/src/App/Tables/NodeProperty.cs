using App.Model;

namespace App.Tables
{
    /// <summary>
    /// The value of a node reference property (SequenceDestinationDefinition, an external node's
    /// node): the name of the node of the model it refers to. The name is saved and read back as the
    /// property's value; finding the node in the model is the other half of the class.
    /// </summary>
    internal partial class NodeProperty : PropertyInstance
    {
        public NodeProperty(PropertyDefinition definition, TableRow row)
            : base(definition, row)
        {
        }
    }
}
