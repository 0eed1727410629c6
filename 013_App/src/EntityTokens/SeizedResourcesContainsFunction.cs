/*
 * One-argument expression function SeizedResources.Contains. It yields 1.0 when
 * SeizureQueries.IndexOfTarget finds the argument element in entity.N(), and 0.0 otherwise.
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

    internal class SeizedResourcesContainsFunction : FunctionTokenBase {
        public SeizedResourcesContainsFunction(int maxArgumentParameterStackCount) : base(maxArgumentParameterStackCount) {
        }

        protected override string FunctionName => "SeizedResources.Contains";

        public override int NumberRequiredParameters => 1;

        protected override ExpressionValue GetValue(Entity2 entity, ExpressionValue dummy, ObjectRunSpace dummyRunSpace, IRunSpaceContext tokenRunSpace, UnitType usedUnits, int displayPrecision, UnitConversionsSet unitConversions, IRuleReporter errorReporter) {
            ObjectRunSpace item = dummy.GetElement() as ObjectRunSpace;
            // An argument that is not an ObjectRunSpace short-circuits to 0 without any search;
            // any index of zero or more counts as found.
            return (ExpressionValue)(double)(item != null && SeizureQueries.IndexOfTarget(item, entity.N()) >= 0 ? 1 : 0);
        }
    }
}
