/*
 * Accepts only a blank name, and returns the resolved location when its target is an
 * ElementVariable whose CM() is false. Candidates come from VariableNameHarvester without child
 * objects.
 */
using AgentStatistics;
using s;

namespace Harvesting
{
    internal class VariableValueSelector : Numeric.ValueSelector
    {
        protected override string GetName(object y) => (y as W.ElementVariable)?.Name;
        protected override object FindByName(ModelContext y, string z)
        {
            // VariableNameHarvester applies the same CM() test, so the variables it lists are ones
            // this check can accept.
            if (string.IsNullOrWhiteSpace(z) && (Localization().a().alx is W.ElementVariable variable) && !variable.CM())
            {
                return Localization().a();
            }
            return null;
        }

        protected override Numeric.NameHarvester ReferenceHarvester => new VariableNameHarvester();

        protected override bool ShowChildrenInPossibleValues => false;
    }
}
