/*
 * Zero-argument expression function AssociatedObject. It returns entity.A().B() for the entity
 * that FunctionTokenBase reads from the value stack. Its Scope is built from the FacilityModel
 * definition found for receiverType, which is given at construction.
 */
namespace EntityTokens {
    using AgentStatistics;
    using App.Bindings;
    using App.Elements;
    using App.Expressions;
    using App.Facility;
    using AutoCompleteProviders;
    using Engine;
    using Dorvetec.DorvetecEnums;
    using StepDefinitions;

    internal class AssociatedObjectFunction : FunctionTokenBase {
        private readonly ModelContext receiverType;

        public AssociatedObjectFunction(int maxArgumentParameterStackCount, ModelContext receiverType) : base(maxArgumentParameterStackCount) => this.receiverType = receiverType;

        protected override string FunctionName => "AssociatedObject";

        public override int NumberRequiredParameters => 0;

        /// <summary>
        /// Scope is recomputed on every read, so FacilityModel.Get looks up receiverType each time.
        /// </summary>
        public override EvalCursor Scope => EvalCursor.FromSourceNode((ElementDefinitionBase)FacilityModel.Get(this.receiverType));

        protected override ExpressionValue GetValue(Entity2 entity, ExpressionValue dummyArgument, ObjectRunSpace dummyRunSpace, IRunSpaceContext tokenRunSpace, UnitType usedUnits, int displayPrecision, UnitConversionsSet unitConversions, IRuleReporter errorReporter) => entity.A().B();
    }
}
