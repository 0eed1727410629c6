/*
 * Zero-argument expression function TimeInProcess. It subtracts entity.J() from the d() value of
 * the run space's time source, then converts the difference from base units into usedUnits at
 * displayPrecision. Unlike the other functions, it reads dummyRunSpace, the object run space
 * passed into Execute.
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

    internal class TimeInProcessFunction : FunctionTokenBase {
        public TimeInProcessFunction(int maxArgumentParameterStackCount) : base(maxArgumentParameterStackCount) {
        }

        protected override string FunctionName => "TimeInProcess";

        public override int NumberRequiredParameters => 0;

        protected override ExpressionValue GetValue(Entity2 entity, ExpressionValue dummyArgument, ObjectRunSpace dummyRunSpace, IRunSpaceContext tokenRunSpace, UnitType usedUnits, int displayPrecision, UnitConversionsSet unitConversions, IRuleReporter errorReporter) => (ExpressionValue)UnitConverter.ConvertFromBase(usedUnits, displayPrecision, (IUnitFilterSource)unitConversions, dummyRunSpace.GetTimeSource().d() - entity.J());
    }
}
