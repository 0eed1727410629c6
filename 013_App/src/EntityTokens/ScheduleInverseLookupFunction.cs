/*
 * One-operand schedule function. ScheduleFunctionBase.Execute passes the operand as p0,
 * GetNextValue's result replaces the schedule slot, and tos drops by one.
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
	internal class ScheduleInverseLookupFunction : App.Expressions.ScheduleFunctionBase
	{
		public ScheduleInverseLookupFunction(int textPos) : base(textPos) { }

		protected override string Keyword { get { return PropertyNames.NextValueName; } }

		public override int NumberRequiredParameters { get { return 1; } }

		protected override ExpressionValue GetValue(Schedule2 schedule, double p0, double p1, UnitType cycleUnitType,
			int baseTimeUnit, UnitConversionsSet unitConversions)
		{
			return (ExpressionValue)schedule.GetNextValue(p0);
		}
	}
}
