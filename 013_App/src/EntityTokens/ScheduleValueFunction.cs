/*
 * Takes no operands and renders as the bare keyword. Because ErrorOnNullSchedule is false, a
 * missing schedule is not reported: GetValue receives null, and the value built from
 * schedule?.Name() replaces the schedule in place while tos stays unchanged.
 */
using System.Diagnostics.CodeAnalysis;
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
	// Returns the name of the schedule, or no name if there is no schedule.
	internal class ScheduleValueFunction : App.Expressions.ScheduleFunctionBase
	{
		public ScheduleValueFunction(int textPos) : base(textPos) { }

		protected override string Keyword { get { return PropertyNames.NameName; } }

		public override int NumberRequiredParameters { get { return 0; } }

		protected override bool ErrorOnNullSchedule { get { return false; } }

		protected override ExpressionValue GetValue([AllowNull] Schedule2 schedule, double p0, double p1, UnitType cycleUnitType,
			int baseTimeUnit, UnitConversionsSet unitConversions)
		{
			return new ExpressionValue(schedule?.Name());
		}
	}
}
