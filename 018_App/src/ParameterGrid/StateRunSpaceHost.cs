/*
 * Defines a grid state instance that, when asked for a run space, builds one from the
 * Notifications namespace tied to itself.
 */
namespace ParameterGrid
{
    internal class StateRunSpaceHost : o.StateInstanceBase, GridData.IGridItemPropertyProvider
    {
        public StateRunSpaceHost(o.EnabledPropertyDefinition definition,
            Statistics.ParameterContext context) : base(definition, context) { }

        /// <summary>
        /// Each call returns a new object holding this instance and the given element run space.
        /// </summary>
        public override global::App.Model.StateRunSpace CreateStateRunSpace(global::App.Elements.ElementRunSpace runSpace) { return new Notifications.StateRunSpace(this, runSpace); }
    }
}
