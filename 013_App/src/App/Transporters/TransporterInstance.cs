/*
 * Holds one transporter in the model. It binds the three transporter expression properties after
 * the inherited ones, and creates a TransporterRunSpace for a simulation run. The plain element
 * run space gets no run-space manager, while CreateDynamicRunSpace passes its manager through.
 */
using AddInRegistry;
using AgentModel;
using AgentStatistics;
using App.Containers;
using App.Elements;
using App.Facility;
using App.Memory;
using App.Storage;
using Dorvetec;
using Dorvetec.DorvetecEnums;

namespace App.Transporters
{
    internal class TransporterInstance : VolumetricEntityElement
    {
        // =================================================================================================
        private ExpressionProperty initialRideCapacity;
        private ExpressionProperty transportCostPerRider;
        private ExpressionProperty transportCostRate;
        /// <summary>
        /// These hide inherited members of the same names and return the transporter's own
        /// properties. ParentCostCenterProperty gives InitialRideCapacity, InitialCostProperty
        /// gives TransportCostPerRider, and InitialCostRateProperty gives TransportCostRate.
        /// </summary>
        public new ExpressionProperty ParentCostCenterProperty() => initialRideCapacity;
        public new ExpressionProperty InitialCostProperty() => transportCostPerRider;
        public new ExpressionProperty InitialCostRateProperty() => transportCostRate;

        // =================================================================================================
        public TransporterInstance (TransporterDefinition parentDefinitionObject, string uniqueInstanceKey, ElementScope elementScope) : base(parentDefinitionObject, uniqueInstanceKey, elementScope)
        {
        }
        protected override int BindPropertyInstanceReferences (int nextIndex)
        {
            // The base binding consumes the first indices and returns the next free one. The three
            // properties are then read in the order TransporterDefinition.DefineSchema adds them,
            // and the advanced index is returned for any subclass. For example, if the base
            // returns 12, indices 12 to 14 are read and 15 is returned.
            nextIndex = base.BindPropertyInstanceReferences (nextIndex);

            initialRideCapacity = (ExpressionProperty)this.propertyGroup[nextIndex++];
            transportCostPerRider = (ExpressionProperty)this.propertyGroup[nextIndex++];
            transportCostRate = (ExpressionProperty)this.propertyGroup[nextIndex++];
            return nextIndex;
        }
        public override ElementRunSpace CreateElementRunSpace (ObjectRunSpace parentObject, SimulationRun run)
        {
            return new TransporterRunSpace(parentObject, run, this, null);
        }
        public override Agent2 CreateDynamicRunSpace (ObjectRunSpace parentObject, SimulationRun run, RunSpaceManager manager)
        {
            return new TransporterRunSpace(parentObject, run, this, manager);
        }
        public override AutoCompleteChoiceType AutoCompleteChoiceType => AutoCompleteChoiceType.TransporterTypeInstance;
        public override ColorIndex AutoCompleteChoiceIconIndex => ColorIndex.Member10;
    }
}
