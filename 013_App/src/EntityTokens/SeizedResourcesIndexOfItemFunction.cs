/*
 * One-argument expression function SeizedResources.IndexOfItem. It reports the argument's position
 * among the seizure targets in entity.N() as a one-based number.
 */
namespace EntityTokens {
    using App.Bindings;
    using App.Expressions;
    using App.Facility;
    using AutoCompleteProviders;
    using Containers;
    using Engine;
    using Dorvetec.DorvetecEnums;
    using StepDefinitions;

    internal class SeizedResourcesIndexOfItemFunction : FunctionTokenBase {
        public SeizedResourcesIndexOfItemFunction(int maxArgumentParameterStackCount) : base(maxArgumentParameterStackCount) {
        }

        protected override string FunctionName => "SeizedResources.IndexOfItem";

        public override int NumberRequiredParameters => 1;

        protected override ExpressionValue GetValue(Entity2 entity, ExpressionValue dummy, ObjectRunSpace dummyRunSpace, IRunSpaceContext tokenRunSpace, UnitType usedUnits, int displayPrecision, UnitConversionsSet unitConversions, IRuleReporter errorReporter) {
            ObjectRunSpace resource = dummy.GetElement() as ObjectRunSpace;
            // The result is one more than IndexOfTarget, so a zero-based hit at 2 returns 3; an
            // argument that is not an ObjectRunSpace returns 0.0 without any search.
            return (ExpressionValue)(resource == null ? 0.0 : (double)(1 + SeizureQueries.IndexOfTarget(resource, entity.N())));
        }
    }
}
