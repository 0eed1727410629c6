/*
 * Expression function SeizedResources.AggregateEfficiency. It takes one numeric argument, turns it
 * into an AggregateEfficiencyType, and returns SeizureQueries.AggregateSeizures over entity.N()
 * for that type. FunctionTokenBase supplies the entity and the argument from the value stack.
 */
namespace App.Drawing {
    using App.Bindings;
    using App.Expressions;
    using App.Facility;
    using AutoCompleteProviders;
    using Containers;
    using SeizureQueries = global::Containers.SeizureQueries;
    using Engine;
    using Dorvetec.DorvetecEnums;
    using StepDefinitions;

    internal class AggregateEfficiencyFunction : FunctionTokenBase {
        public AggregateEfficiencyFunction(int maxArgumentParameterStackCount) : base(maxArgumentParameterStackCount) {
        }

        protected override string FunctionName => "SeizedResources.AggregateEfficiency";

        public override int NumberRequiredParameters => 1;

        protected override ExpressionValue GetValue(Entity2 entity, ExpressionValue dummy, ObjectRunSpace dummyRunSpace, IRunSpaceContext tokenRunSpace, UnitType usedUnits, int displayPrecision, UnitConversionsSet unitConversions, IRuleReporter errorReporter) {
            // The int cast truncates toward zero before the enum cast, so 2.9 selects the member
            // whose value is 2.
            AggregateEfficiencyType type = (AggregateEfficiencyType)(int)dummy.GetNumber();
            return (ExpressionValue)SeizureQueries.AggregateSeizures(entity.N(), type);
        }
    }
}
