/*
 * Defines a rate property whose unit type is weight, set when constructed; each instance it
 * creates for a StateValueList is a DensityStatistic bound to this definition.
 */
using AgentStatistics;
using App.Expressions3;
using App.Facility;
using App.Model;
using Dorvetec.DorvetecEnums;

namespace AgentModel
{
    internal class SecondaryUnitDefinition : RateProperties
    {
        // Constructors

        public SecondaryUnitDefinition(string tag, bool isDefault, bool isReadOnly) : base(tag, isDefault, isReadOnly)
        {
            this.SetUnitType(UnitType.Weight);
        }

        // Instance methods

        public override StateValueProperty CreateInstance(StateValueList context)
        {
            return new DensityStatistic(this, context);
        }
    }
}
