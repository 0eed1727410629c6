/*
 * Zero-argument expression function TimeStarted. It takes entity.J() and converts it from base
 * units into usedUnits at displayPrecision through UnitConverter.ConvertFromBase. TimeInProcess
 * subtracts this same entity.J() value from the time source.
 */
namespace EntityTokens {
    using App.Bindings;
    using App.Expressions;
    using App.Facility;
    using AutoCompleteProviders;
    using Csv;
    using Engine;
    using Dorvetec.DorvetecEnums;
    using StepDefinitions;

    internal class TimeStartedFunction : FunctionTokenBase {
        public TimeStartedFunction(int maxArgumentParameterStackCount) : base(maxArgumentParameterStackCount) {
        }

        protected override string FunctionName => "TimeStarted";

        public override int NumberRequiredParameters => 0;

        protected override ExpressionValue GetValue(Entity2 entity, ExpressionValue dummyArgument, ObjectRunSpace dummyRunSpace, IRunSpaceContext tokenRunSpace, UnitType usedUnits, int displayPrecision, UnitConversionsSet unitConversions, IRuleReporter errorReporter) => (ExpressionValue)UnitConverter.ConvertFromBase(usedUnits, displayPrecision, (IUnitFilterSource)unitConversions, entity.J());
    }
}
