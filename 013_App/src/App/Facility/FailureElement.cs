/*
 * Holds a Failure instance's two process references and makes a TokenWaitBehavior as its run
 * space. The references are filled only by BindPropertyInstanceReferences, so the getters return
 * null until binding has run.
 */
namespace App.Facility
{
    using AddInRegistry;
    using App.Elements;
    using Dorvetec.DorvetecEnums;
    using System.Runtime.CompilerServices;

    internal class FailureElement : Element
    {
        private ObjectReferenceProperty failureProcess;
        private ObjectReferenceProperty repairProcess;

        [SpecialName]
        public ObjectReferenceProperty GetFailureProcess() => 
            this.failureProcess;

        [SpecialName]
        private void SetFailureProcess(ObjectReferenceProperty value)
        {
            this.failureProcess = value;
        }

        [SpecialName]
        public ObjectReferenceProperty GetRepairProcess() => 
            this.repairProcess;

        [SpecialName]
        private void SetRepairProcess(ObjectReferenceProperty value)
        {
            this.repairProcess = value;
        }

        public FailureElement(FailureDefinition definition, string name, ElementScope scope) : base(definition, name, scope)
        {
        }

        /// <summary>
        /// Takes the index left after the base class has bound its own slots, casts the next two
        /// slots to the failure and repair references, and returns the index past them. For
        /// example, if base returns 5, slot 5 becomes the failure process, slot 6 the repair
        /// process, and 7 is returned.
        /// </summary>
        protected override int BindPropertyInstanceReferences(int index)
        {
            index = base.BindPropertyInstanceReferences(index);
            int failureIndex = index;
            index = failureIndex + 1;
            this.SetFailureProcess((ObjectReferenceProperty) this.propertyGroup[failureIndex]);
            int repairIndex = index;
            index = repairIndex + 1;
            this.SetRepairProcess((ObjectReferenceProperty) this.propertyGroup[repairIndex]);
            return index;
        }

        public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parent, SimulationRun run) => 
            new TokenWaitBehavior(parent, run, this);

        public override int IconIndex =>
            2;
    }
}
