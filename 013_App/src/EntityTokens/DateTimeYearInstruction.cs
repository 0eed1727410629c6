/*
 * Replaces a simulation time on top of the value stack with the calendar year of the matching
 * date, in the same slot. The time goes through UnitConverter.A and the time source's
 * TryGetDateTime first.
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
	#region DateTimeYearInstruction
	/// <summary>
	/// Implements the DateTime.Year instruction
	/// </summary>
	[NamedInstruction(Dorvetec.Containers.Instructions.NamedInstructionNamespace.DateTime, "Year")]
	class DateTimeYearInstruction : FunctionNode
	{
		#region Fields & Constructors

		public DateTimeYearInstruction(int flags) : base(flags)
		{
			requiredParameterCount = 1;
			// Stack effect zero: one argument in and one result out in the same slot.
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
				// DateTime.Year lies between 1 and 9999; it is stored as a double.
				valueStack[sp] = new ExpressionValue((double)dateTime.Year);
			}
			else
			{
				// A failed lookup reports an error naming DateTime.Year and leaves the input time
				// on the stack.
				errorReporter.ReportError(string.Format(ResourceStrings.aHc(), "DateTime.Year"), referenceLocation, objectRunSpace, callerRunSpace);
			}

			return Handle.Zero;
		}
		#endregion
	}
	#endregion
}
