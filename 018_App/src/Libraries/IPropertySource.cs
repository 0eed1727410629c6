/*
 * Named collection of add-in property values; IConnectorDefinition.CreateInstance receives one of
 * these.
 */
using GalteZa;
using GalteZa.Extensions;

namespace Libraries
{
    public interface IPropertySource
    {
        INamedDorvetecCollection<IAddInPropertyValue> Properties { get; }
    }
}
