using App.Drawing;
using Commands;

namespace AgentModel
{
    /// <summary>
    /// Base class for the panes that hold a set of project items.
    /// </summary>
    internal abstract class ItemPaneBase : ItemBase
    {
        /// <summary>
        /// Constructor for an item pane.
        /// </summary>
        public ItemPaneBase(ExperimentViewItem owner)
            : base(owner)
        {
        }

        /// <summary>
        /// The type of each item that this pane contains.
        /// </summary>
        public override ViewContainerLayout ItemType
        {
            // Every item pane reports Option3 as its item type.
            get { return ViewContainerLayout.Option3; }
        }
    }
}
