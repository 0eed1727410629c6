/*
 * Zero-argument expression function Name that returns the value of entity.c() directly.
 * FunctionTokenBase.Execute puts it in the entity's stack slot, and since no arguments are
 * consumed, stackPointer is unchanged.
 */
namespace EntityTokens {
    using App.Bindings;
    using App.Expressions;
    using App.Facility;
    using AutoCompleteProviders;
    using Engine;
    using Dorvetec.DorvetecEnums;
    using StepDefinitions;

    internal class NameFunction : FunctionTokenBase {
        public NameFunction(int maxArgumentParameterStackCount) : base(maxArgumentParameterStackCount) {
        }

        protected override string FunctionName => "Name";

        public override int NumberRequiredParameters => 0;

        protected override ExpressionValue GetValue(Entity2 entity, ExpressionValue dummyArgument, ObjectRunSpace dummyRunSpace, IRunSpaceContext tokenRunSpace, UnitType usedUnits, int displayPrecision, UnitConversionsSet unitConversions, IRuleReporter errorReporter) => entity.c();
    }
}
