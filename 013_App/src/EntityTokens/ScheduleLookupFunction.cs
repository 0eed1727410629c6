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
	//SchedValue function takes the equivalent of a single dimension array position and returns the schedule value at that position.
	internal class ScheduleLookupFunction : App.Expressions.ScheduleFunctionBase
	{
		public ScheduleLookupFunction(int textPos) : base(textPos) { }

		protected override string Keyword { get { return PropertyNames.ValueName; } }

		public override int NumberRequiredParameters { get { return 1; } }

		protected override ExpressionValue GetValue(Schedule2 schedule, double p0, double p1, UnitType cycleUnitType,
			int baseTimeUnit, UnitConversionsSet unitConversions)
		{
			// The single parameter is passed through without unit conversion. It is treated as a
			// position, not a time.
			return (ExpressionValue)schedule.GetValueAt(p0);
		}
	}
}
