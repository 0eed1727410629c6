/*
 * Abstract base for the view hosts and containers, built under a parent ExperimentViewItem that
 * may be null and reporting ViewContainerLayout.Option0 as its item type.
 */
using AgentModel;
using Commands;

namespace App.Gauges {
    internal abstract class ViewHostBase : ExperimentViewItem {
        public override ViewContainerLayout ItemType {
            get {
                return ViewContainerLayout.Option0;
            }
        }

        public ViewHostBase(ExperimentViewItem parent) : base(parent) {
        }

        // The child views under the name callers use.
        public System.Collections.Generic.List<ExperimentViewItem> g() => GetChildViews();
    }
}
