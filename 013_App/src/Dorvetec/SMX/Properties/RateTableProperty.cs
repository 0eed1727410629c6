using App.Model;
using Dorvetec.SMX.PropertyDefinitions;
using Dorvetec.SMX.Runs;
using Dorvetec.SMX.Values;

namespace Dorvetec.SMX.Properties
{
    /// <summary>
    /// Adds nothing to PropertyInstance. It is the instance type that RateTablePropertyDefinition
    /// creates.
    /// </summary>
    class RateTableProperty
        : PropertyInstance
    {
        public RateTableProperty(PropertyDefinition pd, PropertyHolder holder)
            : base(pd, holder)
        {
        }
    }
}
