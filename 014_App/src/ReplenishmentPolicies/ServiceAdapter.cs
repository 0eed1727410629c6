/*
 * Defines ServiceAdapter, a subclass of the aliased EvaluationResult type that adds no members or
 * behavior of its own.
 */
using ElementOwner = AddInRegistry.SimulationRun;
using Dorvetec;
using EvaluationResult = App.Elements.ElementRunSpace;
using Destination = App.Facility.ObjectRunSpace;
using ModelObject = App.Elements.Element;

namespace ReplenishmentPolicies {
    internal class ServiceAdapter : EvaluationResult {
        /// <summary>
        /// The base constructor gets all three arguments in the same order and unchanged.
        /// </summary>
        public ServiceAdapter(Destination destination, ElementOwner owner, ModelObject modelObject) : base(destination, owner, modelObject) {
        }
    }
}
