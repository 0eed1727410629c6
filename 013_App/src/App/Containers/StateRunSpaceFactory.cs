/*
 * Subclasses the base run-space factory, passing its element and context through unchanged, and
 * overrides only how state run spaces are created.
 */
namespace App.Containers
{
    internal class StateRunSpaceFactory : global::AgentModel.LevelRunSpaceFactory
    {
        public StateRunSpaceFactory(global::App.Containers.PoseElement element, global::App.Model.StateValueList context) : base(element, context)
        {
        }

        public override global::App.Model.StateRunSpace CreateStateRunSpace(global::App.Elements.ElementRunSpace element)
        {
            // Each call returns a new scalar element that receives this factory and the given
            // element run space.
            return new global::AgentStatistics.ScalarElement(this, element);
        }
    }
}
