using Commands;

namespace AgentModel
{
    /// <summary>
    /// A view inside a container: each kind makes its own window through the container's factory.
    /// </summary>
    internal abstract class ItemBase : ExperimentViewItem
    {
        protected ItemBase(ExperimentViewItem parent) : base(parent)
        {
        }

        protected override string ViewDescription => null;

        protected abstract override object CreateViewUsing(IViewFactory factory);
    }
}
