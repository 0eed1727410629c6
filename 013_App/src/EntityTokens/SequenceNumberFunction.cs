/*
 * Zero-argument expression function SequenceNumber that returns entity.b() converted to its string
 * form, so the result is text rather than a number. FunctionTokenBase.Execute puts it in the
 * entity's stack slot.
 */
namespace EntityTokens {
    using App.Bindings;
    using App.Expressions;
    using App.Facility;
    using AutoCompleteProviders;
    using Engine;
    using Dorvetec.DorvetecEnums;
    using StepDefinitions;

    internal class SequenceNumberFunction : FunctionTokenBase {
        public SequenceNumberFunction(int maxArgumentParameterStackCount) : base(maxArgumentParameterStackCount) {
        }

        protected override string FunctionName => "SequenceNumber";

        public override int NumberRequiredParameters => 0;

        protected override ExpressionValue GetValue(Entity2 entity, ExpressionValue dummyArgument, ObjectRunSpace dummyRunSpace, IRunSpaceContext tokenRunSpace, UnitType usedUnits, int displayPrecision, UnitConversionsSet unitConversions, IRuleReporter errorReporter) => entity.b().ToString();
    }
}
