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
	// SchedNextChange function returns the start time in the atTime parameter of a schedule value
	// after that specified by the atTime parameter. If the value is at an index greater than the
	// number of values, then an infinite number is returned.
	internal class ScheduleUnitLookupFunction : App.Expressions.ScheduleFunctionBase
	{
		public ScheduleUnitLookupFunction(int textPos) : base(textPos) { }

		protected override string Keyword { get { return PropertyNames.TimeOfNextValueName; } }

		public override int NumberRequiredParameters { get { return 1; } }

		protected override ExpressionValue GetValue(Schedule2 schedule, double p0, double p1, UnitType cycleUnitType,
			int baseTimeUnit, UnitConversionsSet unitConversions)
		{
			// The time is converted from the cycle unit to the base unit for the schedule query.
			// The result is converted back to the cycle unit.
			double simTime = UnitConverter.A(cycleUnitType, baseTimeUnit, unitConversions, p0);
			return (ExpressionValue)UnitConverter.ConvertFromBase(cycleUnitType, baseTimeUnit, unitConversions, schedule.GetNextChangeTime(simTime));
		}
	}
}
