/*
 * Expression function SeizedResources.CapacitySeizedOf. It takes one element argument and returns
 * SeizureQueries.TotalUnitsFor that element over entity.N(), as a double. FunctionTokenBase
 * supplies the entity and the argument from the value stack.
 */
namespace App.Drawing {
    using App.Bindings;
    using App.Expressions;
    using App.Facility;
    using AutoCompleteProviders;
    using Containers;
    using SeizureQueries = global::Containers.SeizureQueries;
    using Engine;
    using Dorvetec.DorvetecEnums;
    using StepDefinitions;

    internal class CapacitySeizedOfFunction : FunctionTokenBase {
        public CapacitySeizedOfFunction(int maxArgumentParameterStackCount) : base(maxArgumentParameterStackCount) {
        }

        protected override string FunctionName => "SeizedResources.CapacitySeizedOf";

        public override int NumberRequiredParameters => 1;

        protected override ExpressionValue GetValue(Entity2 entity, ExpressionValue dummy, ObjectRunSpace dummyRunSpace, IRunSpaceContext tokenRunSpace, UnitType usedUnits, int displayPrecision, UnitConversionsSet unitConversions, IRuleReporter errorReporter) {
            // An argument that is not an ObjectRunSpace becomes null through the as-cast, and the
            // function then yields 0 without calling TotalUnitsFor.
            ObjectRunSpace resource = dummy.GetElement() as ObjectRunSpace;
            return (ExpressionValue)(resource == null ? 0.0 : (double)SeizureQueries.TotalUnitsFor(resource, entity.N()));
        }
    }
}
