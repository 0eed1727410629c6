/*
 * Zero-argument expression function SeizedResources.NumberItems that returns the count of
 * entity.N() as a double. SeizedResources computes the same value.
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

    internal class SeizedResourcesNumberItemsFunction : FunctionTokenBase {
        public SeizedResourcesNumberItemsFunction(int maxArgumentParameterStackCount) : base(maxArgumentParameterStackCount) {
        }

        protected override string FunctionName => "SeizedResources.NumberItems";

        public override int NumberRequiredParameters => 0;

        protected override ExpressionValue GetValue(Entity2 entity, ExpressionValue dummyArgument, ObjectRunSpace dummyRunSpace, IRunSpaceContext tokenRunSpace, UnitType usedUnits, int displayPrecision, UnitConversionsSet unitConversions, IRuleReporter errorReporter) {
            List<ResourceSeizure> seizedResources = entity.N();
            // A null list is reported as 0.0, so an entity without a list yields zero rather than
            // an error.
            return (ExpressionValue)(seizedResources == null ? 0.0 : (double)seizedResources.Count);
        }
    }
}
