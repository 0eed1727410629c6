/*
 * Looks named properties up through bj().a, and GetName reads their Name. Candidates come from
 * NamedItemHarvester at the container's own level only, because child objects are left out of the
 * possible values.
 */
using AgentStatistics;
using s;

namespace Harvesting
{
    internal class PropertyNameSelector : Numeric.ValueSelector
    {
        protected override string GetName(object y) => ((App.Entities.NamedProperty)y).Name;
        protected override object FindByName(ModelContext y, string z) => y.bj().a(z);

        protected override Numeric.NameHarvester ReferenceHarvester => new NamedItemHarvester();

        protected override bool ShowChildrenInPossibleValues => false;
    }
}
