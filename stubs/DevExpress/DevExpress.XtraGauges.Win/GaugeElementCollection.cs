// Stand-in for the gauge library's element lists of a gauge (scales, range bars): a scale added to a gauge draws in its bounds.
using System.Collections.ObjectModel;
using DevExpress.XtraGauges.Core.Model;

namespace DevExpress.XtraGauges.Win
{
    public class GaugeElementCollection<T> : Collection<T>
    {
        private readonly BaseGauge owner;

        internal GaugeElementCollection(BaseGauge owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            if (item is ScaleBase scale)
                scale.Bounds = () => owner.Bounds;
            base.InsertItem(index, item);
        }
    }
}
