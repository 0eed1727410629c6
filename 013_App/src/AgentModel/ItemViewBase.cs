/*
 * Abstract base for view items built under an ExperimentViewItem parent, reporting
 * ViewContainerLayout.Option0 as their item type.
 */
using App.Drawing;
using Commands;

namespace AgentModel {
    internal abstract class ItemViewBase : ItemBase {
        public ItemViewBase(ExperimentViewItem parent) : base(parent) {
        }

        public override ViewContainerLayout ItemType {
            get {
                return ViewContainerLayout.Option0;
            }
        }
    }
}
