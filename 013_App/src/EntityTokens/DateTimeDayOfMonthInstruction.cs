/*
 * Turns a simulation time on top of the value stack into the day of the month of the matching
 * calendar date, overwriting the argument in place. The value passes through UnitConverter.A
 * before the time source's TryGetDateTime is asked for a date.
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
	#region DateTimeDayOfMonthInstruction
	/// <summary>
	/// Implements the DateTime.DayOfMonth instruction
	/// </summary>
	[NamedInstruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.DateTime, "DayOfMonth")]
	class DateTimeDayOfMonthInstruction : FunctionNode
	{
		#region Fields & Constructors

		public DateTimeDayOfMonthInstruction(int flags) : base(flags)
		{
			requiredParameterCount = 1;
			this.SetStackEffect(0);
		}

		#endregion

		#region Overrides
		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			// The single argument's slot is reused for the result, which is why the stack effect
			// is zero.
			var sp = indx - 1;
			double time = UnitConverter.A(modelUnitType, unitsPerTimeUnit, timeUnit, valueStack[sp].GetNumber());
			if (objectRunSpace.GetTimeSource().TryGetDateTime(time, out DateTime dateTime))
			{
				// Day lies between 1 and 31 and is stored as a double.
				valueStack[sp] = new ExpressionValue((double)dateTime.Day);
			}
			else
			{
				// On failure an error naming the instruction is reported, and the original
				// argument is left on the stack unchanged.
				errorReporter.ReportError(string.Format(ResourceStrings.aHc(), "DateTime.DayOfMonth"), referenceLocation, objectRunSpace, callerRunSpace);
			}

			return Handle.Zero;
		}
		#endregion
	}
	#endregion
}
