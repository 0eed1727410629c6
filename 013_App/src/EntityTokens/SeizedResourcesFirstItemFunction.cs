/*
 * Zero-argument expression function SeizedResources.FirstItem. It returns the target resource of
 * the first seizure in entity.N(), wrapped as an element ExpressionValue. Scope is built from the
 * FacilityModel definition for receiverType, which is given at construction.
 */
namespace EntityTokens {
    using AgentStatistics;
    using App.Bindings;
    using App.Elements;
    using App.Expressions;
    using App.Facility;
    using AutoCompleteProviders;
    using Containers;
    using Engine;
    using Dorvetec.DorvetecEnums;
    using StepDefinitions;
    using System.Collections.Generic;

    internal class SeizedResourcesFirstItemFunction : FunctionTokenBase {
        private readonly ModelContext receiverType;

        public SeizedResourcesFirstItemFunction(int maxArgumentParameterStackCount, ModelContext receiverType) : base(maxArgumentParameterStackCount) => this.receiverType = receiverType;

        protected override string FunctionName => "SeizedResources.FirstItem";

        public override int NumberRequiredParameters => 0;

        public override EvalCursor Scope => EvalCursor.FromSourceNode((ElementDefinitionBase)FacilityModel.Get(this.receiverType));

        protected override ExpressionValue GetValue(Entity2 entity, ExpressionValue dummyArgument, ObjectRunSpace dummyRunSpace, IRunSpaceContext tokenRunSpace, UnitType usedUnits, int displayPrecision, UnitConversionsSet unitConversions, IRuleReporter errorReporter) {
            List<ResourceSeizure> seizedResources = entity.N();
            // Only element 0 is read. A null or empty list gives an ExpressionValue built from a
            // null element, so no error is reported.
            return new ExpressionValue((ElementRunSpace)(seizedResources != null && seizedResources.Count > 0 ? seizedResources[0].TargetResource(): null));
        }
    }
}
