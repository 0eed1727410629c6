/*
 * Zero-argument expression function SeizedResources that returns, as a double, how many seizures
 * entity.N() holds. It computes the same value as SeizedResources.NumberItems.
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
    using System.Collections.Generic;

    internal class SeizedResourcesFunction : FunctionTokenBase {
        public SeizedResourcesFunction(int maxArgumentParameterStackCount) : base(maxArgumentParameterStackCount) {
        }

        protected override string FunctionName => "SeizedResources";

        public override int NumberRequiredParameters => 0;

        protected override ExpressionValue GetValue(Entity2 entity, ExpressionValue dummyArgument, ObjectRunSpace dummyRunSpace, IRunSpaceContext tokenRunSpace, UnitType usedUnits, int displayPrecision, UnitConversionsSet unitConversions, IRuleReporter errorReporter) {
            List<ResourceSeizure> seizedResources = entity.N();
            // A null list gives 0.0, the same result as an empty one.
            return (ExpressionValue)(seizedResources == null ? 0.0: (double)seizedResources.Count);
        }
    }
}
