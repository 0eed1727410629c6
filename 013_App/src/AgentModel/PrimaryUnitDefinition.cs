/*
 * Defines a rate property whose unit type is volume, set when constructed; each instance it
 * creates for a StateValueList is a VolumeStatistic bound to this definition.
 */
using AgentStatistics;
using App.Expressions3;
using App.Facility;
using App.Model;
using Dorvetec.DorvetecEnums;

namespace AgentModel
{
    internal class PrimaryUnitDefinition : RateProperties
    {
        // Constructors

        public PrimaryUnitDefinition(string tag, bool isDefault, bool isReadOnly) : base(tag, isDefault, isReadOnly)
        {
            this.SetUnitType(UnitType.Volume);
        }

        // Instance methods

        public override StateValueProperty CreateInstance(StateValueList context)
        {
            return new VolumeStatistic(this, context);
        }
    }
}
