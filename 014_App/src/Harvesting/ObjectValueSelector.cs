/*
 * Looks names up with bJ().D and keeps only TItem matches. GetName reads the item's Name, and
 * candidates come from ObjectTypeHarvester.
 */
using AgentStatistics;
using s;

namespace Harvesting
{
    public class ObjectValueSelector<TItem> : Numeric.ValueSelector where TItem : ModelItemBase
    {
        protected override string GetName(object y) => ((ModelItemBase)y).Name;
        protected override object FindByName(ModelContext y, string z) => y.bJ().D(z) as TItem;

        protected override Numeric.NameHarvester ReferenceHarvester => new ObjectTypeHarvester<TItem>();
    }
}
