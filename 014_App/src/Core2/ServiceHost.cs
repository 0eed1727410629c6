/*
 * Declares an internal subclass of App.Elements.ElementRunSpace that adds no members of its own.
 */
using ModelObject = App.Elements.Element;
using App.Resolving;
using ElementOwner = AddInRegistry.SimulationRun;
using Dorvetec;
using EvaluationResult = App.Elements.ElementRunSpace;
using Destination = App.Facility.ObjectRunSpace;
namespace Core2 {
    internal class ServiceHost : EvaluationResult {
        /// <summary>
        /// Hands all three arguments to the base constructor unchanged, with no checks or extra
        /// setup.
        /// </summary>
        public ServiceHost(Destination destination, ElementOwner owner, ModelObject modelObject) : base(destination, owner, modelObject) {
        }
    }
}
