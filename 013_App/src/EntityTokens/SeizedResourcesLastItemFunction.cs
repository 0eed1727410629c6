/*
 * Zero-argument expression function SeizedResources.LastItem. It returns the target resource of
 * the final seizure in entity.N(), wrapped as an element ExpressionValue. Scope is built from the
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

    internal class SeizedResourcesLastItemFunction : FunctionTokenBase {
        private readonly ModelContext receiverType;

        public SeizedResourcesLastItemFunction(int maxArgumentParameterStackCount, ModelContext receiverType) : base(maxArgumentParameterStackCount) => this.receiverType = receiverType;

        protected override string FunctionName => "SeizedResources.LastItem";

        public override int NumberRequiredParameters => 0;

        public override EvalCursor Scope => EvalCursor.FromSourceNode((ElementDefinitionBase)FacilityModel.Get(this.receiverType));

        protected override ExpressionValue GetValue(Entity2 entity, ExpressionValue dummyArgument, ObjectRunSpace dummyRunSpace, IRunSpaceContext tokenRunSpace, UnitType usedUnits, int displayPrecision, UnitConversionsSet unitConversions, IRuleReporter errorReporter) {
            List<ResourceSeizure> seizedResources = entity.N();
            // Reads index Count - 1, so a list of four returns element 3; a null or empty list
            // gives an ExpressionValue built from a null element instead of reporting an error.
            return new ExpressionValue((ElementRunSpace)(seizedResources != null && seizedResources.Count > 0 ? seizedResources[seizedResources.Count - 1].TargetResource() : null));
        }
    }
}
