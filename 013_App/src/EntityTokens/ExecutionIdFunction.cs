/*
 * Zero-argument expression function ExecutionID that returns entity.C() as a double
 * ExpressionValue. FunctionTokenBase.Execute writes it over the entity's stack slot, and since no
 * arguments are consumed, stackPointer is unchanged.
 */
namespace EntityTokens {
    using App.Bindings;
    using App.Expressions;
    using App.Facility;
    using AutoCompleteProviders;
    using Engine;
    using Dorvetec.DorvetecEnums;
    using StepDefinitions;

    internal class ExecutionIdFunction : FunctionTokenBase {
        public ExecutionIdFunction(int maxArgumentParameterStackCount) : base(maxArgumentParameterStackCount) {
        }

        protected override string FunctionName => "ExecutionID";

        public override int NumberRequiredParameters => 0;

        protected override ExpressionValue GetValue(Entity2 entity, ExpressionValue dummyArgument, ObjectRunSpace dummyRunSpace, IRunSpaceContext tokenRunSpace, UnitType usedUnits, int displayPrecision, UnitConversionsSet unitConversions, IRuleReporter errorReporter) => (ExpressionValue)(double)entity.C();
    }
}
