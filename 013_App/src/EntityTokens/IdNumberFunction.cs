/*
 * Zero-argument expression function IDNumber that returns entity.B() as a double ExpressionValue.
 * FunctionTokenBase.Execute writes it over the entity slot, and with no parameters stackPointer is
 * left where it was.
 */
namespace EntityTokens {
    using App.Bindings;
    using App.Expressions;
    using App.Facility;
    using AutoCompleteProviders;
    using Engine;
    using Dorvetec.DorvetecEnums;
    using StepDefinitions;

    internal class IdNumberFunction : FunctionTokenBase {
        public IdNumberFunction(int maxArgumentParameterStackCount) : base(maxArgumentParameterStackCount) {
        }

        protected override string FunctionName => "IDNumber";

        public override int NumberRequiredParameters => 0;

        protected override ExpressionValue GetValue(Entity2 entity, ExpressionValue dummyArgument, ObjectRunSpace dummyRunSpace, IRunSpaceContext tokenRunSpace, UnitType usedUnits, int displayPrecision, UnitConversionsSet unitConversions, IRuleReporter errorReporter) => (ExpressionValue)(double)entity.B();
    }
}
