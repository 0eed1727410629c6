/*
 * Supplies an add-in property schema; IConnectorDefinition.DefineSchema receives one of these.
 */
using GalteZa.Extensions;

namespace Libraries
{
    public interface IPropertySchemaSource
    {
        IAddInProperties Schema { get; }
    }
}
