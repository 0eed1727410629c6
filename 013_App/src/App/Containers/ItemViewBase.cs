using AgentModel;
using Commands;

namespace App.Containers
{
    /// <summary>
    /// Base class for all project item sets.
    /// </summary>
    internal abstract class ItemViewBase : ExperimentViewItem
    {
        /// <summary>
        /// The type of each item (as known to IItemDescriptor) that this item set contains.
        /// </summary>
        public override ViewContainerLayout ItemType
        {
            // Every item set reports Option3 as its item type, the same value as ItemPaneBase.
            get { return ViewContainerLayout.Option3; }
        }

        /// <summary>
        /// Constructor for an item set.
        /// </summary>
        public ItemViewBase(ExperimentViewItem owner)
            : base(owner)
        {
        }
    }
}
