/*
 * Replaces a simulation time on top of the value stack with the month number, 1 to 12, of the
 * matching calendar date. It reuses the argument's slot, so the stack effect is zero.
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
	#region DateTimeMonthInstruction
	/// <summary>
	/// Implements the DateTime.Month instruction
	/// </summary>
	[NamedInstruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.DateTime, "Month")]
	class DateTimeMonthInstruction : FunctionNode
	{
		#region Fields & Constructors

		public DateTimeMonthInstruction(int flags) : base(flags)
		{
			// One argument, taken from the top of the stack.
			requiredParameterCount = 1;
			this.SetStackEffect(0);
		}

		#endregion

		#region Overrides
		public override Handle Execute(ObjectRunSpace objectRunSpace, IRunSpaceContext referenceLocation, ElementRunSpace elementRunSpace, ElementRunSpace callerRunSpace, ref int indx, ExpressionValue[] valueStack, UnitType modelUnitType, int unitsPerTimeUnit, UnitConversionsSet timeUnit, bool noEvalForSRC, IRuleReporter errorReporter)
		{
			var sp = indx - 1;
			// The value passes through UnitConverter.A before being handed to the time source.
			double time = UnitConverter.A(modelUnitType, unitsPerTimeUnit, timeUnit, valueStack[sp].GetNumber());
			if (objectRunSpace.GetTimeSource().TryGetDateTime(time, out DateTime dateTime))
			{
				valueStack[sp] = new ExpressionValue((double)dateTime.Month);
			}
			else
			{
				// With no date available, an error naming DateTime.Month is reported and the stack
				// slot is not changed.
				errorReporter.ReportError(string.Format(ResourceStrings.aHc(), "DateTime.Month"), referenceLocation, objectRunSpace, callerRunSpace);
			}

			return Handle.Zero;
		}
		#endregion
	}
	#endregion
}
