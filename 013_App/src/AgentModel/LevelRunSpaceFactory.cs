namespace AgentModel
{
    class LevelRunSpaceFactory : App.Facility.ObjectItem
    {
        public LevelRunSpaceFactory(AccelerationGridObject modelEntity, AgentStatistics.ModelContext modelQueueEntry)
            : base(modelEntity, modelQueueEntry) { }

        public override App.Model.StateRunSpace CreateStateRunSpace(App.Elements.ElementRunSpace stateSimulationContext)
        {
            return new App.Bindings.StateElement(this, stateSimulationContext);
        }
    }
}
