/*
 * Defines a list-format table property that creates a NodeClassValue for each row and draws its
 * choices from a NodeClassValueProvider given the property's NullString.
 */
namespace App.Properties;

using AddInContexts;
using App.Expressions2;
using App.Model;
using ValueProviders;

[Dorvetec.Containers.PropertyDefinitionName("NodeClassProperty")]
internal class TransferNodeClassProperty : PropertyDefinition
{
    public TransferNodeClassProperty(string name) : base(name)
    {
        duQ = "Node";
        duY = Dorvetec.DataFormat.List;
    }

    public override PropertyInstance CreateInstance(TableRow row) => new NodeClassValue(this, row);

    public override string GetGridObjectClassName() => ResourceStrings.xZ();

    public override string GetGridObjectDescription() => ResourceStrings.xy();

    internal override IValueSource ValueProvider { get => new NodeClassValueProvider(NullString) ; }
}
