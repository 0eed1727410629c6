/*
 * Zero-argument expression function PrimaryToken that returns entity.GetPrimaryToken() for the
 * entity FunctionTokenBase reads from the value stack. Its Scope comes from the definition that
 * TokenDefinition.Resolve gives for receiverType, which is supplied at construction.
 */
namespace EntityTokens {
    using AgentStatistics;
    using App.Bindings;
    using App.Elements;
    using App.Expressions;
    using App.Facility;
    using App.Tokens;
    using AutoCompleteProviders;
    using Engine;
    using Dorvetec.DorvetecEnums;
    using StepDefinitions;

    internal class PrimaryTokenFunction : FunctionTokenBase {
        private readonly ModelContext receiverType;

        public PrimaryTokenFunction(int maxArgumentParameterStackCount, ModelContext receiverType) : base(maxArgumentParameterStackCount) => this.receiverType = receiverType;

        protected override string FunctionName => "PrimaryToken";

        public override int NumberRequiredParameters => 0;

        /// <summary>
        /// Unlike the FacilityModel-based functions, this scope comes from TokenDefinition.Resolve,
        /// which is evaluated again on every read.
        /// </summary>
        public override EvalCursor Scope => EvalCursor.FromSourceNode((ElementDefinitionBase)TokenDefinition.Resolve(this.receiverType));

        protected override ExpressionValue GetValue(Entity2 entity, ExpressionValue dummyArgument, ObjectRunSpace dummyRunSpace, IRunSpaceContext tokenRunSpace, UnitType usedUnits, int displayPrecision, UnitConversionsSet unitConversions, IRuleReporter errorReporter) => entity.GetPrimaryToken();
    }
}
