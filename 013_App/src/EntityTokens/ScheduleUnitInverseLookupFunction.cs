/*
 * One-operand schedule function. The operand passes through UnitConverter.A before
 * GetTimeToNextChange, and that result goes back through ConvertFromBase with the same cycle-unit
 * arguments. The value replaces the schedule, and tos drops by one.
 */
using App.Elements;
using Engine;
using App.Bindings;
using Parsing;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Csv;
using AutoCompleteProviders;

namespace EntityTokens
{
	internal class ScheduleUnitInverseLookupFunction : App.Expressions.ScheduleFunctionBase
	{
		public ScheduleUnitInverseLookupFunction(int textPos) : base(textPos) { }

		protected override string Keyword { get { return PropertyNames.TimeUntilNextValueName; } }

		public override int NumberRequiredParameters { get { return 1; } }

		protected override ExpressionValue GetValue(Schedule2 schedule, double p0, double p1, UnitType cycleUnitType,
			int baseTimeUnit, UnitConversionsSet unitConversions)
		{
			double simTime = UnitConverter.A(cycleUnitType, baseTimeUnit, unitConversions, p0);
			return (ExpressionValue)UnitConverter.ConvertFromBase(cycleUnitType, baseTimeUnit, unitConversions, schedule.GetTimeToNextChange(simTime));
		}
	}
}
