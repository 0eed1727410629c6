/*
 * A rate table property instance attached to a table row; construction passes both arguments
 * straight to PropertyInstance.
 */
using App.Model;
using Dorvetec.SMX.PropertyDefinitions;

namespace Dorvetec.SMX.Properties
{
    class RateTableProperty
        : PropertyInstance
    {
        public RateTableProperty(PropertyDefinition pd, TableRow row)
            : base(pd, row)
        {
        }
    }
}
