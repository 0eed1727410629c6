/*
 * Maps a simulation time on top of the value stack to a weekday number for the matching calendar
 * date and writes it back into the same slot. The time passes through UnitConverter.A before the
 * time source's TryGetDateTime is asked for a date.
 */
#region 	using directives

using Dorvetec.DorvetecEnums;

using System;

#endregion

using Engine;

using App.ModelHelper;

using App.Facility;

using AutoCompleteProviders;

using App.Bindings;

using App.Elements;

using Dorvetec;

using AddInContexts;

using Csv;

using Targets;

namespace EntityTokens
{
	#region DateTimeDayOfWeekInstruction
	/// <summary>
	/// Implements the DateTime.DayOfWeek instruction
	/// </summary>
	[NamedInstruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.DateTime, "DayOfWeek")]
	class DateTimeDayOfWeekInstruction : FunctionNode
	{
		#region Fields & Constructors

		public DateTimeDayOfWeekInstruction(int flags) : base(flags)
		{
			requiredParameterCount = 1;
			this.SetStackEffect(0);
		}

		#endregion

		#region Overrides
		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			var sp = indx - 1;
			double time = UnitConverter.A(modelUnitType, unitsPerTimeUnit, timeUnit, valueStack[sp].GetNumber());
			if (objectRunSpace.GetTimeSource().TryGetDateTime(time, out DateTime dateTime))
			{
				// DayOfWeek counts Sunday as 0, so adding one gives Sunday 1 through Saturday 7;
				// Wednesday (3) becomes 4.
				valueStack[sp] = new ExpressionValue((double)((int)dateTime.DayOfWeek + 1));
			}
			else
			{
				// If no date is found, an error naming DateTime.DayOfWeek is reported and the slot
				// keeps its original time value.
				errorReporter.ReportError(string.Format(ResourceStrings.aHc(), "DateTime.DayOfWeek"), referenceLocation, objectRunSpace, callerRunSpace);
			}

			return Handle.Zero;
		}
		#endregion

	}
	#endregion
}
