/*
 * Creates a StateElement run space bound to this item for a given simulation context; the
 * constructor only forwards both arguments to the base class.
 */
namespace AgentModel
{
    class LevelRunSpaceFactory : App.Facility.ObjectItem
    {
        public LevelRunSpaceFactory(AccelerationGridObject modelEntity, App.Model.StateValueList modelQueueEntry)
            : base(modelEntity, modelQueueEntry) { }

        public override App.Model.StateRunSpace CreateStateRunSpace(App.Elements.ElementRunSpace stateSimulationContext)
        {
            return new App.Bindings.StateElement(this, stateSimulationContext);
        }
    }
}
