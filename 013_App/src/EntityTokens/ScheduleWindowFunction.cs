/*
 * Two-operand schedule function returning GetMaximumValue(p0, p1), with p0 the deeper operand. The
 * base constructor reads NumberRequiredParameters before this constructor's body runs, and uses it
 * to set the stack effect of -2.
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
	internal class ScheduleWindowFunction : App.Expressions.ScheduleFunctionBase
	{
		public ScheduleWindowFunction(int textPos) : base(textPos) { }

		protected override string Keyword { get { return PropertyNames.MaximumValueName; } }

		public override int NumberRequiredParameters { get { return 2; } }

		protected override ExpressionValue GetValue(Schedule2 schedule, double p0, double p1, UnitType cycleUnitType, 
			int baseTimeUnit, UnitConversionsSet unitConversions)
		{
			return (ExpressionValue)schedule.GetMaximumValue(p0, p1);
		}
	}
}
