/*
 * One-argument expression function SeizedResources.ItemAtIndex. It returns the target resource at
 * a one-based position in entity.N(). Out-of-range positions yield
 * ExpressionValue.ElementReferenceValue, and an error is reported only when the run-space context
 * has index range errors enabled. Scope comes from the FacilityModel definition for receiverType.
 */
namespace EntityTokens {
    using AddInContexts;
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

    internal class SeizedResourcesItemAtIndexFunction : FunctionTokenBase {
        private readonly ModelContext receiverType;

        public SeizedResourcesItemAtIndexFunction(int maxArgumentParameterStackCount, ModelContext receiverType) : base(maxArgumentParameterStackCount) => this.receiverType = receiverType;

        protected override string FunctionName => "SeizedResources.ItemAtIndex";

        public override int NumberRequiredParameters => 1;

        public override EvalCursor Scope => EvalCursor.FromSourceNode((ElementDefinitionBase)FacilityModel.Get(this.receiverType));

        protected override ExpressionValue GetValue(Entity2 entity, ExpressionValue dummy, ObjectRunSpace dummyRunSpace, IRunSpaceContext tokenRunSpace, UnitType usedUnits, int displayPrecision, UnitConversionsSet unitConversions, IRuleReporter errorReporter) {
            // The cast truncates toward zero, so 2.9 is treated as 2.
            int index = (int)dummy.GetNumber();
            List<ResourceSeizure> seizedResources = entity.N();
            // With three seizures, indexes 1 to 3 pass; an index of 0 or 4, or a null list, takes
            // the out-of-range branch.
            if (seizedResources == null || seizedResources.Count < index || index < 1) {
                if (((ElementRunSpace)dummyRunSpace).GetRunSpaceContext().IsIndexRangeErrorThrown()) {
                    errorReporter.ReportError(string.Format(ResourceStrings.MV(), (object)"SeizedResources.ItemAtIndex"), tokenRunSpace, dummyRunSpace, null);
                }
                return ExpressionValue.ElementReferenceValue;
            }
            // The one-based index is shifted down by one, so index 1 reads element 0.
            return (ExpressionValue)seizedResources[index - 1].TargetResource();
        }
    }
}
